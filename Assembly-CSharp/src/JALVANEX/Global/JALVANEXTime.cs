global using JALVANEXTime = JALVANEX.Global.Time;

using System;
using System.Collections;

namespace JALVANEX.Global
{
    /// <summary>
    /// Time that keeps running while the game is paused (timeScale 0), plus the pause and slow
    /// motion switches. Most files reach it as JALVANEXTime.
    /// </summary>
    public static class Time
    {
        private static float ms_timeScaleBeforePause = 1f;
        private static bool ms_paused;
        private static int ms_slowMoRun;

        public static float realtimeSinceStartup
        {
            get { return UnityEngine.Time.realtimeSinceStartup; }
        }

        /// <summary>The unscaled length of the last frame.</summary>
        public static float RealDeltaTime
        {
            get { return UnityEngine.Time.unscaledDeltaTime; }
        }

        /// <summary>The unscaled length of the last frame, no longer than one frame at minFPS.</summary>
        public static float RealDeltaTimeCapped(float minFPS)
        {
            return Math.Min(RealDeltaTime, 1f / minFPS);
        }

        public static void Pause()
        {
            if (!ms_paused)
            {
                ms_paused = true;
                ms_timeScaleBeforePause = UnityEngine.Time.timeScale;
                UnityEngine.Time.timeScale = 0f;
            }
        }

        public static void UnPause()
        {
            if (ms_paused)
            {
                ms_paused = false;
                UnityEngine.Time.timeScale = ms_timeScaleBeforePause;
            }
        }

        public static bool IsPaused()
        {
            return ms_paused;
        }

        /// <summary>
        /// Eases the time scale down to factor over easeTime (real seconds), holds it until
        /// duration has passed from the start, the ease counted in it, then returns to normal time
        /// unless bStayInSlowMo; ResumeFromSlowMo or a newer run ends it, and it ends only its own.
        /// </summary>
        public static IEnumerator SlowMo(float factor, float easeTime, float duration, bool bStayInSlowMo)
        {
            int run = ++ms_slowMoRun;
            float t = 0f;
            while (run == ms_slowMoRun && t < easeTime)
            {
                t += RealDeltaTime;
                SetSlowMoScale(1f + (factor - 1f) * Math.Min(1f, t / easeTime));
                yield return null;
            }
            if (run == ms_slowMoRun)
            {
                SetSlowMoScale(factor);
            }
            while (run == ms_slowMoRun && (bStayInSlowMo || t < duration))
            {
                t += RealDeltaTime;
                yield return null;
            }
            if (run == ms_slowMoRun)
            {
                ResumeFromSlowMo();
            }
        }

        public static void ResumeFromSlowMo()
        {
            ms_slowMoRun++;
            SetSlowMoScale(1f);
        }

        private static void SetSlowMoScale(float scale)
        {
            if (ms_paused)
            {
                ms_timeScaleBeforePause = scale;
            }
            else
            {
                UnityEngine.Time.timeScale = scale;
            }
        }

        /// <summary>Waits the given real seconds, paused or not, then calls onDone.</summary>
        public static IEnumerator IWaitForRealtimeSeconds(float seconds, Action onDone)
        {
            float end = realtimeSinceStartup + seconds;
            while (realtimeSinceStartup < end)
            {
                yield return null;
            }
            if (onDone != null)
            {
                onDone();
            }
        }
    }
}
