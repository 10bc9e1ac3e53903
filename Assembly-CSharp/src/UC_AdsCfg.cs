/*
 * Decides when ads appear and when a rewarded video earns a Boost. Init reads the ad locations
 * from eAdLocations, registers one unit per location, subscribes to purchases and registers for
 * A/B data so that ApplyABTests can retune the static thresholds. Banner units show only once the
 * player's highest unlocked level reaches m_minLevelBeforeAds. The rewarded unit runs TryVideoAd,
 * which needs three gates to pass before it pauses time and plays through _UCPlayVideoAd.
 * _UCVideoResult then unpauses and, for rewarded plays only, counts stamps and grants a charge.
 * Timestamps and stamps live in PlayerExtra under "RVA_Next", "RVB_Last" and "RVA_Stamps".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using ReceiptBase = JALVANEXStoreKit.ReceiptBase;

public class UC_AdsCfg
{
    /// <summary>
    /// Each name is used as both a location key and a unit key, through Enum.GetNames and ToString.
    /// </summary>
    public enum eAdLocations
    {
        MenuPopups,
        Pause,
        EOG,
        RewardedVid,
        InterstitialVid,
    };

    static LocalizedString m_watchVideoText     = new LocalizedString( "Watch a video to earn a Boost?" );
    static LocalizedString m_videoMoreText      = new LocalizedString( "Watch {0} more videos to earn a Boost." );
    static LocalizedString m_videoEarnedText    = new LocalizedString( "You've earned a Boost!" );
    static LocalizedString m_videoFailedText    = new LocalizedString( "Sorry, something went wrong and no video was found.  Try again later." );

    /// <summary>
    /// Default gap of 1440 minutes, so at most one rewarded video every 24 hours.
    /// </summary>
    static int m_numMinutesBetweenVideoAds      = 1440;
    /// <summary>
    /// At least this many unlocked Boosts are needed before a rewarded video is offered.
    /// </summary>
    static int m_numUnlockedBoostsForVideoAds   = 2;
    /// <summary>
    /// After a purchase, rewarded videos are held back for this many minutes (7200 = 5 days).
    /// </summary>
    static int m_numMinSinceLastPurchaseVideoAds= 7200;

    /// <summary>
    /// Completed videos needed per Boost; with the default of 1, every completed video pays out.
    /// </summary>
    static int m_numViewsToEarn                 = 1;
    static int m_minLevelBeforeAds              = 10;

    /// <summary>
    /// Set just before TryVideoAd plays a video and cleared at the end of _UCVideoResult, so only
    /// that path's result is treated as rewarded. Interstitial plays leave it false.
    /// </summary>
    public static bool bIsVidRewarded = false;

    /// <summary>
    /// Plays the video. While it is null, neither video unit pauses time or plays anything, and
    /// "RVB_Last" is not written.
    /// </summary>
    public static JALVANEXMetroBridge.MetroFuncNoArg _UCPlayVideoAd = null;

    /// <summary>
    /// Runs when A/B data arrives, through the registration in Init. A null "AdCfg" leaves the
    /// defaults above, and values read here affect only checks made afterwards.
    /// </summary>
    static void ApplyABTests()
    {
        Dictionary<string, string> adCfg = AutoCreatedSingleton<RRGABTestManager>.Instance.GetTestData( "AdCfg" );
        if ( adCfg != null )
        {
            //video stamp button
            RRGABTestManager.TryGetIntValue( adCfg, "VidminBetween", ref m_numMinutesBetweenVideoAds );
            RRGABTestManager.TryGetIntValue( adCfg, "VidminUnlocked", ref m_numUnlockedBoostsForVideoAds );
            RRGABTestManager.TryGetIntValue( adCfg, "VidminLastIAP", ref m_numMinSinceLastPurchaseVideoAds );
            
            RRGABTestManager.TryGetIntValue( adCfg, "VidminToEarn", ref m_numViewsToEarn );

            RRGABTestManager.TryGetIntValue(adCfg, "minLevelForAds", ref m_minLevelBeforeAds);
        }
    }

    public static void Init()
    {
        JALVANEXStoreKitManager.purchaseSucceededEvent += JALVANEXStoreKitManager_purchaseSucceededEvent;

		// Thresholds can change after Init, so every unit callback reads the static fields when it
		// runs, not when it is registered.
		AutoCreatedSingleton<RRGABTestManager>.Instance.RegisterForABData( ApplyABTests );

        JALVANEXAdManager adMgr = AutoCreatedSingleton<JALVANEXAdManager>.Instance;

        // Skip counts follow enum order, so only InterstitialVid skips 5 requests before each one
        // it shows; keep the array length equal to the enum count.
        adMgr.SetLocations( Enum.GetNames( typeof( eAdLocations ) ), new int[]{ 0, 0, 0, 0, 5 } );
        // The first callback shows the banner only at or above the level threshold; the second
        // hides it unconditionally.
        adMgr.AddUnit(eAdLocations.MenuPopups.ToString(), "MenuPopups_PubC", null,
            ( ad ) =>
            {
                if ( SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel>= m_minLevelBeforeAds )
                {
                    AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAd( true );
                }
            },
            ( ad ) =>
            {
                AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAd( false );
            },
            1f );

        adMgr.AddUnit(eAdLocations.Pause.ToString(), "Pause_PubC", null,
             (ad) =>
             {
                 if (SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel >= m_minLevelBeforeAds)
                 {
                     AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAd(true);
                 }
             },
             (ad) =>
             {
                 AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAd(false);
             },
            1f);

        adMgr.AddUnit(eAdLocations.EOG.ToString(), "EOG_PubC", null,
            (ad) =>
            {
                if (SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel >= m_minLevelBeforeAds)
                {
                    AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAd( true );
                }
            },
            (ad) =>
            {
                AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowBannerAd( false );
            }, 
			1f );

        // The level check comes first; TryVideoAd then applies the Boost, purchase and interval
        // gates.
        adMgr.AddUnit(eAdLocations.RewardedVid.ToString(), "PubC_vid", null,
            (ad) =>
            {
                if (SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel >= m_minLevelBeforeAds)
                {
                    TryVideoAd();
                }
            },
            (ad) =>
            {
            },
            1f );

        adMgr.AddUnit(eAdLocations.InterstitialVid.ToString(), "Interstitial_vid", null,
            (ad) =>
            {
                if (SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel >= m_minLevelBeforeAds)
                {
                    // Pauses game time before playing, and _UCVideoResult's UnPause balances it.
                    // The rewarded flag is not set, so no stamp is counted.
                    if (_UCPlayVideoAd != null)
                    {
                        JALVANEXTime.Pause();
                        _UCPlayVideoAd();
                    }
                }
            },
            (ad) =>
            {
            },
            1f);        
    }

    /// <summary>
    /// All three arguments are ignored: any successful purchase pushes "RVA_Next" to now plus
    /// m_numMinSinceLastPurchaseVideoAds. For example, a purchase at 12:00 UTC with the default of
    /// 7200 minutes blocks videos until 12:00 five days later.
    /// </summary>
    static void JALVANEXStoreKitManager_purchaseSucceededEvent( string arg1, ReceiptBase arg2, bool arg3 )
    {
        DateTime next = DateTime.UtcNow;

        AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["RVA_Next"].SetValue( System.Convert.ToString( next + new TimeSpan( 0, m_numMinSinceLastPurchaseVideoAds, 0 ), CultureInfo.InvariantCulture ) );
        AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
    }

    /// <summary>
    /// Checks three gates in order and returns silently at the first failure. The order is unlocked
    /// Boost count, then the post-purchase block, then the interval since the last video.
    /// </summary>
    static void TryVideoAd()
    {
        {//board count min
            int numOpenBoosts = 0;
            // Counts the types from PerMatch_Clock up to, but not including, Special_Clock. Types
            // with no registered Boost are skipped.
            for ( int i = (int)BoostContext.eBoostType.PerMatch_Clock; i < (int)BoostContext.eBoostType.Special_Clock; ++i )
            {
                Boost boost = SingletonResource<BoostRegistry>.Instance.GetBoost( (BoostContext.eBoostType)i );
                if ( boost != null )
                {
                    if ( boost.IsUnlocked )
                        numOpenBoosts++;
                }
            }

            if ( numOpenBoosts < m_numUnlockedBoostsForVideoAds )
                return;
        }

        {//In app min
            // RVA_Next is written on purchase as an invariant-culture string; parsing must use the
            // same culture. Before any purchase it is missing, which reads as no block.
            DateTime next = Convert.ToDateTime( AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["RVA_Next"].Value as string, CultureInfo.InvariantCulture );
            DateTime now = DateTime.UtcNow;
            if ( now < next )
                return;
        }

        {//watch timer
            // Missing until the first video, which reads as long ago.
            DateTime last = Convert.ToDateTime( AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["RVB_Last"].Value as string, CultureInfo.InvariantCulture );
            DateTime now = DateTime.UtcNow;

            // A stored time in the future, for example after the clock was set back, is pulled
            // back one full interval, so the check below passes immediately.
            if ( last > now )
                last = now - new TimeSpan( 0, m_numMinutesBetweenVideoAds, 0 );

            // For example, with a 1440-minute interval, a last view at 09:00 on one day allows the
            // next at 09:00 on the following day.
            if ( now >= last.Add( new TimeSpan( 0, m_numMinutesBetweenVideoAds, 0 ) ) )
            {
                if ( _UCPlayVideoAd != null )
                {
                    JALVANEXTime.Pause();
                    // Set before the call so the flag is already in place when _UCVideoResult
                    // reads it.
                    bIsVidRewarded = true;
                    _UCPlayVideoAd();
                    // The time is recorded when playback starts, not when it finishes, so a
                    // skipped or failed video still starts a new interval.
                    AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["RVB_Last"].SetValue( Convert.ToString( now, CultureInfo.InvariantCulture ) );
                    AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
                }
            }
        }
    }

    /// <summary>
    /// Always unpauses first, matching the Pause in both video paths. Stamps and rewards apply only
    /// while bIsVidRewarded is set.
    /// </summary>
    public static void _UCVideoResult(bool bCompleted)
    {
        JALVANEXTime.UnPause();
        
        if (bIsVidRewarded) 
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms[ "completed" ] = bCompleted.ToString();
            JALVANEXAnalytics.LogEventWithParameters( "Ad.RewardedVidResult", parms );

            if ( bCompleted )
            {
                // For example, with m_numViewsToEarn at 3, stored stamps of 0 become 1, which is
                // below 3, so the popup says 2 more. The third completed video reaches 3, resets
                // to 0 and grants a charge.
                int stamps = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["RVA_Stamps"].AsInt();
                stamps += 1;
                if ( stamps >= m_numViewsToEarn )
                {
                    stamps = 0;

                    List<Boost> openBoosts = new List<Boost>();
                    // Same type range as the gate in TryVideoAd. Only unlocked Boosts can receive
                    // the charge.
                    for ( int i = (int)BoostContext.eBoostType.PerMatch_Clock; i < (int)BoostContext.eBoostType.Special_Clock; ++i )
                    {
                        Boost boost = SingletonResource<BoostRegistry>.Instance.GetBoost( (BoostContext.eBoostType)i );
                        if ( boost != null )
                        {
                            if ( boost.IsUnlocked )
                                openBoosts.Add( boost );
                        }
                    }

                    if ( openBoosts.Count == 0 )
                    {
                        Debug.LogError( "WTF!  no available boosts?  how did i get here!?" );

						JALVANEXAnalytics.LogEvent("FailedVideoBoost");
						return;
                    }

                    // The integer Range excludes its upper bound, so idx runs from 0 to Count - 1.
                    int idx = UnityEngine.Random.Range( 0, openBoosts.Count );
                    openBoosts[ idx ].Charges = openBoosts[ idx ].Charges + 1;

                    AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowPopup( m_videoEarnedText, "+1 " + openBoosts[ idx ].BoostName );
                }
                else
                {
                    AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowPopup( JALVANEXMiscTools.StringFormat( m_videoMoreText, m_numViewsToEarn - stamps ), string.Empty );
                }

                // Stores the reset or incremented count in both branches, then marks the player
                // dirty.
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerExtra["RVA_Stamps"].SetValue( stamps );
                AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();                    
            }
            else
            {
                AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowPopup( m_videoFailedText, string.Empty );
            }
        }
        // Cleared in every path that gets this far, so a later interstitial result is not counted
        // as rewarded.
        bIsVidRewarded = false;
    }
}
