/*
 * Shows a tutorial speech bubble that follows a unit on screen and types its text out one
 * character at a time. ShowForUnit first measures the text in a throwaway Small bubble to choose a
 * size. It then reuses the unit's active bubble when the size matches; otherwise it fades that
 * bubble out and creates a new one from a prefab named by position and size. A unit's current
 * bubble is found by scanning all bubbles for an active one tracking that unit, and bubbles marked
 * inactive are skipped while they fade out and destroy themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class UnitSpeechBubble : MonoBehaviour
{
    public enum BubblePosition
    {
        Left,
        Right,
        Top
    }
    public enum BubbleSize
    {
        Small,
        Medium,
        Large
    }

    [SerializeField]
    private UILabel _label;

    private const float kFadeDuration = 0.25f;
    /// <summary>
    /// Characters revealed per second, so an 80-character text takes 2 seconds to appear in full.
    /// </summary>
    private const float kTextSpeed = 40;
    private static readonly Vector3 kWorldOffset = new Vector3(0, 0.75f, 0);
    private static readonly Vector3 kMobileScale = new Vector3(1.6f, 1.6f, 1);
    /// <summary>
    /// Set false once a bubble is being dismissed, so BubbleForUnit no longer returns it.
    /// </summary>
    private bool _active;
    private BubbleSize _size;
    private string _text;
    private float _textProgress;
    private Attributes _trackedAttributes;

    public static UnitSpeechBubble ShowForUnit(Attributes attributes, string text, BubblePosition position)
    {
        var size = CalculateBubbleSize(position, text);

        var bubble = BubbleForUnit(attributes);
        if (bubble != null)
        {
            if (bubble._size == size)
            {
                // If the size is the same, just switch the text
                bubble.StartCoroutine(bubble.SwitchText(text));
                return bubble;
            }
            // Otherwise, fade out and create a new one
            bubble._active = false;
            bubble.StartCoroutine(bubble.FadeOutAndDestroy());
        }
        
        var prefab = GetPrefab(position, size);
        bubble = NGUITools.AddChild(GUIEffectsPanel.Instance.gameObject, prefab).GetComponent<UnitSpeechBubble>();
        // The fields are assigned right after creation. Update first runs in a later frame, by
        // which time _text and _trackedAttributes are set.
        bubble.FadeIn();
        bubble._text = text;
        bubble._trackedAttributes = attributes;
        bubble._size = size;
        if (UI.IsForMobile)
        {
            bubble.transform.localScale = kMobileScale;
        }
        
        return bubble;
    }
    
    public static void HideForUnit(Attributes attributes)
    {
        var bubble = BubbleForUnit(attributes);
        if (bubble != null)
        {
            bubble._active = false;
            bubble.StartCoroutine(bubble.FadeOutAndDestroy());
        }
    }

    protected virtual void Awake()
    {
        _active = true;
        _textProgress = 0;
    }

    protected virtual void Update()
    {
        _textProgress += Time.deltaTime * kTextSpeed;
        // The clamp keeps Substring within the text. For example, after 0.1 seconds at 40 per
        // second, 4 characters are shown.
        _textProgress = Mathf.Min(_textProgress, _text.Length);
        var showCount = (int)_textProgress;
        _label.text = _text.Substring(0, showCount);

        // Make the speech bubble match the position of the unit
        transform.position = Coords.WorldToUiWithZ(_trackedAttributes.transform.position + kWorldOffset);
        // The converted screen position is kept, but the local z is fixed at -320.
        transform.localPosition = gameObject.transform.localPosition.ModifyZ(-320f);
    }

    private static GameObject GetPrefab(BubblePosition position, BubbleSize size)
    {
        // The enum names are joined to form the path, so Left and Medium give
        // "UI/Tutorial/UnitSpeechBubbleLeftMedium".
        var prefabPath = "UI/Tutorial/UnitSpeechBubble" + position + size;

        return Resources.Load(prefabPath) as GameObject;
    }

    private static UnitSpeechBubble BubbleForUnit(Attributes attributes)
    {
        // Searches every UnitSpeechBubble in the scene on each call.
        var bubbles = FindObjectsOfType(typeof(UnitSpeechBubble)) as UnitSpeechBubble[];
        return Array.Find(bubbles, element => (element._trackedAttributes == attributes) && element._active);
    }
    
    private static BubbleSize CalculateBubbleSize(BubblePosition position, string text)
    {
        // Create an 'empty' prefab
        var prefab = GetPrefab(position, BubbleSize.Small);
        var bubble = NGUITools.AddChild(GUIEffectsPanel.Instance.gameObject, prefab).GetComponent<UnitSpeechBubble>();

        // Set the text and number of lines
        bubble._label.text = text;
        // processedText holds the text after wrapping, so the line count reflects the width of the
        // Small label.
        var lines = bubble._label.processedText.Split('\n').Length;
        // Destroyed immediately so the measuring bubble is gone before ShowForUnit scans for
        // existing bubbles.
        DestroyImmediate(bubble.gameObject);

        // Small is 2 lines or less, medium is <= 4, large is > 4
        return lines <= 2 ? BubbleSize.Small : lines <= 4 ? BubbleSize.Medium : BubbleSize.Large;
    }

    private IEnumerator SwitchText(string newText)
    {
        // Fade out
        var fadeHash = new Hashtable();
        fadeHash.Add("alpha", 0f);
        fadeHash.Add("time", kFadeDuration);
        iTween.FadeTo(_label.gameObject, fadeHash);

        yield return new WaitForSeconds(kFadeDuration);
        
        // The fade tween is stopped before alpha is reset to 1, so it cannot keep lowering the new
        // text.
        iTween.Stop(_label.gameObject);
        _text = newText;
        // Resets the typing progress, so the new text is revealed from its first character.
        _textProgress = 0;
        _label.text = string.Empty;
        _label.alpha = 1;
    }

    private void FadeIn()
    {
        var fadeHash = new Hashtable();
        fadeHash.Add("alpha", 0f);
        fadeHash.Add("time", kFadeDuration);

        iTween.FadeFrom(gameObject, fadeHash);
    }

    private IEnumerator FadeOutAndDestroy()
    {
        var fadeHash = new Hashtable();
        fadeHash.Add("alpha", 0f);
        fadeHash.Add("time", kFadeDuration);

        iTween.FadeTo(gameObject, fadeHash);

        yield return new WaitForSeconds(kFadeDuration);

        // Destroyed only after the fade time has passed, so the fade-out stays visible.
        Destroy(gameObject);
    }
}
