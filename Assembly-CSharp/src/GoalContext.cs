/*
 * Holds one goal's display state as bindable properties, and keeps IsComplete in step with the
 * current and target values whenever either is set. Match-construct goals also fill a collection
 * with one sprite name per piece prefab, which the goal panel draws.
 */
using EZData;

/// <summary>
/// What the HUD shows of a goal: its kind, sprite, name, the value reached and the target.
/// </summary>
public class GoalContext : Context
{
	public enum eGoalType
	{
		SCORE,
		HEIGHT,
		PIECE_COUNT,
		MATCH_CONSTRUCT,
		FILL,
		SPAN_RIVERS,
		DESTINATION,
		BLOCK_COUNT
	}

	/// <summary>One piece of a construct the goal asks for.</summary>
	public class ConstructPieceContext : Context
	{
		private readonly Property<string> _privateSpriteNameProperty = new Property<string>();
		public Property<string> SpriteNameProperty { get { return _privateSpriteNameProperty; } }
		public string SpriteName { get { return SpriteNameProperty.GetValue(); } set { SpriteNameProperty.SetValue(value); } }
	}

	private readonly Property<int> _privateGoalTypeProperty = new Property<int>();
	private readonly Property<string> _privateSpriteNameProperty = new Property<string>();
	private readonly Property<string> _privateNameProperty = new Property<string>();
	private readonly Property<int> _privateCurrentValProperty = new Property<int>();
	private readonly Property<int> _privateTargetValProperty = new Property<int>();
	private readonly Property<bool> _privateIsCompleteProperty = new Property<bool>();
	private readonly Collection<ConstructPieceContext> _privateConstructCollection = new Collection<ConstructPieceContext>(false);

	public Property<int> GoalTypeProperty { get { return _privateGoalTypeProperty; } }
	/// <summary>
	/// The goal type is stored in an int property, so it is cast on the way in and on the way out.
	/// </summary>
	public eGoalType GoalType_InCode { get { return (eGoalType)GoalTypeProperty.GetValue(); } set { GoalTypeProperty.SetValue((int)value); } }
	public Property<string> SpriteNameProperty { get { return _privateSpriteNameProperty; } }
	public string SpriteName { get { return SpriteNameProperty.GetValue(); } set { SpriteNameProperty.SetValue(value); } }
	public Property<string> NameProperty { get { return _privateNameProperty; } }
	public string Name { get { return NameProperty.GetValue(); } set { NameProperty.SetValue(value); } }
	public Property<int> CurrentValProperty { get { return _privateCurrentValProperty; } }
	/// <summary>
	/// Setting either value recomputes IsComplete. With a target of 3, a current value of 2 leaves
	/// it false and a value of 3 makes it true.
	/// </summary>
	public int CurrentVal { get { return CurrentValProperty.GetValue(); } set { CurrentValProperty.SetValue(value); UpdateComplete(); } }
	public Property<int> TargetValProperty { get { return _privateTargetValProperty; } }
	public int TargetVal { get { return TargetValProperty.GetValue(); } set { TargetValProperty.SetValue(value); UpdateComplete(); } }
	public Property<bool> IsCompleteProperty { get { return _privateIsCompleteProperty; } }
	/// <summary>
	/// IsComplete has no setter of its own; it changes only through UpdateComplete.
	/// </summary>
	public bool IsComplete { get { return IsCompleteProperty.GetValue(); } }
	public Collection<ConstructPieceContext> ConstructCollection { get { return _privateConstructCollection; } }

	private void UpdateComplete()
	{
		// A target of 0 counts as met by any current value that is not negative.
		IsCompleteProperty.SetValue(CurrentVal >= TargetVal);
	}

	/// <summary>
	/// Lists the pieces of the construct, so the goal panel can draw the pattern.
	/// </summary>
	public void BuildConstructCollection(GoalMatchConstruct goal)
	{
		// Clearing first means a second build replaces the pieces rather than adding to them. The
		// order follows m_piecePrefabs.
		ConstructCollection.Clear();
		for (int i = 0; i < goal.m_piecePrefabs.Count; i++)
		{
			ConstructCollection.Add(new ConstructPieceContext { SpriteName = goal.m_piecePrefabs[i].GetSpriteName() });
		}
	}
}
