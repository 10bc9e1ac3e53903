using EZData;

/// <summary>
/// The sign-in state that the title and the menu show (Facebook, Xbox Live, the connection) and
/// their sign-in commands. It follows the two services' sign-in events, and is checked again
/// whenever the app is activated.
/// </summary>
public class JALVANEX_SocialContext : Context
{
    // Friends for the map and the requests, and posting results to the player's wall.
    private const string kFBPermissions = "user_friends,publish_actions";

    private readonly Property<bool> _privateIsOnlineProperty = new Property<bool>();
    private readonly Property<bool> _privateIsFBSignedInProperty = new Property<bool>();
    private readonly Property<bool> _privateIsXBLSignedInProperty = new Property<bool>();

    public JALVANEX_SocialContext()
    {
        JALVANEXFacebook.m_onChangedLoginEvent += OnMetroApplicationActivated;
        RRGXBoxLiveBridge.OnSigninSuccess += OnXBLSignedIn;
        RRGXBoxLiveBridge.OnSignoutSuccess += OnMetroApplicationActivated;
    }

    public Property<bool> IsOnlineProperty
    {
        get { return _privateIsOnlineProperty; }
    }

    public bool IsOnline
    {
        get { return IsOnlineProperty.GetValue(); }
        private set { IsOnlineProperty.SetValue(value); }
    }

    public Property<bool> IsFBSignedInProperty
    {
        get { return _privateIsFBSignedInProperty; }
    }

    public bool IsFBSignedIn
    {
        get { return IsFBSignedInProperty.GetValue(); }
        private set { IsFBSignedInProperty.SetValue(value); }
    }

    public Property<bool> IsXBLSignedInProperty
    {
        get { return _privateIsXBLSignedInProperty; }
    }

    public bool IsXBLSignedIn
    {
        get { return IsXBLSignedInProperty.GetValue(); }
        private set { IsXBLSignedInProperty.SetValue(value); }
    }

    /// <summary>
    /// Starts the Facebook sign-in, unless the player is signed in already or the device is
    /// offline.
    /// </summary>
    public void FBSignIn()
    {
        OnMetroApplicationActivated();
        if (IsFBSignedIn)
        {
            return;
        }

        if (!IsOnline)
        {
            Debug.Log("Facebook sign-in skipped: offline", "FB");
            return;
        }

        AutoCreatedSingleton<JALVANEXFacebook>.Instance.LoginWithRequestedPermissions(OnFBSignInResult, kFBPermissions);
    }

    public void XBLSignIn()
    {
        AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.SignIn();
    }

    /// <summary>
    /// Reads the connection and both sign-ins again.
    /// </summary>
    public void OnMetroApplicationActivated()
    {
        IsOnline = AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.IsOnTheInternet;
        IsFBSignedIn = AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn();
        IsXBLSignedIn = AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn;
    }

    private void OnFBSignInResult(bool bSuccess, string tokenOrError)
    {
        if (!bSuccess)
        {
            Debug.LogWarning("Facebook sign-in failed: " + tokenOrError, "FB");
        }
        OnMetroApplicationActivated();
    }

    private void OnXBLSignedIn(string gamerTag, string hashedXUID)
    {
        OnMetroApplicationActivated();
    }
}
