/*
 * Builds a prompt from its own prefab that adds an optional sprite and two small labels placed
 * symmetrically about the center. ShowTierDescription is a ready-made use: it creates one with a
 * fixed message and image and pushes it onto a new blank overlay. Clicks are handled by the
 * GenericPrompt base, and only the first callback is set here.
 */
using UnityEngine;

/// <summary>
/// Special variant of a GenericPrompt. Basically a GenericPrompt with a single
/// UISprite component on it, which shows an image.
/// </summary>
public class ImagePrompt : GenericPrompt
{
    [SerializeField] private UILabel _leftLabel;
    [SerializeField] private UILabel _rightLabel;
    [SerializeField] private UISprite _sprite;

    public static void ShowTierDescription()
    {
        var description = "Champs become more powerful and have specialized abilities when you upgrade them from Tier 1 to Tier 2.";
        // With offsets 52 and 56, the left label sits at (-52, 56) and the right label at (52,
        // 56).
        var prompt = ImagePrompt.Create("Champ Tiers", description, "OKAY", null, "Tier_Progression", "[646464]TIER 1[-]", "[646464]TIER 2[-]", 52, 56);
        OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, -5f, true);
    }
    
    /// <summary>
    /// Unlike the base Create, this always gives a single-button prompt, sets label text directly
    /// instead of through SetFormat, and upper-cases the title.
    /// </summary>
    public static ImagePrompt Create
		(string title,
		string message,
		string confirm,
		PromptCallbackDelegate callback, 
		string image = "", 
		string leftText = "",
		string rightText = "",
		float minorTextXOffset = 0,
		float minorTextYOffset = 0)
    {
        // Make sure camera exists
        UICamera uiCamera = UI.UICamera;
        if (uiCamera == null)
        {
            Debug.LogWarning("No UI camera found for prompt creation");
            return null;
        }

        // Get prompt resources
        GameObject promptPrefab = Resources.Load("UI/Prompts/ImagePrompt") as GameObject;

        // Create prompt 
        GameObject promptObject = Instantiate(promptPrefab) as GameObject;

        // Get prompt communication components
        ImagePrompt prompt = promptObject.GetComponent<ImagePrompt>();
        prompt._callback = callback;

        // Set strings
        prompt.Title = title.ToUpper();
        prompt._messageLabel.text = message;
        prompt._confirmButton.GetComponentInChildren<UILabel>().text = confirm;
        prompt._leftLabel.text = leftText;
        prompt._rightLabel.text = rightText;
        prompt._leftLabel.transform.localPosition = new Vector2(-minorTextXOffset, minorTextYOffset);
        prompt._rightLabel.transform.localPosition = new Vector2(minorTextXOffset, minorTextYOffset);

        // Set image
        if (string.IsNullOrEmpty(image))
        {
            // An empty image name hides the sprite; otherwise the sprite is shown and sized to its
            // source pixels by MakePixelPerfect.
            prompt._sprite.gameObject.SetActive(false);
        }
        else
        {
            prompt._sprite.gameObject.SetActive(true);
            prompt._sprite.spriteName = image;
            prompt._sprite.MakePixelPerfect();
        }

        return prompt;
    }
}
