/*
 * Holds score and scoring-display values, each in an EZData Property<T> on a Context subclass.
 * Every value has a getter returning its Property object and a plain wrapper that calls GetValue
 * or SetValue on it. The public EOG_ScoringStarted flag decides which backing property the
 * DisplayScore wrapper reads and writes.
 */
using EZData;
using System;
public class ScoreContext : Context {
    /// <summary>
    /// A plain field rather than a Property, so changing it only affects later DisplayScore calls
    /// and does not touch any stored score.
    /// </summary>
    public bool EOG_ScoringStarted = false;
    /// <summary>
    /// The backing properties are readonly, so each ...Property getter returns the same instance
    /// for the object's whole life.
    /// </summary>
    private readonly Property<int> _privateScoreProperty = new Property<int>();
    private readonly Property<int> _privateDisplayScoreProperty = new Property<int>();
    private readonly Property<int> _privateEndGameDisplayScoreProperty = new Property<int>();
    private readonly Property<string> _privateScoringLabelProperty = new Property<string>();
    private readonly Property<bool> _privateIsScoringProperty = new Property<bool>();
    private readonly Property<string> _privateInspectorHeadNumProperty = new Property<string>();
    private readonly Property<string> _privateInspectorAnimProperty = new Property<string>();

    public Property<int> ScoreProperty { get { return _privateScoreProperty; } }
    public int Score { get { return ScoreProperty.GetValue(); } set { ScoreProperty.SetValue(value); } }
    public Property<int> DisplayScoreProperty { get { return _privateDisplayScoreProperty; } }
    /// <summary>
    /// While EOG_ScoringStarted is true, reads and writes go to EndGameDisplayScoreProperty, and a
    /// write lifts DisplayScoreProperty only when the value is larger. With DisplayScoreProperty at
    /// 500, setting 300 leaves it at 500, and setting 700 raises it to 700.
    /// </summary>
    public int DisplayScore { get { return EOG_ScoringStarted ? EndGameDisplayScoreProperty.GetValue() : DisplayScoreProperty.GetValue(); } set { if (EOG_ScoringStarted) { EndGameDisplayScoreProperty.SetValue(value); if(value > DisplayScoreProperty.GetValue()) {DisplayScoreProperty.SetValue(value);} } else {DisplayScoreProperty.SetValue(value);} } }
    public Property<int> EndGameDisplayScoreProperty { get { return _privateEndGameDisplayScoreProperty; } }
    public int EndGameDisplayScore { get { return EndGameDisplayScoreProperty.GetValue(); } set { EndGameDisplayScoreProperty.SetValue(value); } }
    public Property<string> ScoringLabelProperty { get { return _privateScoringLabelProperty; } }
    public string ScoringLabel { get { return ScoringLabelProperty.GetValue(); } set { ScoringLabelProperty.SetValue(value); } }
    public Property<bool> IsScoringProperty { get { return _privateIsScoringProperty; } }
    public bool IsScoring { get { return IsScoringProperty.GetValue(); } set { IsScoringProperty.SetValue(value); } }
    public Property<string> InspectorHeadNumProperty { get { return _privateInspectorHeadNumProperty; } }
    public string InspectorHeadNum { get { return InspectorHeadNumProperty.GetValue(); } set { InspectorHeadNumProperty.SetValue(value); } }
    public Property<string> InspectorAnimProperty { get { return _privateInspectorAnimProperty; } }
    public string InspectorAnim { get { return InspectorAnimProperty.GetValue(); } set { InspectorAnimProperty.SetValue(value); } }
    public ScoreContext(UIntPtr dummy) : base(dummy) { }
    public ScoreContext() {}
}
