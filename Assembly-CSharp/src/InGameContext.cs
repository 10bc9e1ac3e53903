/*
 * Bundles the in-level HUD state as bindable properties and nested contexts. Each plain property
 * reads or writes its backing Property, so bound views follow the change. The score, levels and
 * player contexts start empty and are assigned from outside. Fail-condition classes such as
 * FailBrokenBlocks write their condition and its counter here while the level runs.
 */
using EZData;

/// <summary>
/// The HUD's data while a level runs: the score, the fail condition and its counters, the level
/// and player contexts, and what the end of level shows as unlocked.
/// </summary>
public class InGameContext : Context
{
    /// <summary>
    /// Stored through FailConditionProperty as its int value, so the HUD binds to a number and code
    /// casts it back.
    /// </summary>
    public enum eFailCondition
    {
        PIECES,
        BROKEN_BLOCKS,
        TIMER
    }

    /// <summary>The block or boost that a won level unlocked.</summary>
    public class UnlockInfo : Context
    {
        private readonly Property<string> _privateSpriteNameProperty = new Property<string>();
        private readonly Property<string> _privateNameProperty = new Property<string>();
        private readonly Property<string> _privateDescProperty = new Property<string>();
        private readonly Property<string> _privateDesc2Property = new Property<string>();
        /// <summary>
        /// Tells whether the unlocked item is a boost rather than a block.
        /// </summary>
        private readonly Property<bool> _privateIsBoostProperty = new Property<bool>();

        public Property<string> SpriteNameProperty { get { return _privateSpriteNameProperty; } }
        public string SpriteName { get { return SpriteNameProperty.GetValue(); } set { SpriteNameProperty.SetValue(value); } }
        public Property<string> NameProperty { get { return _privateNameProperty; } }
        public string Name { get { return NameProperty.GetValue(); } set { NameProperty.SetValue(value); } }
        public Property<string> DescProperty { get { return _privateDescProperty; } }
        public string Desc { get { return DescProperty.GetValue(); } set { DescProperty.SetValue(value); } }
        public Property<string> Desc2Property { get { return _privateDesc2Property; } }
        public string Desc2 { get { return Desc2Property.GetValue(); } set { Desc2Property.SetValue(value); } }
        public Property<bool> IsBoostProperty { get { return _privateIsBoostProperty; } }
        public bool IsBoost { get { return IsBoostProperty.GetValue(); } set { IsBoostProperty.SetValue(value); } }
    }

    /// <summary>
    /// These three start with a null value, so anything that reads ScoreInfo, LevelsInfo or
    /// PlayerInfo before they are assigned gets null.
    /// </summary>
    public readonly VariableContext<ScoreContext> ScoreInfoEzVariableContext = new VariableContext<ScoreContext>(null);
    public readonly VariableContext<LevelsManagerContext> LevelsInfoEzVariableContext = new VariableContext<LevelsManagerContext>(null);
    public readonly VariableContext<PlayerContext> PlayerInfoEzVariableContext = new VariableContext<PlayerContext>(null);
    /// <summary>
    /// Unlike the others, this one starts with an empty UnlockInfo, so the unlock panel has an
    /// object to bind to from the start.
    /// </summary>
    public readonly VariableContext<UnlockInfo> UnlockBlockInfoEzVariableContext = new VariableContext<UnlockInfo>(new UnlockInfo());

    private readonly Property<bool> _privateIsGamePausedProperty = new Property<bool>();
    private readonly Property<bool> _privateDebugEnabledProperty = new Property<bool>();
    private readonly Property<int> _privateFPSCounterProperty = new Property<int>();
    private readonly Property<float> _privateTimerProperty = new Property<float>();
    private readonly Property<int> _privateFailConditionProperty = new Property<int>();
    private readonly Property<int> _privatePieceCountProperty = new Property<int>();
    private readonly Property<int> _privateBrokenBlockCountProperty = new Property<int>();

    public ScoreContext ScoreInfo { get { return ScoreInfoEzVariableContext.Value; } set { ScoreInfoEzVariableContext.Value = value; } }
    public LevelsManagerContext LevelsInfo { get { return LevelsInfoEzVariableContext.Value; } set { LevelsInfoEzVariableContext.Value = value; } }
    public PlayerContext PlayerInfo { get { return PlayerInfoEzVariableContext.Value; } set { PlayerInfoEzVariableContext.Value = value; } }
    public UnlockInfo UnlockBlockInfo { get { return UnlockBlockInfoEzVariableContext.Value; } set { UnlockBlockInfoEzVariableContext.Value = value; } }

    public Property<bool> IsGamePausedProperty { get { return _privateIsGamePausedProperty; } }
    public bool IsGamePaused { get { return IsGamePausedProperty.GetValue(); } set { IsGamePausedProperty.SetValue(value); } }
    public Property<bool> DebugEnabledProperty { get { return _privateDebugEnabledProperty; } }
    public bool DebugEnabled { get { return DebugEnabledProperty.GetValue(); } set { DebugEnabledProperty.SetValue(value); } }
    public Property<int> FPSCounterProperty { get { return _privateFPSCounterProperty; } }
    public int FPSCounter { get { return FPSCounterProperty.GetValue(); } set { FPSCounterProperty.SetValue(value); } }
    public Property<float> TimerProperty { get { return _privateTimerProperty; } }
    /// <summary>
    /// Timer holds the time left under a timer fail condition; the board printout rounds it up to
    /// whole seconds.
    /// </summary>
    public float Timer { get { return TimerProperty.GetValue(); } set { TimerProperty.SetValue(value); } }
    public Property<int> FailConditionProperty { get { return _privateFailConditionProperty; } }
    public eFailCondition FailCondition_InCode { get { return (eFailCondition)FailConditionProperty.GetValue(); } set { FailConditionProperty.SetValue((int)value); } }
    public Property<int> PieceCountProperty { get { return _privatePieceCountProperty; } }
    /// <summary>
    /// PieceCount and BrokenBlockCount hold what remains before the level is lost. FailBrokenBlocks
    /// clamps the broken count it writes each frame at 0.
    /// </summary>
    public int PieceCount { get { return PieceCountProperty.GetValue(); } set { PieceCountProperty.SetValue(value); } }
    public Property<int> BrokenBlockCountProperty { get { return _privateBrokenBlockCountProperty; } }
    public int BrokenBlockCount { get { return BrokenBlockCountProperty.GetValue(); } set { BrokenBlockCountProperty.SetValue(value); } }

    /// <summary>
    /// Back to the state of a level that has not begun: not paused, counters and timer at zero, the score at zero. The fail condition of the next level sets its own.
    /// </summary>
    public void Reset()
    {
        // The fail condition, the debug flag, the FPS counter and the unlock info keep their
        // values across a reset.
        IsGamePaused = false;
        Timer = 0f;
        PieceCount = 0;
        BrokenBlockCount = 0;
        // ScoreInfo stays null until it is assigned, so this check lets Reset run before any score
        // context exists.
        if (ScoreInfo != null)
        {
            ScoreInfo.Score = 0;
            ScoreInfo.DisplayScore = 0;
        }
    }
}
