/// <summary>
/// Holds the player's lives context for the whole session and keeps its count and countdown in
/// step with the clock.
/// </summary>
public class UC_PlayerManager : AutoCreatedSingleton<UC_PlayerManager>
{
    public PlayerContext m_context;

    protected override void Awake()
    {
        base.Awake();
        m_context = new PlayerContext();
    }

    private void Update()
    {
        m_context.UpdateLives();
    }
}
