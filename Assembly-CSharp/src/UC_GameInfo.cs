/*
 * Holds game-wide constants, static hooks and achievement definitions, and runs the one-time
 * start-up. That start-up creates the config and sets up analytics, the Facebook service, players,
 * achievement resubmission, leaderboards, purchases, currency, store products and ads. The static
 * constructor sets the crypt hash the first time the class is used, before StaticInitialize can
 * run. StaticInitialize guards itself with ms_bInitialized, so repeat calls return at once. QA
 * builds get their own service keys, the UC_Debug shortcuts and verbose log channels. The scene
 * helpers load the menu and HUD additively only when their view models are absent.
 */
using UnityEngine;

public class UC_GameInfo
{
    #region Azure info
    /// <summary>
    /// Staging and production endpoint and key pairs.
    /// </summary>
    public const string _azureEndPoint_staging = "https://staging.backend.example/";
    public const string _applicationKey_staging = "YOUR_STAGING_APPLICATION_KEY";
    public const string _azureEndPoint = "https://backend.example/";
    public const string _applicationKey = "YOUR_APPLICATION_KEY";
	#endregion
	
    #region Load Tubes !
    
    /// <summary>
    /// Optional loading-video callbacks. StaticInitialize invokes ms_StopLoadVideo only when it has
    /// been assigned.
    /// </summary>
    public static JALVANEXMetroBridge.MetroFuncNoArg ms_PlayLoadVideo;
    public static JALVANEXMetroBridge.MetroFuncNoArg ms_PlayLoadVideoStarted;
    public static JALVANEXMetroBridge.MetroFuncNoArg ms_StopLoadVideo;
    #endregion

    ///////////////////////////
    #region Cold boot
    private static bool ms_bInitialized = false;
    #endregion
    
    
    #region Leaderboard info

    /// <summary>
    /// Name given to the overall leaderboard created in StaticInitialize.
    /// </summary>
    public static string kLB_Overall = "Overall";
    #endregion

    #region UI Roots

    public enum eUIRoots
    {
        Main,
        HUD,
    }
    #endregion

    #region Achievement defs

    /// <summary>
    /// Each definition takes an id, numbered 1 to 12 in order here, and a second argument. For
    /// Gargling, By the Book, Light my Fire and Positive Reinforcement, that argument equals the
    /// count in the trailing description (25, 50, 30 and 100).
    /// </summary>
    public static JALVANEXAchievements.AchievementDef achievement_BuddingBuilder
        = new JALVANEXAchievements.AchievementDef(1, 1);                                // 1:"Budding Builder" -= Earn 100 skulls.

    public static JALVANEXAchievements.AchievementDef achievement_AccreditedArchitect
        = new JALVANEXAchievements.AchievementDef(2, 1);                                // 17:"Accredited Architect" - Earn 2500 skulls.

    public static JALVANEXAchievements.AchievementDef achievement_CertifiedContractor
        = new JALVANEXAchievements.AchievementDef(3, 1);                                // 18:"Certified Contractor" - Earn 10,000 skulls.    

    public static JALVANEXAchievements.AchievementDef achievement_SpeedyEngineering
        = new JALVANEXAchievements.AchievementDef(4, 1);                                // 4:"Speedy Engineering" - Complete a level in under the base EPS.
   
    public static JALVANEXAchievements.AchievementDef achievement_Gargling
        = new JALVANEXAchievements.AchievementDef(5, 25);                               // 3:"Gargling" - Die 25 times.

    public static JALVANEXAchievements.AchievementDef achievement_ByTheBook
        = new JALVANEXAchievements.AchievementDef(6, 50);                               // 19:"By the Book" - Die 50 times while following a step-by-step guide available on YouTube.

    public static JALVANEXAchievements.AchievementDef achievement_JoinTheCircus
        = new JALVANEXAchievements.AchievementDef(7, 1);                                // 10:"Join the Circus" - Destroy a clown block.

    public static JALVANEXAchievements.AchievementDef achievement_HoleyCathedral
        = new JALVANEXAchievements.AchievementDef(8, 1);                                // 20:"Cathedral Holes" - Complete a cathedral level without buying a wall or ceiling block.

    public static JALVANEXAchievements.AchievementDef achievement_LightMyFire
        = new JALVANEXAchievements.AchievementDef(9, 30);                               // 8:"Light my Fire" - Place 30 fire blocks.

    public static JALVANEXAchievements.AchievementDef achievement_AHelpingHand
        = new JALVANEXAchievements.AchievementDef(10, 1);                                // 22:"Helping Hand" - Give a friend a component of any kind.

    public static JALVANEXAchievements.AchievementDef achievement_PositiveReinforcement
        = new JALVANEXAchievements.AchievementDef(11, 100);                              // 21:"Positive Reinforcement" - Get 100 likes on your level.

    public static JALVANEXAchievements.AchievementDef achievement_ShoddyFoundation
        = new JALVANEXAchievements.AchievementDef(12, 1);                                // 23:"Shoddy Foundation" - Build a level without using any blue blocks.
    #endregion

    /// <summary>
    /// Calling SetCrypt here sets the application hash before any static member of the class,
    /// StaticInitialize included, executes.
    /// </summary>
    static UC_GameInfo()
    {
        
        SetCrypt();
    }
    public static void SetCrypt()
    {
        JALVANEXCrypt.ms_applicationHash = "YOUR_APPLICATION_HASH";
    }

    public static void StaticInitialize()
    {
        // Ensures the start-up sequence runs at most once; later calls return immediately.
        if (UC_GameInfo.ms_bInitialized)
        {
            return;
        }

        // This forces us to clear out old world transforms on clicked blocks :o
        Input.simulateMouseWithTouches = false;

        Singleton<GameConfig>.CreateInstance();
        // The flag is set right after the config is created, so a repeat call made while the rest
        // of this method runs also returns early.
        UC_GameInfo.ms_bInitialized = true;

        if (UC_GameInfo.ms_StopLoadVideo != null)
        {
            UC_GameInfo.ms_StopLoadVideo();
        }

        // Set up analytics and T&T tracking
        if (JALVANEXMiscTools.IsQABuild())
        {
            // The QA and release branches differ only in the keys they pass; both then continue to
            // the shared start below.
            AutoCreatedSingleton<JALVANEXAnalytics>.Instance.SetSwrveInfo(1, "YOUR_QA_SWRVE_API_KEY");
            AutoCreatedSingleton<JALVANEXFacebook>.Instance.Init("YOUR_QA_FACEBOOK_APP_ID");
            JALVANEXAnalytics.StartSession("YOUR_QA_SESSION_KEY");
        }
        else
        {
            AutoCreatedSingleton<JALVANEXAnalytics>.Instance.SetSwrveInfo(1, "YOUR_SWRVE_API_KEY");
            AutoCreatedSingleton<JALVANEXFacebook>.Instance.Init("YOUR_FACEBOOK_APP_ID");
            JALVANEXAnalytics.StartSession("YOUR_SESSION_KEY");
        }
        // Starts after either branch has set the keys and started the session. The platform is
        // then logged as user info.
        AutoCreatedSingleton<JALVANEXAnalytics>.Instance.StartSwrve();
        JALVANEXAnalytics.LogUserInfo("platform", "wp8");
        AutoCreatedSingleton<UC_Analytics>.CreateInstance();
        // Start scene index 0 creates a new player with the string "invalid" and false. Any other
        // scene loads the last player and passes SetLocalPlayer as the callback.
        if (Application.loadedLevel == 0)
        {
            AutoCreatedSingleton<JALVANEXPlayer>.Instance.CreateNewPlayer("invalid", false);
        }
        else
        {
            AutoCreatedSingleton<JALVANEXPlayer>.Instance.LoadLastPlayer(AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetLocalPlayer);
        }

        // Achievements are resubmitted on each receive event. The handler is added only once
        // because the guard above keeps this code from running again.
        RRGXBoxLiveBridge.OnReceiveAchievements += JALVANEXAchievements.ResubmitAchievements;

        AutoCreatedSingleton<UCOnlinePlayer>.CreateInstance();

        // Set up leaderboards
        Singleton<JALVANEXLeaderboards>.CreateInstance();


        // Creates the overall leaderboard, which keeps the best of the totals the levels submit. It
        // is made after the leaderboard singleton that it depends on.
        new RRGLB_XBL(kLB_Overall, RRGXBoxLiveBridge.LeaderboardAggregation.Max);

        // Set up IAP
        AutoCreatedSingleton<JALVANEXStoreKit>.Instance.Init("NEEDSGOOGLEPLAYKEY");
        JALVANEXStoreKit.m_jalvanexKey = "NEEDSRRGKEY";
        JALVANEXStoreKit.m_jalvanexVerifyTag = "uc";
        // The currency singleton is created before SetupCurrencies registers the single "skulls"
        // currency and before the IAP list is built.
        Singleton<JALVANEXCurrency>.CreateInstance();
        JALVANEXCurrency.SetupCurrencies(new string[] { "skulls" });
        AutoCreatedSingleton<JALVANEXCurrencyIAPManager>.Instance.InitIAPList();
        
        // The registry is created first so its product list can then be fetched and checked.
        SingletonResource<JALVANEXStoreRegistry>.CreateInstance();
        SingletonResource<JALVANEXStoreRegistry>.Instance.GetAndCheckProductList();

        UC_AdsCfg.Init();

        #region Setup debug if QA build
        // QA builds create the debug shortcut component and enable every listed log channel;
        // release builds only clear isDebugBuild.
        if (JALVANEXMiscTools.IsQABuild())
        {
            AutoCreatedSingleton<UC_Debug>.CreateInstance();
            Debug.EnableChannel("system", true);
            Debug.EnableChannel("game", true);
            Debug.EnableChannel("Swrve", true);
            Debug.EnableChannel("LB", true);
            Debug.EnableChannel("FB", true);
            Debug.EnableChannel("AD", true);
            Debug.EnableChannel("JALVANEXPlayer", true);
            Debug.EnableChannel("Metro", true);
            Debug.EnableChannel("IAP", true);
            Debug.EnableChannel("online", true);
            Debug.isDebugBuild = true;
        }
        else
        {
            Debug.isDebugBuild = false;
        }
        #endregion
    }

    #region Level Scene management
    /// <summary>
    /// Additive loading keeps the current scene, and the load is skipped while a ViewModel already
    /// exists.
    /// </summary>
    public static void LoadMenu()
    {
        if (!ViewModel.Exists())
        {
            Application.LoadLevelAdditive("MenuScene");
        }
    }
    /// <summary>
    /// Same pattern as LoadMenu, keyed on InGameViewModel.
    /// </summary>
    public static void LoadHUD()
    {
        if (!InGameViewModel.Exists())
        {
            Application.LoadLevelAdditive("HUD");
        }
    }
    #endregion

    /// <summary>
    /// Builds tile XML with square, wide and large square image bindings and submits it as a tile
    /// notification. Branding is off in each binding, and the first two bindings name a fallback
    /// template.
    /// </summary>
    public static void AddBaseTile()
    {
        // docs for templates: http://msdn.microsoft.com/en-us/library/windows/apps/hh761491.aspx

        string xml = @"
            <tile>
              <visual version=""2"">
                <binding template=""TileSquare150x150Image"" fallback=""TileSquareImage"" branding=""None"">
                  <image id=""1"" src=""ms-appx:///Assets/SquareTile.png"" alt=""Throne Together"" />
                </binding>
                <binding template=""TileWide310x150Image"" fallback=""TileWideImage"" branding=""None"">
                  <image id=""1"" src=""ms-appx:///Assets/WideTile.png"" alt=""Throne Together"" />
                </binding>
                <binding template=""TileSquare310x310Image"" branding=""None"">
                  <image id=""1"" src=""ms-appx:///Assets/SquareTile310.png"" alt=""Throne Together"" />
                </binding>
              </visual>
            </tile>
        ";
        // Wraps the XML with the tag "tag_title" and 0 before handing it to the bridge singleton.
        JALVANEXMetroBridge.TileNotifyInfo notifyInfo = new JALVANEXMetroBridge.TileNotifyInfo(xml, "tag_title", 0);
        AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.AddTileNotification(notifyInfo);
    }
}
