using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holder of the HUD's context, from the HUD scene; it and its view survive level loads, so the
/// HUD is loaded once. It also dims the HUD behind popups, blocks HUD input while a panel moves,
/// and slides and fades panels.
/// </summary>
public class InGameViewModel : MonoSingleton<InGameViewModel>
{
    /// <summary>How far right of the screen a panel waits before it slides in.</summary>
    public const float kOffscreenX = 2000f;

    public const float kTransitionTime = 0.5f;

    public NguiRootContext View = null;

    public InGameContext Context = null;

    public GameObject m_pauseButton;

    /// <summary>Shown while a panel slides, so taps cannot land on the HUD behind it.</summary>
    public GameObject m_inputBlocker;

    /// <summary>Shown while any popup asks for the HUD to be dimmed.</summary>
    public GameObject m_screenDim;

    public DinocratesAnims m_dinocratesAnims;

    private readonly HashSet<string> m_dimRequests = new HashSet<string>();

    protected override void Awake()
    {
        UC_GameInfo.StaticInitialize();
        base.Awake();
        Context = new InGameContext();
        View.SetContext(Context);
        Context.ScoreInfo = SingletonResource<ScoreManager>.Instance.m_context;
        Context.LevelsInfo = SingletonResource<LevelsManager>.Instance.GetContext();
        Context.PlayerInfo = AutoCreatedSingleton<UC_PlayerManager>.Instance.m_context;
        AutoCreatedSingleton<UIRootManager>.Instance.AddUIRoot(UC_GameInfo.eUIRoots.HUD.ToString(), View.gameObject, 4.0f / 3.0f, 16.0f / 9.0f);
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(View.gameObject);
    }

    public void HudInputBlocker(bool block)
    {
        if (m_inputBlocker != null)
        {
            m_inputBlocker.SetActive(block);
        }
    }

    /// <summary>
    /// Each popup asks for the dim by name and lets it go by name; the HUD stays dimmed while any
    /// of them still asks.
    /// </summary>
    public void ScreenDimHUD(bool dim, string who)
    {
        if (dim)
        {
            m_dimRequests.Add(who);
        }
        else
        {
            m_dimRequests.Remove(who);
        }
        if (m_screenDim != null)
        {
            m_screenDim.SetActive(m_dimRequests.Count > 0);
        }
    }

    public static Vector3 GetOffscreenRight(Transform t)
    {
        return new Vector3(kOffscreenX, t.localPosition.y, t.localPosition.z);
    }

    /// <summary>Slides the panel to the middle, then sends it onComplete.</summary>
    public static void TransitionPanelIn(GameObject panel, string onComplete)
    {
        Vector3 p = panel.transform.localPosition;
        iTween.MoveTo(panel, iTween.Hash("position", new Vector3(0f, p.y, p.z), "islocal", true, "time", kTransitionTime,
            "ignoretimescale", true, "easetype", iTween.EaseType.easeOutBack, "oncomplete", onComplete));
    }

    /// <summary>Slides the panel off to the right, then sends it onComplete.</summary>
    public static void TransitionPanelOut(GameObject panel, string onComplete)
    {
        iTween.MoveTo(panel, iTween.Hash("position", GetOffscreenRight(panel.transform), "islocal", true, "time", kTransitionTime,
            "ignoretimescale", true, "easetype", iTween.EaseType.easeInQuad, "oncomplete", onComplete));
    }

    public static IEnumerator FadePanel(GameObject panel, bool show, float time)
    {
        return FadePanel(panel, show, time, null);
    }

    /// <summary>
    /// Fades the panel's widgets in or out over time (real seconds, so it runs while the game is
    /// paused); a panel faded in is shown first, one faded out is hidden at the end.
    /// </summary>
    public static IEnumerator FadePanel(GameObject panel, bool show, float time, Action onDone)
    {
        if (show)
        {
            panel.SetActive(true);
        }
        UIWidget[] widgets = panel.GetComponentsInChildren<UIWidget>();
        float[] alphas = new float[widgets.Length];
        for (int i = 0; i < widgets.Length; i++)
        {
            alphas[i] = widgets[i].color.a;
        }
        for (float t = 0f; t < time; t += JALVANEXTime.RealDeltaTime)
        {
            float f = show ? t / time : 1f - t / time;
            for (int i = 0; i < widgets.Length; i++)
            {
                Color c = widgets[i].color;
                widgets[i].color = new Color(c.r, c.g, c.b, alphas[i] * f);
            }
            yield return null;
        }
        for (int i = 0; i < widgets.Length; i++)
        {
            Color c = widgets[i].color;
            widgets[i].color = new Color(c.r, c.g, c.b, alphas[i]);
        }
        if (!show)
        {
            panel.SetActive(false);
        }
        if (onDone != null)
        {
            onDone();
        }
    }
}
