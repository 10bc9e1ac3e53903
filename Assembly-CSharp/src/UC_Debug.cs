/*
 * Provides keyboard shortcuts that, checked every frame, change debug state and trigger game
 * actions: cycling the grid and log mode, losing or refilling lives, unlocking all levels and
 * boosts, resetting the level, requesting a win, toggling glow and playing a video ad. Start turns
 * the component off outside QA builds, so none of the keys work there. The flags bWin, bNoGlow and
 * showGridMode are public statics.
 */
using UnityEngine;

public class UC_Debug : AutoCreatedSingleton<UC_Debug>
{
    public static bool bWin = false;
    public static bool bNoGlow = false;
    public static int showGridMode = 0;
    void Start()
    {
        // We don't want to run this in production builds
        if (!JALVANEXMiscTools.IsQABuild())
        {
            // Disabling the behaviour stops Unity from calling Update, which is where every
            // shortcut is handled.
            enabled = false;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            // Cycles through modes 0 to 4. Pressing G at mode 4 gives (4+1)%5 = 0, which clears
            // the on-screen log and turns logging off, while modes 1 to 4 keep it on.
            showGridMode = (showGridMode + 1) % 5;
            if (showGridMode == 0)
            {
                OnscreenLog.Clear();
            }
            OnscreenLog.m_bEnableLog = showGridMode > 0;
        }
        if (Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.LoseLife();
        }

        if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context.RefreshAllLives();
        }
        if (Input.GetKeyDown(KeyCode.U))
        {
            SingletonResource<LevelsManager>.Instance.SetAllLevelsUnlocked();
            // Runs ahead of the GetBoost lookups in the loop below.
            SingletonResource<BoostRegistry>.Instance.InitBoostDict();
            foreach (Boost boost in SingletonResource<BoostRegistry>.Instance.m_boosts)
            {
                SingletonResource<BoostRegistry>.Instance.GetBoost(boost).Unlock();
            }
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            // The failure is reported with a null argument before the reset runs.
            JALVANEXAnalytics.OnLevelFailed(null);
            AutoCreatedSingleton <JALVANEXLevelResetManager>.Instance.Reset();
        }

        // bWin can only be set while a BlockManager exists. Once none exists it is cleared every
        // frame, so a request never outlasts the BlockManager.
        if (BlockManager.Exists())
        {
			if (Input.GetKeyDown(KeyCode.W))
			{
				bWin = true;
			}
        }
        else
        {
            bWin = false;
        }
        
        if (Input.GetKeyDown(KeyCode.P))
        {
            bNoGlow = !bNoGlow;
        }

        if (Input.GetKeyDown(KeyCode.V))
        {
            UC_AdsCfg._UCPlayVideoAd();
        }

    }
}
