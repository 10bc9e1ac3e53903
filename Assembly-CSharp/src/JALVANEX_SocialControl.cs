/// <summary>
/// Holds the social sign-in context for the whole session, and has it check the sign-ins again
/// each time the app comes back to the foreground.
/// </summary>
public class JALVANEX_SocialControl : AutoCreatedSingleton<JALVANEX_SocialControl>
{
    public JALVANEX_SocialContext m_context;

    protected override void Awake()
    {
        base.Awake();
        m_context = new JALVANEX_SocialContext();
    }

    private void OnApplicationFocus(bool bFocused)
    {
        if (bFocused && m_context != null)
        {
            m_context.OnMetroApplicationActivated();
        }
    }
}
