using UnityEngine;

/// <summary>
/// An individual prompt page. handles some general administrivia, providing the
/// basic events and state data that overlay pages like AlertPrompt, RatingPrompt
/// and UpsellPrompt operate on
/// </summary>
public abstract class PromptPage : MonoBehaviour
{
    /// <summary>
    /// A delegate for handling requests to create a new prompt page of the given type
    /// </summary>
    /// <param name="nextPagePath">The resource path of the next prompt page</param>
    public delegate void NextPageDelegate(string nextPagePath);

    /// <summary>
    /// A delegate for handling a request to move back a certain number of prompt pages
    /// </summary>
    /// <param name="quantity">The quantity of pages to go back by</param>
    public delegate void PrevPageDelegate(int quantity);

    /// <summary>
    /// The title shown on this prompt page, if any
    /// </summary>
    public string Title;

    /// <summary>
    /// If true, prompt will show the back button<br/>
    /// If false, will hide back button if present<br/>
    /// </summary>
    public bool BackEnabled;

    /// <summary>
    /// Set by the prompt system, not in the inspector. Every page starts inactive.
    /// </summary>
    [HideInInspector]
    public bool Active;

    /// <summary>
    /// An event called when this page wants the prompt system to create a new prompt
    /// as one of the subsequent parts of the prompt flow.
    /// </summary>
    public event NextPageDelegate NextPage;

    /// <summary>
    /// An event called when this page wants the prompt system to go back by a
    /// number of prompt pages.
    /// </summary>
    public event PrevPageDelegate PrevPage;

    // AdvancePrompt()
    protected void AdvancePrompt(string nextPagePath)
    {
        // With no handler attached, the request is dropped.
        if (NextPage != null)
        {
            NextPage(nextPagePath);
        }
    }

    // RetreatPrompt()
    protected void RetreatPrompt(int quantity = 1)
    {
        if (PrevPage != null)
        {
            PrevPage(quantity);
        }
    }


    protected virtual void Awake()
    {
        // Default to inactive
        Active = false;
    }
}
