using UnityEngine;

/// <summary>
/// Spawns floating text under the effects panel and destroys it when its animation ends. Nothing is
/// spawned while visual effects are disabled in preferences. One Create overload follows a given
/// transform with a random offset. The other places a text event once at a map tile's center. Each
/// prefab's lifetime comes from the first Animation clip found in the loaded prefab.
/// </summary>
public class TextFloat : MonoBehaviour
{
    public enum Type
    {
        Damage,
        Heal,
        TextEvent
    }

    /// <summary>
    /// Indexed by the Type enum's int value, so this order must match the enum's order.
    /// </summary>
    private static readonly string[] kPrefabPaths =
    {
        "UIEffects/TextFloatDamage", // Damage = 0,
        "UIEffects/TextFloatHeal", // Heal = 1,
        "UIEffects/TextFloatTextEvent" // TextEvent = 2
    };

    private const float kPositionSpread = 20.0f;

    public static void Create(string text, Type type, Transform targetTransform, bool isUiPosition = false)
    {
        if (!Preferences.VisualFxEnabled)
        {
            return;
        }

        var floatResource = Resources.Load(kPrefabPaths[(int)type]) as GameObject;
        var floatObject = NGUITools.AddChild(GUIEffectsPanel.Instance.gameObject, floatResource);
        // A random offset within a radius of 20 is passed to the follow component, so floats at
        // one target spread apart.
        Vector3 offset = Random.insideUnitCircle * kPositionSpread;

        // Hook it up to the Transform we're following.
        var followComponent = floatObject.AddComponent<UiFollowTransform>();
        followComponent.TargetTransform = targetTransform;
        followComponent.IsTargetUi = isUiPosition;
        followComponent.UiOffset = offset;

        // kind of a hack
        UILabel label = floatObject.GetComponentInChildren<UILabel>();
        label.SetFormat(text);

        // Destroy after animation is finished.
        Animation[] anims = floatResource.GetComponentsInChildren<Animation>(true);
        float duration = anims[0].clip.length;
        Destroy(floatObject, duration);
    }

    public static void Create(TickShared.TextEvent textEvent)
    {
        if (!Preferences.VisualFxEnabled)
        {
            return;
        }

        GameObject floatResource = Resources.Load(kPrefabPaths[(int)Type.TextEvent]) as GameObject;
        GameObject floatObject = NGUITools.AddChild(GUIEffectsPanel.Instance.gameObject, floatResource);

        // Position.
        Vector3 worldSpawnPosition = Map.Instance.TileAt(textEvent.Location).TileCenterWorldPosition;
        // The jitter here is within a unit circle in world space, applied before conversion to UI
        // space. This float does not follow its tile afterwards.
        Vector3 randomOffset = Random.insideUnitCircle;
        worldSpawnPosition += randomOffset;
        Vector3 uiPosition = Coords.WorldToUi(worldSpawnPosition);
        uiPosition.z = 0.0f;
        floatObject.transform.position = uiPosition;

        UILabel label = floatObject.GetComponentInChildren<UILabel>();
        label.SetFormat(TextEventString(textEvent));

        // Destroy after animation is finished.
        Animation[] anims = floatResource.GetComponentsInChildren<Animation>(true);
        float duration = anims[0].clip.length;
        Destroy(floatObject, duration);
    }

    private static string TextEventString(TickShared.TextEvent textEvent)
    {
        // Each message maps to a string passed to SetFormat, and Custom passes its own text
        // through. Any other value logs an error and yields an empty string.
        switch (textEvent.MessageType)
        {
            case TickShared.TextEvent.Message.Blocked: return "text_event_movement_blocked";
            case TickShared.TextEvent.Message.Dodged: return "text_event_dodged";
            case TickShared.TextEvent.Message.Knocked: return "text_event_knocked_back";
            case TickShared.TextEvent.Message.Pull: return "text_event_pulled";
            case TickShared.TextEvent.Message.Absorbed: return "text_event_absorbed";

            case TickShared.TextEvent.Message.Custom: return textEvent.CustomText;
        }

        Debug.LogError("Invalid TextEvent message");
        return string.Empty;
    }
}
