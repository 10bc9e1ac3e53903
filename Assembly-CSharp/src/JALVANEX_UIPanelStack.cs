using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu panels opened on top of each other. Back closes the newest one and shows again the
/// panel it had hidden.
/// </summary>
public class JALVANEX_UIPanelStack
{
    private class OpenPanel
    {
        public GameObject m_panel;
        public GameObject m_hiddenPanel;
    }

    private readonly List<OpenPanel> m_stack = new List<OpenPanel>();

    /// <summary>
    /// Closes every panel on the stack, newest first.
    /// </summary>
    public void ClearStack()
    {
        while (m_stack.Count > 0)
        {
            PopPanel();
        }
    }

    /// <summary>
    /// Opens the panel on top of the stack. With bHidePrevious the panel below it is hidden until
    /// this one is closed; otherwise it stays visible underneath. A panel already on the stack is
    /// not opened twice.
    /// </summary>
    public void PushPanelOpen(GameObject panel, bool bHidePrevious)
    {
        if (panel == null || m_stack.Exists(p => p.m_panel == panel))
        {
            return;
        }

        OpenPanel open = new OpenPanel();
        open.m_panel = panel;

        if (bHidePrevious && m_stack.Count > 0)
        {
            open.m_hiddenPanel = m_stack[m_stack.Count - 1].m_panel;
            open.m_hiddenPanel.SetActive(false);
        }

        m_stack.Add(open);
        panel.SetActive(true);
    }

    /// <summary>
    /// Closes the newest panel; nothing happens when the stack is empty.
    /// </summary>
    public void PopPanel()
    {
        if (m_stack.Count == 0)
        {
            return;
        }

        OpenPanel top = m_stack[m_stack.Count - 1];
        m_stack.RemoveAt(m_stack.Count - 1);

        if (top.m_panel != null)
        {
            top.m_panel.SetActive(false);
        }

        if (top.m_hiddenPanel != null)
        {
            top.m_hiddenPanel.SetActive(true);
        }
    }
}
