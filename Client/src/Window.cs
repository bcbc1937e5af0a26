/*
 * Shows and hides a panel by toggling its GameObject, raising VisibilityChanged with the requested
 * state on every ChangeIsVisible call, even when the state is unchanged. An optional close button,
 * wired in Awake, hides the window.
 */
using UnityEngine;

public class Window : MonoBehaviour
{
    public delegate void VisibilityDelegate( bool isVisible );

    public event VisibilityDelegate VisibilityChanged;

    [SerializeField]
    private GameObject closeButton;

    [SerializeField]
    private UIContainer contentView;

    public UIContainer ContentView { get { return contentView; } }
    /// <summary>
    /// activeSelf reflects only this object's own flag, so a window under an inactive parent can
    /// report visible.
    /// </summary>
    public bool IsVisible { get { return this.gameObject.activeSelf; } }

    public void ChangeIsVisible( bool isVisible )
    {
        gameObject.SetActive( isVisible );

        if( VisibilityChanged != null )
        {
            VisibilityChanged( isVisible );
        }
    }
    
    private void Awake()
    {
        if( closeButton != null )
        {
            UIEventListener.Get( closeButton ).onClick += HandleCloseButtonClicked;
        }
    }

    private void HandleCloseButtonClicked( GameObject clickedObject )
    {
        ChangeIsVisible( false );
    }
}
