using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A prompt whose elements are automatically laid out (as opposed to being 
/// manually laid out in the Unity editor).
/// </summary>
public abstract class AutoLayoutPromptPage : PromptPage
{
    /// <summary>
    /// A prompt page that stacks its registered elements downwards from _topHeight, re-easing them
    /// toward their targets on every frame.
    /// </summary>
    private const float kDefaultTopHeight = 110f;
    private const float kDefaultTweenSpeed = 10f;
    private const float kDefaultDisabledPadding = 16f;

    /// <summary>
    /// The offset from the top of the prompt at which automatic layout
    /// will start.
    /// </summary>
    protected float _topHeight;

    /// <summary>
    /// The speed at which elements come closer together.
    /// </summary>
    protected float _tweenSpeed;

    /// <summary>
    /// The vertical height by which disabled elements add to the spacing.
    /// </summary>
    protected float _disabledPadding;

    private List<Element> _elements;

    /// <summary>
    /// Subclasses may change the defaults after calling base.Awake, but the list must exist before
    /// their first AddElement.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _elements = new List<Element>();

        _topHeight = kDefaultTopHeight;
        _tweenSpeed = kDefaultTweenSpeed;
        _disabledPadding = kDefaultDisabledPadding;
    }

    protected virtual void Update()
    {
        // Runs every frame, so showing or hiding an element moves the elements below it smoothly
        // into place.
        LayoutElements();
    }

    protected void AddElement(GameObject element, float height)
    {
        _elements.Add(new Element(element, height));

        // lay out immediately, so the element is always in the right
        // place when it's added
        LayoutElements(instant: true);
    }

    /// <summary>
    /// Each element keeps its x and z, and only y is set. Elements stack downwards in the order
    /// they were added.
    /// </summary>
    private void LayoutElements(bool instant = false)
    {
        float cumulativeHeight = _topHeight;
        foreach (var element in _elements)
        {
            Vector3 targetPosition = Vector3Utility.ModifyY(element.UiObject.transform.localPosition, cumulativeHeight);

            if (instant)
            {
                element.UiObject.transform.localPosition = targetPosition;
            }
            else
            {
                // iTween.Vector3Update eases a step toward the target each call, so higher
                // _tweenSpeed closes the gap faster.
                element.UiObject.transform.localPosition = iTween.Vector3Update(element.UiObject.transform.localPosition, targetPosition, _tweenSpeed);
            }

            // A hidden element still reserves _disabledPadding instead of its full height. For
            // example, a hidden 40 high element moves the ones below it up by 24.
            if (element.UiObject.activeSelf)
            {
                cumulativeHeight -= element.Height;
            }
            else
            {
                cumulativeHeight -= _disabledPadding;
            }
        }
    }

    struct Element
    {
        public GameObject UiObject;
        public float Height;

        public Element(GameObject uiObject, float height)
        {
            this.UiObject = uiObject;
            this.Height = height;
        }
    }
}
