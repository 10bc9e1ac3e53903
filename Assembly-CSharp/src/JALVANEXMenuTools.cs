using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers for the menus' popups.
/// </summary>
public static class JALVANEXMenuTools
{
    private const float kZoomInTime = 0.2f;
    private const float kZoomOutTime = 0.15f;
    // A popup never shrinks to nothing, so its widgets keep a usable size while it zooms.
    private const float kSmallestScale = 0.01f;

    private class Zoom
    {
        public Vector3 m_restScale;
        public float m_scale;
        public int m_id;
    }

    private static readonly Dictionary<GameObject, Zoom> ms_zooms = new Dictionary<GameObject, Zoom>();

    /// <summary>
    /// Shows a popup by activating it and growing it to its own scale, or hides it by shrinking it
    /// and then deactivating it. Timed in real time, so it also plays while the game is paused. A
    /// new call cancels a zoom still running on the same popup.
    /// </summary>
    public static void ZoomSetActive(GameObject popup, bool bShow)
    {
        if (popup == null)
        {
            return;
        }

        Zoom zoom;
        bool bZooming = ms_zooms.TryGetValue(popup, out zoom);
        if (!bZooming && popup.activeSelf == bShow)
        {
            return;
        }

        if (!bZooming)
        {
            zoom = new Zoom();
            zoom.m_restScale = popup.transform.localScale;
            zoom.m_scale = bShow ? 0f : 1f;
            ms_zooms[popup] = zoom;
        }
        zoom.m_id++;

        if (bShow)
        {
            popup.SetActive(true);
        }

        // The zoom runs on a script of the popup itself; a popup without one, or one under an
        // inactive parent, just switches.
        MonoBehaviour host = popup.GetComponent<MonoBehaviour>();
        if (host == null || !popup.activeInHierarchy)
        {
            EndZoom(popup, zoom, bShow);
            return;
        }

        host.StartCoroutine(RunZoom(popup, zoom, zoom.m_id, bShow));
    }

    private static IEnumerator RunZoom(GameObject popup, Zoom zoom, int id, bool bShow)
    {
        float from = zoom.m_scale;
        float to = bShow ? 1f : 0f;
        float duration = bShow ? kZoomInTime : kZoomOutTime;
        float startTime = Time.realtimeSinceStartup;

        while (true)
        {
            if (popup == null || zoom.m_id != id)
            {
                yield break;
            }

            float t = duration > 0f ? Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / duration) : 1f;
            // Eases out: fast at first, settling at the end.
            zoom.m_scale = Mathf.Lerp(from, to, t * (2f - t));
            popup.transform.localScale = zoom.m_restScale * Mathf.Max(zoom.m_scale, kSmallestScale);

            if (t >= 1f)
            {
                break;
            }
            yield return null;
        }

        EndZoom(popup, zoom, bShow);
    }

    private static void EndZoom(GameObject popup, Zoom zoom, bool bShow)
    {
        ms_zooms.Remove(popup);
        popup.transform.localScale = zoom.m_restScale;
        if (!bShow)
        {
            popup.SetActive(false);
        }
    }
}
