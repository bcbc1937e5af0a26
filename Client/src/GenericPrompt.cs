/*
 * Builds a message prompt from a prefab with either one confirm button or a left and right pair,
 * and sends clicks to up to two callbacks. Create fills the instance fields right after
 * instantiation, before Start runs. Start then subscribes each present button to one click
 * handler, and OnDestroy removes those subscriptions. When the clicked button has no callback, the
 * handler pops the page from its parent overlay.
 */
using UnityEngine;

public class GenericPrompt : OverlayPage
{
    public const string kPrefabPath = "UI/Prompts/GenericPrompt";

    // Callback
    public delegate void PromptCallbackDelegate(GenericPrompt prompt);
    protected PromptCallbackDelegate _callback;
    protected PromptCallbackDelegate _secondCallback;

    [SerializeField] protected GameObject _confirmButton;
    [SerializeField] protected GameObject _leftButton;
    [SerializeField] protected GameObject _rightButton;
    [SerializeField] protected UILabel _messageLabel;


    public static GenericPrompt Create(string title, string message, string confirm, PromptCallbackDelegate callback = null, string secondConfirm = "", PromptCallbackDelegate secondCallback = null)
    {
        // Make sure camera exists
        UICamera uiCamera = UI.UICamera;
        // Without a UI camera no prompt is built and null is returned, so callers have to handle a
        // null prompt.
        if (uiCamera == null)
        {
            Debug.LogWarning("No UI camera found for prompt creation");
            return null;
        }

        // Create prompt
        GameObject promptPrefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject promptObject = Instantiate(promptPrefab) as GameObject;

        // Get prompt communication components
        GenericPrompt prompt = promptObject.GetComponent<GenericPrompt>();
        prompt._callback = callback;
        prompt._secondCallback = secondCallback;

        // Set strings
        prompt.Title = title;
        prompt._messageLabel.SetFormat(message);
        
        // A null or empty secondConfirm gives a one-button prompt labelled confirm. Otherwise the
        // confirm button is hidden, confirm labels the left button and secondConfirm the right
        // one, so _callback belongs to the left button and _secondCallback to the right.
        if (string.IsNullOrEmpty(secondConfirm))
        {
            prompt._confirmButton.GetComponentInChildren<UILabel>().SetFormat(confirm);
        }
        else
        {
            // Turn the first button into our duplicate button
            prompt._confirmButton.SetActive(false);
            
            prompt._rightButton.SetActive(true);
            prompt._rightButton.GetComponentInChildren<UILabel>().SetFormat(secondConfirm);

            prompt._leftButton.SetActive(true);
            prompt._leftButton.GetComponentInChildren<UILabel>().SetFormat(confirm);
        }


        return prompt;
    }


    /// <summary>
    /// Matches PromptCallbackDelegate so it can be passed to Create; the prompt argument is
    /// ignored.
    /// </summary>
    public static void CloseAppCallback(GenericPrompt closedPrompt)
    {
        Application.Quit();
    }

    public static void LaunchAppStoreCallback(GenericPrompt prompt)
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.alvero.champs");
    }


    protected virtual void Start()
    {
        UIEventListener.Get(_confirmButton).onClick += HandleButtonClicked;

        // Only the left and right buttons are null-checked; the confirm button is assumed to be
        // assigned in the prefab.
        if (_leftButton != null)
        {
            UIEventListener.Get(_leftButton).onClick += HandleButtonClicked;
        }
        if (_rightButton != null)
        {
            UIEventListener.Get(_rightButton).onClick += HandleButtonClicked;
        }
    }

    protected virtual void OnDestroy()
    {
        UIEventListener.Get(_confirmButton).onClick -= HandleButtonClicked;

        if (_leftButton != null)
        {
            UIEventListener.Get(_leftButton).onClick -= HandleButtonClicked;
        }
        if (_rightButton != null)
        {
            UIEventListener.Get(_rightButton).onClick -= HandleButtonClicked;
        }
    }


    /// <summary>
    /// Called when a button is clicked.
    /// </summary>
    /// <param name="clickedObject"></param>
    private void HandleButtonClicked(GameObject clickedObject)
    {
        // Confirm button always hits the first callback
        if (clickedObject == _confirmButton || clickedObject == _leftButton)
        {
            // A supplied callback replaces the default close, so the callback must pop the page
            // itself if the prompt should go away.
            if (_callback != null)
            {
                _callback(this);
            }
            else
            {
                ParentOverlay.PopPage();
            }
        }
        else if (clickedObject == _rightButton)
        {
            // Second button only hits if it has both a callback and is clicked
            if (_secondCallback != null && clickedObject == _rightButton)
            {
                _secondCallback(this);
            }
            else
            {
                // Without a second callback, the right button just closes the page, as the left
                // one does without _callback.
                ParentOverlay.PopPage();
            }
        }
    }
}
