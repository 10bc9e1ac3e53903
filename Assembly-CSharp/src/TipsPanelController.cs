/*
 * Shows queued tips one at a time in a short or a long panel that scales in and out. SpawnTip adds
 * a tip and starts showing it only when the queue was empty. After a tip scales out, its
 * completion handler finishes the dequeue and brings on the next waiting tip. A shared
 * transitioning flag, set when a tween starts and cleared by its completion message, makes the in
 * and out coroutines wait for each other. OnReset drops the queue and returns both panels to
 * hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(JALVANEXResetable))]
public class TipsPanelController : MonoSingleton<TipsPanelController>, JALVANEXNotifyReset
{
    public class Tip
    {
        public LocalizedString title;
        public LocalizedString text;
        public bool fullTip;
        public bool autoClose;
        public System.Action onComplete;

        public Tip(LocalizedString ti, LocalizedString te, bool ac, System.Action a, bool ft)
        {
            title = ti;
            text = te;
            autoClose = ac;
            onComplete = a;
            fullTip = ft;
        }
    }

    public float m_tipDuration;

    public Transform m_offScreen;
    public Transform m_onScreen;

    public GameObject m_childPanel;
    public GameObject m_childPanelLong;

    public UILabel m_title;
    public UILabel m_text;
    public UILabel m_textLong;

    private bool m_transitioning;

    /// <summary>
    /// The head of the queue is the tip on screen or about to be shown; it stays queued until its
    /// scale-out finishes.
    /// </summary>
    protected Queue<Tip> m_tips = new Queue<Tip>();

    protected override void Awake()
    {
        JALVANEXResetable r = GetComponent<JALVANEXResetable>();
        if (r == null)
        {
            r = gameObject.AddComponent<JALVANEXResetable>();
        }
        // The resetable component is added if missing, and its m_bAlwaysExists flag is set before
        // the singleton's own Awake runs.
        r.m_bAlwaysExists = true;

        base.Awake();
    }

    private void Start()
    {
        OnReset();
    }

    public void OnReset()
    {
        StopAllCoroutines();
        iTween.Stop(m_childPanel);
        iTween.Stop(m_childPanelLong);
        m_childPanel.transform.localScale = new Vector3(.01f, .01f, 1);
        m_childPanelLong.transform.localScale = new Vector3(.01f, .01f, 1);
        m_childPanel.SetActive(false);
        m_childPanelLong.SetActive(false);
        m_tips.Clear();
        // The flag is cleared by hand because the stopped tweens will never send their completion
        // messages.
        m_transitioning = false;
    }

    public Tip SpawnTip(LocalizedString title, LocalizedString text, bool autoClose, System.Action onComplete, bool fullTip)
    {
        Tip newTip = new Tip(title, text, autoClose, onComplete, fullTip);

        m_tips.Enqueue(newTip);

        // A count of 1 means nothing else was showing; later tips wait in the queue for
        // OnTransitionOutFinished.
        if(m_tips.Count == 1)
        {
            TransitionIn(newTip);
        }

        return newTip;
    }

    public void CloseTip(Tip t)
    {
        StartCoroutine(WaitCloseTip(t));
    }

    IEnumerator WaitCloseTip(Tip t)
    {
        // Polls once a frame while another tip is at the head; if this tip never reaches the head,
        // the wait ends only when the queue empties, and then nothing is closed.
        while(m_tips.Count > 0 && m_tips.Peek() != t)
        {
            yield return 0;
        }

        if(m_tips.Count > 0)
        {
            TransitionOut(t);
        }
    }

    public void TransitionOut(Tip t)
    {
        StartCoroutine(WaitTransitionOut(t));
    }

    IEnumerator WaitTransitionOut(Tip t)
    {
        while(m_transitioning)
        {
            yield return 0;
        }

        // A tip that has already gone (closed by its tutorial before its own timer ran out) is
        // not closed again: that would take the next tip off the queue.
        if(m_tips.Count == 0 || m_tips.Peek() != t)
        {
            yield break;
        }

        GameObject currentPanel = t.fullTip ? m_childPanelLong : m_childPanel;

        m_transitioning = true;
        iTween.ScaleTo(currentPanel, iTween.Hash(
            "ignoretimescale", true,
            "scale", new Vector3(.01f, .01f, 1),
            "time", .25f,
            "easetype", iTween.EaseType.linear,
            "islocal", true,
            "oncompletetarget", gameObject,
            "oncomplete", "OnTransitionOutFinished"));
    }

    private void TransitionIn(Tip t)
    {
        StartCoroutine(WaitTransitionIn(t));
    }

    IEnumerator WaitTransitionIn(Tip t)
    {
        while(m_transitioning)
        {
            yield return 0;
        }

        m_title.text = t.title;
        m_text.text = t.text;
        m_textLong.text = t.text;

        GameObject currentPanel = t.fullTip ? m_childPanelLong : m_childPanel;
        currentPanel.SetActive(true);

        m_transitioning = true;
        iTween.ScaleTo(currentPanel, iTween.Hash(
            "ignoretimescale", true,
            "scale", Vector3.one,
            "time", .5f,
            "easetype", iTween.EaseType.easeOutBack,
            "islocal", true,
            "oncompletetarget", gameObject,
            "oncomplete", "OnTransitionInFinished"));

        InGameViewModel.FadePanel(currentPanel, true, 1);

        if(t.autoClose)
        {
            // The delay enumerator is stepped inside this coroutine, forwarding each yield, so the
            // auto-close timer starts after the panel has begun scaling in and is stopped with the
            // other coroutines on reset.
            IEnumerator e = JALVANEXMiscTools.Delay(m_tipDuration);
            while(e.MoveNext())
            {
                yield return e.Current;
            }

            TransitionOut(t);
        }
    }

    private void OnTransitionInFinished()
    {
        m_transitioning = false;
    }

    private void OnTransitionOutFinished()
    {
        m_transitioning = false;
        m_childPanel.SetActive(false);
        m_childPanelLong.SetActive(false);
        // The head of the queue is assumed to be the tip that just left. Its callback runs before
        // the next tip is shown; a tip the callback spawns into the emptied queue is shown by
        // SpawnTip itself, so only a tip already waiting is shown here.
        Tip t = m_tips.Dequeue();
        bool waiting = m_tips.Count > 0;
        if(t.onComplete != null)
        {
            t.onComplete();
        }

        // For example, with A and B queued, A's exit dequeues A, runs its callback and then shows
        // B; a tip C spawned by that callback queues behind B.
        if(waiting)
        {
            t = m_tips.Peek();
            TransitionIn(t);
        }
    }
}
