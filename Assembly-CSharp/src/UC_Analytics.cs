/*
 * Singleton that feeds the analytics layer. In Awake it subscribes to Facebook login changes, Xbox
 * Live sign-in and player-change events, supplies default parameters for every logged event, and
 * applies A/B text overrides when test data arrives. Each first-login event is guarded by a
 * PlayerExtra flag. A PlayerPrefs flag marks the first session of an install, and while it holds,
 * each play, finish and failure also updates an onboarding user stat. Plays are counted on every
 * session and reported on quit.
 */
using UnityEngine;
using System.Collections.Generic;

public class UC_Analytics : AutoCreatedSingleton<UC_Analytics>
{
    JALVANEXAnalytics.TimedEvent m_firstSessionEvent = null;

    int m_numPlayed = 0;

    protected override void Awake()
    {
        base.Awake();

        JALVANEXFacebook.m_onChangedLoginEvent += OnFBChanged;
        RRGXBoxLiveBridge.OnSigninSuccess += OnXBLogInSuccess;
        // The gamer's profile loads after the sign-in: the first login is read from it then.
        JALVANEXPlayer.OnPlayerChanged += OnXBLProfile;
        JALVANEXPlayer.OnPlayerTakenOver += OnXBLProfile;
        JALVANEXAnalytics.m_defaultFillDictionary += GetDefaultParms;

        AutoCreatedSingleton<RRGABTestManager>.Instance.RegisterForABData( OnABInfoReceived );
    }

    void OnABInfoReceived()
    {
		// "textKeys" overrides strings by key and "textIdx" by index. Either may be absent.
		Dictionary<string, string> strings = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestData( "textKeys" );
		if ( strings != null )
        {
			Language.OverrideStrings( null, strings );
		}
        
		strings = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestData( "textIdx" );
		if ( strings != null )
        {
			Language.OverrideStringsByIndex( null, strings );
		}
	}
    
    void OnFBChanged()
    {
        if (AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn())
        {
            // The flag is set once the first login is logged (a missing flag reads false), so the
            // first-login event fires once.
            if (!AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["NotFB1st"].AsBool())
            {
                JALVANEXAnalytics.LogEvent( "Social.FB1stLogin" );

                AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["NotFB1st"].SetValue(1);
            }
        }
    }
    void OnXBLogInSuccess( string gamerTag, string hashedXUID )
    {
        OnXBLProfile();
    }
    void OnXBLProfile()
    {
        // Logs only when the loaded player's PID equals the signed-in hashed XUID. It is run from
        // both sign-in and player-change events because either can happen last.
        if (AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID == AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.HashedXUID
            && !AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["NotXBL1st"].AsBool())
        {
            JALVANEXAnalytics.LogEvent( "Social.XBL1stLogin" );

            AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["NotXBL1st"].SetValue(1);
        }
    }

    void GetDefaultParms( Dictionary<string, string> data )
    {
        // Scene 0 reports "Title". Otherwise the current level is reported only when a
        // LevelsManager context exists; if not, no "level" key is written.
        if ( Application.loadedLevel == 0 )
        {
            data[ "level" ] = "Title";
        }
        else if ( SingletonResource<LevelsManager>.Exists() && SingletonResource<LevelsManager>.Instance.GetContext() != null )
        {            
            data[ "level" ] = SingletonResource<LevelsManager>.Instance.GetContext().CurrentLevel.ToString();
        }

        // An absent player, an empty PID or "invalid" gives "no player" instead of reading
        // PlayerData.
        if ( AutoCreatedSingleton<JALVANEXPlayer>.Exists() && AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID != string.Empty && AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID != "invalid" )
        {
            data[ "unlockedLevel" ] = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData[ "maxUnlockedLevel" ].AsString();
        }
        else
        {
            data[ "unlockedLevel" ] = "no player";
        }
    }

    public void CheckIsFirstSession()
    {
        // The default of 1 makes a fresh install count as the first session. The flag is cleared
        // at once, so only that run creates m_firstSessionEvent, which gates the onboarding stats
        // below.
        if ( PlayerPrefs.GetInt( "1stSess", 1 ) == 1 )
        {
            PlayerPrefs.SetInt( "1stSess", 0 );
            m_firstSessionEvent = new JALVANEXAnalytics.TimedEvent( "Onboarding.FirstSession" );            
        }
    }

    public void NotifyPlayed()
    {
        // Counts every play regardless of session, for the quit report.
        m_numPlayed++;

        if ( m_firstSessionEvent != null )
        {
            JALVANEXAnalytics.UpdateUserStat( "Onboarding.FirstSessionPlays", 1 );
        }
    }

    public void NotifyFinished( int score, int newStars )
    {
        JALVANEXAnalytics.OnLevelBeat(new Dictionary<string, string>() { { "scene", Application.loadedLevelName }, { "score", score.ToString() }, { "stars", newStars.ToString() } });

        if ( m_firstSessionEvent != null )
        {
            JALVANEXAnalytics.UpdateUserStat( "Onboarding.FirstSessionFins", 1 );
        }
    }

    public void NotifyFailed()
    {
        if ( m_firstSessionEvent != null )
        {
            JALVANEXAnalytics.UpdateUserStat( "Onboarding.FirstSessionFails", 1 );
        }
    }

    public override void OnApplicationQuit()
    {
        Dictionary<string, string> parms = new Dictionary<string, string>();
        parms[ "howmany" ] = m_numPlayed.ToString();
        JALVANEXAnalytics.LogEventWithParameters( "Retention.LevelsInSession", parms );

        base.OnApplicationQuit();
    }
}
