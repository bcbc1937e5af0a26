using UnityEngine;

/// <summary>
/// A class for UI that has a close button to return to its parent screen.
/// </summary>
public class ClosablePopup : MonoBehaviour
{
    [SerializeField] private GameObject closeButton;

    /// <summary>
    /// The click handler is registered in Start, so the close button must be assigned before then.
    /// </summary>
    private void Start()
    {
        UIEventListener.Get(closeButton).onClick += HandleButtonClicked;
    }

    private void HandleButtonClicked(GameObject clickedObject)
    {
        if (clickedObject == closeButton)
        {
            // Destroys the whole popup object, not just the button.
            Destroy(gameObject);
        }
    }
}
