
/// <summary>
/// Completes the tutorial when the assigned construct's value rises. It listens to the static
/// update event only while enabled, and ignores other constructs and updates that do not increase
/// the value.
/// </summary>
public class OnMatchMadeTutorial : TutorialBasic
{
    public GoalMatchConstruct m_construct;
    protected override void OnEnable()
    {
        base.OnEnable();
        GoalMatchConstruct.s_onGoalMatchConstructUpdate += GoalCheck;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GoalMatchConstruct.s_onGoalMatchConstructUpdate -= GoalCheck;
    }
    public void GoalCheck(GoalMatchConstruct g, int oldVal, int newVal)
    {
        if(g == m_construct && newVal > oldVal)
        {
            CompleteTutorial();
        }
    }
}
