using System.Collections.Generic;

/// <summary>
/// Knows every resetable object and resets them all, so a level can restart in place.
/// </summary>
public class JALVANEXLevelResetManager : AutoCreatedSingleton<JALVANEXLevelResetManager>
{
    private readonly List<JALVANEXResetable> m_resetables = new List<JALVANEXResetable>();

    public void Register(JALVANEXResetable resetable)
    {
        if (!m_resetables.Contains(resetable))
        {
            m_resetables.Add(resetable);
        }
    }

    public void Unregister(JALVANEXResetable resetable)
    {
        m_resetables.Remove(resetable);
    }

    public void Reset()
    {
        foreach (JALVANEXResetable resetable in m_resetables.ToArray())
        {
            if (resetable != null)
            {
                resetable.ResetObject();
            }
        }
    }
}
