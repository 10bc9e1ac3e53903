using System;
using System.Globalization;
using EZData;

/// <summary>
/// The player's lives, bound as PlayerInfo. Lives come back one at a time, one every
/// kSecondsPerLife, up to kMaxLives. Only the time at which the lives are full again is kept in
/// the profile (P_FullLivesTime); the count is worked out from it, so lives also come back while
/// the game is closed, and merging two profiles keeps the later time, the fewer lives.
/// </summary>
public class PlayerContext : Context
{
    public const int kMaxLives = 5;
    public const int kSecondsPerLife = 30 * 60;

    private readonly Property<int> _privateLivesProperty = new Property<int>();
    private readonly Property<string> _privateNextLifeTimeProperty = new Property<string>();
    private readonly JALVANEX_PlayerProperty<string> _privateP_FullLivesTimeProperty = new JALVANEX_PlayerProperty<string>();

    public PlayerContext()
    {
        P_FullLivesTimeProperty.SetDataKey("fullLivesTime");
        // A loaded, merged or restored profile brings its own time.
        P_FullLivesTimeProperty.OnChange += UpdateLives;
        UpdateLives();
    }

    public Property<int> LivesProperty
    {
        get { return _privateLivesProperty; }
    }

    public int Lives
    {
        get
        {
            UpdateLives();
            return LivesProperty.GetValue();
        }
    }

    /// <summary>
    /// Time left until the next life, as "m:ss"; empty while the lives are full.
    /// </summary>
    public Property<string> NextLifeTimeProperty
    {
        get { return _privateNextLifeTimeProperty; }
    }

    public JALVANEX_PlayerProperty<string> P_FullLivesTimeProperty
    {
        get { return _privateP_FullLivesTimeProperty; }
    }

    public DateTime P_FullLivesTime
    {
        get
        {
            DateTime date;
            // A missing or unreadable time counts as now: the lives are full.
            if (!DateTime.TryParse(P_FullLivesTimeProperty.GetValue(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
                date = DateTime.UtcNow;
            return date;
        }
        // Invariant culture, so that every device reads the same text.
        set { P_FullLivesTimeProperty.SetValue(System.Convert.ToString(value, CultureInfo.InvariantCulture)); }
    }

    /// <summary>
    /// Spends a life: the lives are full one refill later. Nothing happens without lives.
    /// </summary>
    public void LoseLife()
    {
        if (Lives <= 0)
        {
            return;
        }

        DateTime now = DateTime.UtcNow;
        DateTime full = P_FullLivesTime;
        P_FullLivesTime = (full > now ? full : now).AddSeconds(kSecondsPerLife);
    }

    /// <summary>
    /// Gives a life back. Lives never go past kMaxLives, so with full lives this does nothing.
    /// </summary>
    public void GainLife()
    {
        DateTime now = DateTime.UtcNow;
        DateTime full = P_FullLivesTime;
        if (full <= now)
        {
            return;
        }

        full = full.AddSeconds(-kSecondsPerLife);
        P_FullLivesTime = full > now ? full : now;
    }

    public void RefreshAllLives()
    {
        DateTime now = DateTime.UtcNow;
        if (P_FullLivesTime > now)
        {
            P_FullLivesTime = now;
        }
    }

    /// <summary>
    /// Works the lives and the time to the next life out from the saved time and the clock;
    /// UC_PlayerManager calls it every frame so the bound values follow the clock.
    /// </summary>
    public void UpdateLives()
    {
        double secondsToFull = (P_FullLivesTime - DateTime.UtcNow).TotalSeconds;
        if (secondsToFull <= 0)
        {
            LivesProperty.SetValue(kMaxLives);
            NextLifeTimeProperty.SetValue(string.Empty);
            return;
        }

        int missing = Math.Min(kMaxLives, (int)Math.Ceiling(secondsToFull / kSecondsPerLife));
        LivesProperty.SetValue(kMaxLives - missing);

        // The lives missing come back one refill apart; the first of them is the next one.
        TimeSpan toNext = TimeSpan.FromSeconds(Math.Ceiling(secondsToFull - (missing - 1) * (double)kSecondsPerLife));
        NextLifeTimeProperty.SetValue(JALVANEXMiscTools.StringFormat("{0}:{1:00}", (int)toNext.TotalMinutes, toNext.Seconds));
    }
}
