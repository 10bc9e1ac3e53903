/*
 * Drives the title screen: Awake binds a new TitleViewContext to the view and, when no
 * MenuControlUI exists yet, shows the splash panel instead of the title panel. The Start coroutine
 * then initializes game info, calls SignIn on the Xbox Live bridge, runs the splash, shows the
 * title, and either offers the first-run Facebook panel or restores the last player, then polls
 * until the play button can be shown. Button handlers close the Facebook panel, log the answer to
 * analytics and load the menu after a short delay. Ui is a binding context that ViewModel, a
 * singleton, fills from other singletons and keeps alive across scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TitleControlUI : MonoBehaviour 
{
	
	/// <summary>
	/// Upper bound in seconds on the final wait loop in Start; past it the play button is shown
	/// even if no online player was found.
	/// </summary>
	private const float kAzureTimeout = 7.0f;
	
	// inspector
	public NguiRootContext View = null;
	public TitleViewContext Context = null;
	public UIPanel m_loadingPanel;
	public UIPanel m_facebookSignInPanel;
	public UIPanel m_titlePanel;	
	public UIPanel m_jalvanexPanel;	
	
	public GameObject m_FBSignInButton;
	public GameObject m_playButton;
	public GameObject m_socialButtons;
	public GameObject m_playSFX;
	public float m_jalvanexTime = 3.0f;
	
	
	/// <summary>
	/// Runs before Start, so Context exists and the panels are set before the coroutine's first
	/// frame; with a MenuControlUI already present the splash is never shown.
	/// </summary>
	void Awake()
	{
		Context = new TitleViewContext();
		View.SetContext( Context );
		Context.Social = AutoCreatedSingleton<JALVANEX_SocialControl>.Instance.m_context;
		
		if( !MenuControlUI.Exists() )
		{
			NGUITools.SetActive( m_titlePanel.gameObject, false );
			NGUITools.SetActive( m_jalvanexPanel.gameObject, true );
		}
	}
	
	public void ApplySnapChanged (int w, int h)
	{
		RRGUITools.AdjustCamerasToAspectRatios(w, h, 4.0f/3.0f, 1.6f);
	}
	
	/// <summary>
	/// Runs as a coroutine, and each yield return 1 waits one frame.
	/// </summary>
	private IEnumerator Start()
	{
		// All three button groups start hidden and are revealed only by later steps,
		// OnPlayerChange or the Facebook panel handlers.
		NGUITools.SetActive( m_playButton, false );
		NGUITools.SetActive( m_FBSignInButton, false );
		NGUITools.SetActive( m_socialButtons, false );
		
		// log time for max delay
		var timeStamp = Time.realtimeSinceStartup;
		yield return 1;
		yield return 1;
		// do lazy setup for UI before we get to the splash screen
		UC_GameInfo.StaticInitialize();
	
		// start the xblive syncing.
		AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.SignIn();
	  
		// With a menu already present this block is skipped, so the loading and Facebook panels
		// keep their state and there is no splash wait.
		if( MenuControlUI.Exists() == false )	
		{
			NGUITools.SetActive( m_loadingPanel.gameObject, false );
			NGUITools.SetActive( m_facebookSignInPanel.gameObject, false);
		
			// Splash lasts m_jalvanexTime seconds counted from the timestamp above, so the two
			// waited frames count toward it; any key press ends it early.
			while ( (Time.realtimeSinceStartup - timeStamp) < m_jalvanexTime)
			{
				if( Input.anyKeyDown )
				{
					break;
				}
				yield return 1;
			}
		}
		
		// Splash hides and title shows on both paths.
		NGUITools.SetActive( m_jalvanexPanel.gameObject, false);
		NGUITools.SetActive( m_titlePanel.gameObject, true);
		SingletonResource<MusicControl>.Instance.TitleMusic();
		// Unsubscribed in OnDestroy; a player change can reveal the buttons while the loops below
		// still wait.
		JALVANEXPlayer.OnPlayerChanged += OnPlayerChange;
			
		// Check for first run.
		if(PlayerPrefs.GetInt("notFirstTime",0)==0)
		{
			// Removed again in StartLoad; on first run the buttons stay hidden until the panel is
			// closed by the decline handler or a login.
			JALVANEXFacebook.m_onChangedLoginEvent += FBChangedLogin;
			FacebookPanelShow();
		}
		else
		{
			// get the old player if not set
			if( AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID == string.Empty || AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID == "invalid")
			{
				// The loop below waits on IsLoading rather than on this callback.
				AutoCreatedSingleton<JALVANEXPlayer>.Instance.LoadLastPlayer(() =>
				{
					AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetLocalPlayer();
					NGUITools.SetActive(m_FBSignInButton, true);
				});
			}
			
			// Holds the coroutine while the player loads, so the social and play buttons appear
			// only afterwards.
			while(AutoCreatedSingleton<JALVANEXPlayer>.Instance.IsLoading)
			{
				yield return 1;	
			}
			
			NGUITools.SetActive(m_socialButtons, true);
			NGUITools.SetActive(m_playButton, true);
			
			// if we are metro, and signed on to play center, just block us out from fb, they are already signed in.
			if( AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID.StartsWith("UC") ||
				AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn())
			{
				// A PID starting with "UC" or an active Facebook login hides the sign-in button;
				// OnPlayerChange applies the same rule later.
				NGUITools.SetActive(m_FBSignInButton, false);
			}
			else
			{
				NGUITools.SetActive(m_FBSignInButton, true);
			}
		}
		
		JALVANEXAnalytics.OnMenuShown("title");
		
		// WAIT 7s or until a player is found.
		timeStamp = Time.realtimeSinceStartup;
		// Each frame the play button shows and the loop ends if maxUnlockedLevel is 0, more than
		// kAzureTimeout seconds have passed, the device is offline, neither service is signed in,
		// or an online player exists; otherwise it is hidden and the loop repeats. Example:
		// online, Facebook logged in, maxUnlockedLevel 3, no CurrentPlayer: hidden each frame
		// until 7 s pass.
		while(true)
		{
			// Read on every pass, so a player loaded meanwhile changes the outcome.
			int maxUnlocked = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["maxUnlockedLevel"].AsInt();
			if( maxUnlocked == 0 || (Time.realtimeSinceStartup - timeStamp) > kAzureTimeout)
			{
				NGUITools.SetActive(m_playButton, true);
				break;
			}
			// if either of the following are true, then we need to check our player object.
			if( AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.IsOnTheInternet
				&& (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn() || AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn))
			{
				// if no beacon, check again
				if( AutoCreatedSingleton<UCOnlinePlayer>.Instance.CurrentPlayer == null)
				{
					NGUITools.SetActive(m_playButton, false);
				}
				else
				{
					NGUITools.SetActive(m_playButton, true);
					break;
				}
			}
			else
			{
				// if we are offline, go ahead and enable our play buttons, or play with regular txt
				NGUITools.SetActive(m_playButton, true);
				break;
			}
			yield return 1;
		}
	}

  /// <summary>
  /// Without this the static event would keep a reference to this destroyed component and call into
  /// it.
  /// </summary>
  protected void OnDestroy()
  {
    JALVANEXPlayer.OnPlayerChanged -= OnPlayerChange;
  }
    
  		
	/// <summary>
	/// Runs when JALVANEXPlayer raises OnPlayerChanged; reveals play and social buttons at whatever
	/// point Start has reached.
	/// </summary>
	private void OnPlayerChange()
	{
		NGUITools.SetActive(m_playButton, true);
		NGUITools.SetActive(m_socialButtons, true);
		if( AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID.StartsWith("UC") ||
		   AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn())
		{
			NGUITools.SetActive(m_FBSignInButton, false);
		}
		else
		{
			NGUITools.SetActive(m_FBSignInButton, true);
		}
	}
	
	/// <summary>
	/// A successful Facebook login closes the first-run panel the same way declining does, so
	/// "notFirstTime" is also stored in that case; only the decline is logged as one.
	/// </summary>
	private void FBChangedLogin()
	{
		if(AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn())
		{
			FacebookNoThanksButtonPressed();
		}
	}
	
	// button
	public void MainMenuPlayButtonPressed()
	{
		// An unset m_playSFX just skips the spawn.
		if( m_playSFX != null )
		{
			Instantiate(m_playSFX);	
		}

		AutoCreatedSingleton<UC_Analytics>.Instance.CheckIsFirstSession();
		NGUITools.SetActive(m_loadingPanel.gameObject, true);
		// Invoke finds StartLoad by its name, so renaming that method breaks this call without a
		// compile error; it runs 0.1 s after the loading panel is activated.
		Invoke("StartLoad", 0.1f );
	}
	
	// button
	public void FacebookNoThanksButtonPressed()
	{	
		NGUITools.SetActive(m_facebookSignInPanel.gameObject, false);
		NGUITools.SetActive(m_playButton, true);
		NGUITools.SetActive(m_socialButtons, true);
		NGUITools.SetActive(m_FBSignInButton, true);
		
		// Stored on both paths, so the first-run panel is not offered at the next start.
		PlayerPrefs.SetInt("notFirstTime", 1);	
		
		// Signed in, the player accepted the offer, which FacebookOKButtonPressed logged.
		if( !AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn() )
		{
			var analyticsData = new Dictionary<string, string>();
			analyticsData["response"] = "no";
			JALVANEXAnalytics.LogEventWithParameters("Onboarding.TitleSocialPopup", analyticsData);
		}
		
		// Only runs SetLocalPlayer when there is no player yet: the PID is empty or the start's "invalid".
		if( AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID == "invalid" || string.IsNullOrEmpty(AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID) )
		{
			AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetLocalPlayer();
		}
	}
	
	/// <summary>
	/// Only logs; closing the panel happens through FBChangedLogin once the login state changes.
	/// </summary>
	public void FacebookOKButtonPressed()
	{
		var analyticsData = new Dictionary<string, string>();
		analyticsData["response"] = "yes";
		JALVANEXAnalytics.LogEventWithParameters("Onboarding.TitleSocialPopup", analyticsData);
	}
	
	
	/// <summary>
	/// Shows the panel only; it does not subscribe FBChangedLogin.
	/// </summary>
	public void FacebookPanelShow()
	{
		NGUITools.SetActive(m_facebookSignInPanel.gameObject, true);
	}

	
	public void Update()
	{
		// Quits when Escape is released.
		if( Input.GetKeyUp( KeyCode.Escape ) ) 
		{
			Application.Quit( );
		}
	}
	
	
	private void StartLoad()
	{
		// Removing a handler that was never added does nothing, so this is fine on non-first runs.
		JALVANEXFacebook.m_onChangedLoginEvent -= FBChangedLogin;
		// With a menu loaded, the empty scene replaces the title and the existing Main UI root is
		// activated; otherwise MenuScene is loaded after empty.
		if( MenuControlUI.Exists() )
		{
			Application.LoadLevel("empty");
			AutoCreatedSingleton<UIRootManager>.Instance.SetActiveUIRoot( UC_GameInfo.eUIRoots.Main.ToString() );
			JALVANEXAnalytics.OnMenuShown("Main");
		}
		else
		{
			Application.LoadLevel("empty");
			Application.LoadLevel("MenuScene");
		}
		
	}
}

/// <summary>
/// Each VariableContext holds one sub-context views can bind to, and each Property&lt;bool&gt;
/// holds a flag; the plain properties read and write through them.
/// </summary>
public class Ui : EZData.Context
{
    public readonly EZData.VariableContext<LevelsManagerContext> LevelsInfoEzVariableContext;
    public readonly EZData.VariableContext<PlayerContext> PlayerInfoEzVariableContext;
    public readonly EZData.VariableContext<JALVANEX_SocialContext> SocialEzVariableContext;
    public readonly EZData.VariableContext<UCRequests.Context> RequestsEzVariableContext;
    public readonly EZData.VariableContext<BoostContext> SelectedBoostEzVariableContext;
    private readonly EZData.Property<bool> _privateIsWin8Property;
    public readonly EZData.VariableContext<SocialGateManagerContext> GateInfoEzVariableContext;
    private readonly EZData.Property<bool> _privateIsProcessingProperty;
    public LevelsManagerContext LevelsInfo
    {
        get
        {
            return LevelsInfoEzVariableContext.Value;
        }
        set
        {
            LevelsInfoEzVariableContext.Value = value;
        }
    }
    public PlayerContext PlayerInfo
    {
        get
        {
            return PlayerInfoEzVariableContext.Value;
        }
        set
        {
            PlayerInfoEzVariableContext.Value = value;
        }
    }
    public JALVANEX_SocialContext Social
    {
        get
        {
            return SocialEzVariableContext.Value;
        }
        set
        {
            SocialEzVariableContext.Value = value;
        }
    }
    public UCRequests.Context Requests
    {
        get
        {
            return RequestsEzVariableContext.Value;
        }
        set
        {
            RequestsEzVariableContext.Value = value;
        }
    }
    public BoostContext SelectedBoost
    {
        get
        {
            return SelectedBoostEzVariableContext.Value;
        }
        set
        {
            SelectedBoostEzVariableContext.Value = value;
        }
    }
    public EZData.Property<bool> IsWin8Property
    {
        get
        {
            return _privateIsWin8Property;
        }
    }
    public bool IsWin8
    {
        get
        {
            return IsWin8Property.GetValue();
        }
        set
        {
            IsWin8Property.SetValue(value);
        }
    }
    public SocialGateManagerContext GateInfo
    {
        get
        {
            return GateInfoEzVariableContext.Value;
        }
        set
        {
            GateInfoEzVariableContext.Value = value;
        }
    }
    public EZData.Property<bool> IsProcessingProperty
    {
        get
        {
            return _privateIsProcessingProperty;
        }
    }
    public bool IsProcessing
    {
        get
        {
            return IsProcessingProperty.GetValue();
        }
        set
        {
            IsProcessingProperty.SetValue(value);
        }
    }
    /// <summary>
    /// Plain callback fields, not bound properties.
    /// </summary>
    public System.Action m_LevelEndedDelegate;
    public System.Action m_LevelFailedDelegate;
    public System.Action m_UnlockDelegate;
    public System.Action m_GetMoreDelegate;
    public System.Action<bool> m_PurchasedMoreOnDeathDelegate;
    public System.Action m_onResetInfo;
    /// <summary>
    /// All sub-contexts start null; ViewModel.Awake fills all but SelectedBoost.
    /// </summary>
    public Ui()
    {
        LevelsInfoEzVariableContext = new EZData.VariableContext<LevelsManagerContext>(null);
        PlayerInfoEzVariableContext = new EZData.VariableContext<PlayerContext>(null);
        SocialEzVariableContext = new EZData.VariableContext<JALVANEX_SocialContext>(null);
        RequestsEzVariableContext = new EZData.VariableContext<UCRequests.Context>(null);
        SelectedBoostEzVariableContext = new EZData.VariableContext<BoostContext>(null);
        _privateIsWin8Property = new EZData.Property<bool>();
        GateInfoEzVariableContext = new EZData.VariableContext<SocialGateManagerContext>(null);
        _privateIsProcessingProperty = new EZData.Property<bool>();
    }
    /// <summary>
    /// Selects only when the index differs, so reselecting the current level skips SelectItem;
    /// LevelsInfo must be set or this throws NullReferenceException.
    /// </summary>
    public void SelectLevel(int levelNum)
    {
        if (levelNum != LevelsInfo.LevelCollection.SelectedIndex)
        {
            LevelsInfo.LevelCollection.SelectItem(levelNum);
        }
    }
}

public class ViewModel : MonoSingleton<ViewModel>
{

  public NguiRootContext View = null;

  public Ui Context = null;
  
  protected override void Awake()
  {
	// Called before base.Awake; TitleControlUI.Start calls it as well.
	UC_GameInfo.StaticInitialize();
	base.Awake();
    Context = new Ui();
    View.SetContext(this.Context);
    Context.PlayerInfo = AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context;
    Context.LevelsInfo = SingletonResource<LevelsManager>.Instance.GetContext();
    Context.Social = AutoCreatedSingleton<JALVANEX_SocialControl>.Instance.m_context;
    Context.Requests = Singleton<UCRequests>.Instance.m_context;
    Context.GateInfo = AutoCreatedSingleton<SocialGateManager>.Instance.m_context;
    // Registers the view as the Main UI root, the one StartLoad activates when a menu already
    // exists.
    AutoCreatedSingleton<UIRootManager>.Instance.AddUIRoot(UC_GameInfo.eUIRoots.Main.ToString(), View.gameObject, 16.0f/9.0f, 16.0f/9.0f );	
    // Both objects survive scene loads, so loading "empty" in StartLoad leaves them in place.
    DontDestroyOnLoad(this.gameObject);
    DontDestroyOnLoad(View.gameObject);
    UC_GameInfo.LoadHUD();
  }
}
