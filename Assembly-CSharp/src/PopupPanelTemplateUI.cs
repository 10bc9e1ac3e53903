/*
 * Base behaviour for in-game pop-ups that slide in from off-screen right and slide back out. A
 * transitioning flag makes the panel ignore new requests until the running slide reports back
 * through OnTransitionInFinished or OnTransitionOutFinished. A reset, both on Start and through
 * JALVANEXNotifyReset, hides the child panel and parks the panel off-screen.
 */
using UnityEngine;

[RequireComponent(typeof(JALVANEXResetable))]
public class PopupPanelTemplateUI : MonoBehaviour, JALVANEXNotifyReset
{
    /// <summary>
    /// Set while a slide is running and cleared by the finish callbacks.
    /// </summary>
    protected bool transitioning = false;
    public Collider m_blockCollider;
    public UIPanel m_childPanel;

    public PopupPanelTemplateUI() { }

    public PopupPanelTemplateUI(System.UIntPtr dummy) : base(dummy) { }

    public virtual void Start()
    {
        OnReset();
    }

    public virtual void OnReset()
    {
        m_childPanel.gameObject.SetActive(false);
        transform.localPosition = InGameViewModel.GetOffscreenRight(this.transform);
    }

    public virtual void TransitionOut()
    {
        if (!transitioning)
        {
            transitioning = true;
            InGameViewModel.TransitionPanelOut(gameObject, "OnTransitionOutFinished");
        }
    }

    public virtual void TransitionIn()
    {
        // The child panel is activated even when a transition is already running.
        m_childPanel.gameObject.SetActive(true);

        if (!transitioning)
        {
            // HUD input is blocked only during the slide-in, while the block collider stays
            // enabled until the slide-out finishes.
            InGameViewModel.Instance.HudInputBlocker(true);
            m_blockCollider.enabled = true;
            transitioning = true;
            transform.localPosition = InGameViewModel.GetOffscreenRight(this.transform);
            InGameViewModel.TransitionPanelIn(gameObject, "OnTransitionInFinished");
        }
    }

    public virtual void OnTransitionInFinished()
    {
        transitioning = false;
        InGameViewModel.Instance.HudInputBlocker(false);
    }

    public virtual void OnTransitionOutFinished()
    {
        m_blockCollider.enabled = false;
        transitioning = false;
        m_childPanel.gameObject.SetActive(false);
    }

    public void ScreenDimHUDOn()
    {
        // Uses the object's name as the dim source, so On and Off calls from the same panel pair
        // up.
        InGameViewModel.Instance.ScreenDimHUD(true, gameObject.name);
    }

    public void ScreenDimHUDOff()
    {
        InGameViewModel.Instance.ScreenDimHUD(false, gameObject.name);
    }
}
