using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;

using TickApi;


public class AuthenticationManager : MonoBehaviour
{
	public delegate void AuthenticationDelegate(bool isAuthenticated);
	public delegate void LogoutDelegate();
	public delegate void OverlayDelegate();
    public delegate void UserCreatedDelegate();
	
	/// <summary>
	/// After this many failed lookups in a row, validation proceeds with the stored host URL.
	/// </summary>
	private const int kGetHostRetries = 3;
	
	private static AuthenticationManager _instance;
    public static AuthenticationManager Instance  { get { return _instance; } }
	
	/// <summary>
	/// The static events below forward to these instance events, so subscribing before Awake fails.
	/// </summary>
	private event AuthenticationDelegate _authenticationChanged;
    private event UserCreatedDelegate _userCreated;
	private event LogoutDelegate _loggedOut;
	
	private event OverlayDelegate _overlayClosed;

    private string _authenticatedConnection = "none";  //whatever connection we authenticate---used to prompt the user on data usage
    public static string AuthenticatedConnection
    {
        get { return _instance._authenticatedConnection; }
    }

    public static event AuthenticationDelegate AuthenticationChanged
    {
        add
        {
            _instance._authenticationChanged += value;
        }

        remove
        {
            _instance._authenticationChanged -= value;
        }
    }

    public static event UserCreatedDelegate UserCreated
    {
        add
        {
            _instance._userCreated += value;
        }

        remove
        {
            _instance._userCreated -= value;
        }
    }

    public static event LogoutDelegate LoggedOut
    {
        add
        {
            _instance._loggedOut += value;
        }

        remove
        {
            _instance._loggedOut -= value;
        }
    }

    public static event OverlayDelegate OverlayClosed
    {
        add
        {
            _instance._overlayClosed += value;
        }

        remove
        {
            _instance._overlayClosed -= value;
        }
    }

	private Overlay _overlay;
	public Overlay Overlay
	{
		get
		{
			return _overlay;
		}
		set
		{
			_overlay = value;
		}
	}

    private bool _authenticated;
    public static bool HasSavedAuthentication 
    {
        get
        { 
            // Both a token and a username must be non-empty for a saved login to count.
            return Preferences.AuthToken != string.Empty && Preferences.Username != string.Empty;
        }
    }

    public static bool IsAuthenticated
    {
        get
        {
            return _instance._authenticated;
        }
    }

    private bool _isValidatingServer;
    private bool _accountCreated;
    private ServerInbound _pendingRequest;
	
	private int _getHostTries;

    /// <summary>
    /// Only one user request can be in flight at a time; a new attempt is ignored until the reply
    /// clears the pending request. The request is kept so its reply can read back the credentials.
    /// </summary>
    public static void AttemptRegistration(string username, string password)
    {
        if(_instance._pendingRequest != null)
            return;

        ServerInbound message = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.UserCreate);

        message.MmppUser.UserCreate.AnalyticsId = Preferences.AnalyticsIdentifier;
        message.MmppUser.UserCreate.DisplayName = username;
        message.MmppUser.UserCreate.Password = password;
        if(AbTestManager.AbTest != null)
        {
            message.MmppUser.UserCreate.AbTest = AbTestManager.AbTest;
        }

        GameSocket.Send(message);
        _instance._pendingRequest = message;
    }

    public static void AttemptAuthentication(string username, string password)
    {
        if(_instance._pendingRequest != null)
            return;

        ServerInbound message = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.UserAuth);
    	message.MmppUser.UserAuth.Username = username;
    	message.MmppUser.UserAuth.Password = password;
        message.MmppUser.UserAuth.MatchId = MatchManager.MatchId;

        GameSocket.Send(message);
        _instance._pendingRequest = message;
    }

    private static void AttemptSavedAuthentication()
    {
        if(_instance._pendingRequest != null)
            return;

        ServerInbound message = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.UserAuth);
        message.MmppUser.UserAuth.Username = Preferences.Username;
    	message.MmppUser.UserAuth.Token = Preferences.AuthToken;
        message.MmppUser.UserAuth.MatchId = MatchManager.MatchId;

        GameSocket.Send(message);
        _instance._pendingRequest = message;
    }

    public static void AttemptResetPassword(string username)
    {
        if(_instance._pendingRequest != null)
            return;

        ServerInbound message = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.ResetPassword);
        message.MmppUser.ResetPassword.Username = username;

        GameSocket.Send(message);
        _instance._pendingRequest = message;
    }
	
    public static void AttemptEmailValidation(string email)
    {
        if(_instance._pendingRequest != null)
            return;
		
		ServerInbound message = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.EmailVerify);
		message.MmppUser.EmailVerify.Email = email;
		
		GameSocket.Send(message);
        _instance._pendingRequest = message;
    }

    /// <summary>
    /// Clears all stored credentials and email state. The scene transition and socket deactivation
    /// happen only when asked for and no transition is already underway.
    /// </summary>
    public static void Logout(bool transitionToArmyManagement = true)
    {
        _instance._accountCreated = false;
	
        Preferences.NewAccount = false;
        Preferences.Username = string.Empty;
        Preferences.AuthToken = string.Empty;
		Preferences.Email = string.Empty;
		Preferences.EmailValidated = false;

        if(_instance._loggedOut != null)
		{
            _instance._loggedOut();
		}

        // if this logout occurred because the server disconnected, we want to go ahead and transition
        //	to ArmyManagement, because we will eventually show the authentication flow when we come back to ArmyManagement.
        //	if this logout request comes from the settings overlay, then we do not need to transition, and it will be
        //	shown over ArmyManagement.
        if(transitionToArmyManagement 
		&& !SceneManager.IsTransitioning) 
		{
			GameSocket.Deactivate();
            SceneManager.TransitionToArmyManagement(new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.Lobby, true, null));
        }
    }
    
	// after the re-sign in is done at the end of the signup process, this function finishes off the
	//	process by either storing the user's data or starting the tutorial/game.
    public static void FinishRegistration()
    {
        if(!SceneManager.IsInMatchScene && HasSavedAuthentication)
        {
            SceneManager.EnterNextFTUE ();
        }
    }

	/// <summary>
	/// With saved credentials this signs in silently. Otherwise it shows sign-up, but never during
	/// a match, a tutorial or a scene transition. It does nothing while a request is pending or the
	/// overlay is already up.
	/// </summary>
	public void AuthenticationFlow(bool fade = true)
	{
        // see if the FTUE process is currently going on.  If so, then we never need to authenticate.
        if(_pendingRequest != null || _overlay != null)
            return;

        if (HasSavedAuthentication) 
		{
            AttemptSavedAuthentication();
            return;
        }

        // don't show the prompt in the middle of a match, or the tutorial
        if(SceneManager.CurrentScene == SceneManager.Scene.MainGame || SceneManager.IsShowingTutorial || SceneManager.IsTransitioning) 
            return;

		_overlay = OverlayManager.PushOverlay(SignUpOverlay.Create(), SignUpUsernamePage.Create(), -4.6f, fade);
		_overlay.OverlayClosing += HandleOverlayClosed;
    }
	
	// this function is called after the client has had it's user info verified.  at this point there
	//	are 2 branches from this function: 1) the email portion has been completed already, so we transition
	//	the user into the next FTUE, or 2) they still need to enter an email, so we show that prompt instead.
	public void PostUserAuth(bool fade = true)
	{
		// if it's the normal process, this function will be called twice, so just bail out the second time
		if(MatchManager.MatchState == MatchManager.MatchStateEnum.InMatch
		   || MatchManager.InMatchState != MatchManager.InMatchStateEnum.NotInMatch)
			return;
		
        // no email sign-up in the tutorial
        if(SceneManager.MainGameInfo != null 
           && SceneManager.MainGameInfo.GameType != MainGameSceneInfo.Type.TutorialBattle)
            return;
		
		// we do not have this set for Ab Tests, so use the old paradigm
		if(!Preferences.SignUpEmailFinished)
		{
			// An A/B toggle for "reg.email", when present, takes priority over the flag config;
			// with neither, the email step is skipped.
			bool showsEmail = FlagConf.ContainsFlag("reg.email") && FlagConf.GetBooleanFlag("reg.email");
			if(AbTestManager.ContainsToggle("reg.email"))
			{
				showsEmail = AbTestManager.GetBooleanToggle("reg.email");
			}
			Preferences.SignUpEmailFinished = !showsEmail;
		}

		// show the email portion		
        if(Preferences.SignUpEmailFinished == false)
		{
			if(_overlay != null)
			{
				_overlay.PushPage(SignUpEmailPage.Create());
			}
			else
			{
				_overlay = OverlayManager.PushOverlay(SignUpOverlay.Create(), SignUpEmailPage.Create(), -4.6f, true);
				_overlay.OverlayClosing += HandleOverlayClosed;
			}
		}
		// start the game
		else
		{
			SceneManager.EnterNextFTUE();
		}
	}
	
	protected virtual void Awake()
	{
		_instance = this;
		_pendingRequest = null;
		_authenticated = false;
		_overlay = null;
		_accountCreated = false;
		_isValidatingServer = false;
		_getHostTries = 0;
	}
	
    protected virtual void Start()
    {
        GameSocket.FrameReceived += HandleFrameReceived;
        GameSocket.SocketClosed += HandleSocketClosed;
    }

    protected virtual void OnDestroy()
    {
        GameSocket.FrameReceived -= HandleFrameReceived;
        GameSocket.SocketClosed -= HandleSocketClosed;
    }

    /// <summary>
    /// Each frame this first validates the server, then signs in once connected. A dropped
    /// connection clears the pending request and the authenticated state.
    /// </summary>
    protected virtual void Update()
    {
		if(!GameSocket.IsValidated)
		{
            if(Preferences.Opened && !_isValidatingServer)
            {
			    StartCoroutine(ValidateServer());
            }
		}
		else if (GameSocket.IsConnected)
		{
			if(!_authenticated)
			{
				AuthenticationFlow();
			}
		}
        else
        {
            _pendingRequest = null;
            ChangeAuthenticated(false);
        }
    }

    /// <summary>
    /// The guard flag stops overlapping lookups. The try count grows until it succeeds or reaches
    /// kGetHostRetries, and only then is the socket validated.
    /// </summary>
    private IEnumerator ValidateServer()
    {
        _isValidatingServer = true;
		
		_getHostTries++;

        if(string.IsNullOrEmpty(GameSocket.IpAddress))
        {
            yield return StartCoroutine(GameSocket.GetIpAddress());
        }

        string hostUrl = string.Empty;
		Hashtable headers = new Hashtable();
		headers.Add("ip", GameSocket.IpAddress);
		
		string host = Preferences.HostUrl;
		string[] hostSplit = Regex.Split(host, "//");
		host = hostSplit[hostSplit.Length - 1]; // chops off the scheme prefix
		WWW urlRequest = new WWW(host + "/server/", null, headers);
		yield return urlRequest;
		
		if (string.IsNullOrEmpty(urlRequest.error))
		{
			hostUrl = "wss://" + urlRequest.text;
			if (Preferences.HostUrl != hostUrl)
			{
				// The socket is restarted only if it was already active, so that it reconnects to
				// the new host.
				bool reactivate = GameSocket.IsActivated;
				GameSocket.Deactivate();
				
				Preferences.HostUrl = hostUrl;
				
				if (reactivate)
					GameSocket.Activate();
			}
			GameSocket.Validate();
			_getHostTries = 0;
		}
		else
		{
			Debug.LogWarning("Error getting host url: " + urlRequest.error);
			if (_getHostTries >= kGetHostRetries)
			{
				Debug.LogWarning("Tried out getting host url. Defaulting to host: " + Preferences.HostUrl);
				GameSocket.Validate();
				_getHostTries = 0;
			}
		}
		
		_isValidatingServer = false;
        yield break;
    }

    private void HandleSocketClosed(string reason, bool intentional)
    {
        _pendingRequest = null;
        ChangeAuthenticated(false);

        if(_overlay != null)
        {
            _overlay.Close();
            _overlay = null;
        }

        // dont close the socket here, i think we let TCP handle connecting
        // and disconnecting we just need to make sure the game is back in the proper state
    }

    /// <summary>
    /// Listeners and the recorded connection type change only on a real state change. Losing
    /// authentication also closes the sign-up overlay.
    /// </summary>
    private void ChangeAuthenticated(bool authenticated)
    {
        bool previous = _authenticated;
        _authenticated = authenticated;
        if (previous != authenticated)
        {
            if (!authenticated && _overlay != null)
            {
                _overlay.Close();
                _overlay = null;
            }

            _authenticatedConnection = ApplicationGlobal.CurrentConnection;

            if (_authenticationChanged != null)
                _authenticationChanged(authenticated);
        }
    }
	
	private void RequestAuthToken()
	{
		ServerInbound message = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.GetToken);
		GameSocket.Send(message);
	}
	
	private void HandleFrameReceived(ServerOutbound frame)
	{
        if (frame.ApiModule == ServerOutbound.ApiModuleEnum.MmppUser)
        {
			switch(frame.MmppUser.Response)
			{
			case MmppUserResponse.ResponseEnum.UserExists:
                break;
			case MmppUserResponse.ResponseEnum.UserCreate:
				string nameCred = null;
                string pwCred = null;

                if(frame.MmppUser.UserCreate.Result)
                {
					if(_pendingRequest != null && _pendingRequest.MmppUser != null 
					   && _pendingRequest.MmppUser.UserCreate != null)
                    {
						nameCred = _pendingRequest.MmppUser.UserCreate.DisplayName;
						pwCred = _pendingRequest.MmppUser.UserCreate.Password;
						_accountCreated = true;
						
						Preferences.NewAccount = true;
						
						MobileAppTracking.TrackRegistration();
						TapjoyPlugin.ActionComplete("TAPJOY_ACTION_ID_PLACEHOLDER");
                    }
                }

                // Cleared before re-authenticating, because AttemptAuthentication ignores the call
                // while a request is pending.
                _pendingRequest = null;

                // A successful create immediately signs in with the same password, which is the
                // second step of sign-up.
                if(nameCred != null && pwCred != null)
                {
                    // choose last display name chosen
                    Preferences.Username = nameCred;
                    AttemptAuthentication(Preferences.Username, pwCred);
                }
				break;
			case MmppUserResponse.ResponseEnum.UserAuth:
                if(frame.MmppUser.UserAuth.Result)
                {
            	    // The stored user details are updated only when the reply matches a pending
            	    // sign-in request.
            	    if(_pendingRequest != null && _pendingRequest.MmppUser != null 
					   && _pendingRequest.MmppUser.UserAuth != null)
                    {
						Preferences.Username = frame.MmppUser.UserAuth.UserData != null ? 
							frame.MmppUser.UserAuth.UserData.DisplayName : _pendingRequest.MmppUser.UserAuth.Username;
						
						byte[] uidBytes = frame.MmppUser.UserAuth.UserData != null ? 
							frame.MmppUser.UserAuth.UserData.Uid : null;
						if (uidBytes != null)
						{
							Preferences.Userid = Encoding.UTF8.GetString(uidBytes);
						}
						
                        if(frame.MmppUser.UserAuth.UserData != null
                           && frame.MmppUser.UserAuth.UserData.AnalyticsId != null)
                        {
                            Preferences.AnalyticsIdentifier = frame.MmppUser.UserAuth.UserData.AnalyticsId;
                        }

                        AbTestManager.UpdateData(frame.MmppUser.UserAuth.TestConfiguration);
						
						ChangeAuthenticated(true);

                    	if(_accountCreated && _userCreated != null)
                            _userCreated();

						string email = frame.MmppUser.UserAuth.UserData != null ? 
							frame.MmppUser.UserAuth.UserData.Email : null;
						if(!string.IsNullOrEmpty(email))
						{
							Preferences.Email = email;
							Preferences.EmailValidated = true; // validated if we get it from the server
						}

						// server doesnt itself consider the password being passed back in
						//	these circumstances (signup's two auths) as the conditions
						//	for registration being completed, so i use this criteria.
						bool signupIsDone = _pendingRequest.MmppUser.UserAuth.Password != null 
							&& !_accountCreated;
						// mark them as completed the tutorial
						if(SceneManager.CurrentScene == SceneManager.Scene.ArmyManagement
						   || signupIsDone)
						{
							Preferences.TutorialBattle1Finished = true;
							Preferences.ArmyManagementTutorialFinished = true;
						}
						if(signupIsDone)
						{
							Preferences.SignUpEmailFinished = true;
						}
						if(_pendingRequest.MmppUser.UserAuth.Password != null)
						{
							Analytics.SendEvent("Reg: Success");
						}
                    }

					// post user auth
					StartCoroutine(DoPostUserAuth());

					// sms auth flow stuff
					//     we first check to see if we have a token, and if we don't then
					//     we want to re-fetch it.
					if(string.IsNullOrEmpty(Preferences.AuthToken))
					{
						RequestAuthToken();
					}
                }
				// authentication failed
                else
                {
                    ChangeAuthenticated(false);

                    switch(frame.MmppUser.UserAuth.Error)
                    {
                        // authentication failed, logout, and save the current scene so that we
                        // can return to it after authentication
                        case UserAuthResponse.ErrorEnum.BadToken:
                        case UserAuthResponse.ErrorEnum.MissingToken:
                            Logout();
                            break;
                        case UserAuthResponse.ErrorEnum.BadUserPass:
                        default:
                            Logout(false);
                            break;
                    }
                }
                _pendingRequest = null;
				break;
			case MmppUserResponse.ResponseEnum.GetToken:
				Preferences.AuthToken = frame.MmppUser.GetToken.Token;
				break;
			case MmppUserResponse.ResponseEnum.ResetPassword:
				_pendingRequest = null;
				break;
			case MmppUserResponse.ResponseEnum.EmailVerify:
				_pendingRequest = null;
				break;
			case MmppUserResponse.ResponseEnum.EmailAvailable:
				break;
			case MmppUserResponse.ResponseEnum.RetrieveUserInfo:
				UserData userData = frame.MmppUser.RetrieveUserInfo.UserData;
				if(userData != null)
				{
					Preferences.Username = userData.DisplayName;
					if(userData.AnalyticsId != null)
					{
						Preferences.AnalyticsIdentifier = userData.AnalyticsId;
					}

					string email = userData.Email;
					if(!string.IsNullOrEmpty(email))
					{
						Preferences.Email = email;
						Preferences.EmailValidated = true; // validated if we get it from the server
					}
					Preferences.TestGroup = userData.TestGroup;
				}
				break;
			case MmppUserResponse.ResponseEnum.AbTestGroup:
				AbTestManager.UpdateData(frame.MmppUser.AbTestGroup.TestConfiguration);
				break;
			}
        }
		else if (frame.ApiModule == ServerOutbound.ApiModuleEnum.TickConfig)
		{
            if(frame.TickConfig.Response == TickConfigResponse.ResponseEnum.GetVersions)
            {
                ClientVersion.UpdateLatestClientVersion( frame.TickConfig.GetVersions.Client);
            }
		}
		else if(frame.ApiModule == ServerOutbound.ApiModuleEnum.GeneralError)
		{
            if(frame.GeneralError.Reason == GeneralError.ReasonEnum.NotAuthenticated)
            {
                // authentication failed, logout, and save the current scene so that we
                // can return to it after authentication
                ChangeAuthenticated(false);
                ToastManager.ShowMessage("notification_error_img", "toast_unauthorized");
				return;
			}
		}
    }

    // when any type of overlay is closed (except the match-layered ones), we have to check here to make sure that the
	//	authentication flow goes back into effect.
	private void HandleOverlayClosed(Overlay overlay)
	{
		// The event fires only when this is the last overlay and credentials are saved; the
		// handler is removed only then.
		if(OverlayManager.OverlayCount() == 1  // it's us, and nobody else
		   && HasSavedAuthentication)
		{
			overlay.OverlayClosing -= HandleOverlayClosed;
			if(_instance._overlayClosed != null)
			{
				_instance._overlayClosed();
			}
		}
	}

	private IEnumerator DoPostUserAuth()
	{
		yield return null; // we need to wait until the top GUI layer gets destroyed before proceeding
		PostUserAuth();
	}
}
