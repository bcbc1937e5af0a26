/*
 * Shows a connectivity overlay when the game socket times out while the player is not
 * authenticated, and closes it once the socket opens. At most one overlay is held in _overlay, and
 * the static socket handlers are added in Start and removed in OnDestroy.
 */
using UnityEngine;

public class ConnectivityManager : MonoBehaviour
{
    #region Variables
    private Overlay _overlay;
    #endregion
    
    #region Unity messages
    private void Start()
    {
        GameSocket.SocketOpened += HandleSocketOpened;
        GameSocket.SocketTimedOut += HandleSocketTimedOut;
    }
    
    private void OnDestroy()
    {
        GameSocket.SocketOpened -= HandleSocketOpened;
        GameSocket.SocketTimedOut -= HandleSocketTimedOut;
    }
    #endregion

    #region Event handlers
    private void HandleSocketOpened()
    {
        if (_overlay != null)
        {
            _overlay.Close();
            _overlay = null;
        }
    }

    private void HandleSocketTimedOut()
    {
        if (!AuthenticationManager.IsAuthenticated 
            && _overlay == null)
        {
            _overlay = OverlayManager.CreateStandalone(LockedOverlay.Create(), ConnectivityOverlayPage.Create(), -9.1f);
        }
    }
    #endregion
}
