using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps named UI roots with at most one active, fits cameras to the active root's aspect range and
/// pauses the game when the window is too narrow.
/// </summary>
public class UIRootManager : AutoCreatedSingleton<UIRootManager> {
  public GameObject ActiveRoot { get; private set; }
  public string ActiveRootName { get; private set; }

  private const int kMinSupportedWidth = 500;

  private class UIRootInfo {
    public GameObject uiRoot;
    public float minAspect = 4.0f / 3.0f;
    public float maxAspect = 16.0f / 9.0f;
  }

  private Dictionary<string, UIRootInfo> m_uiRoots = new Dictionary<string, UIRootInfo>();

  private bool m_bOverSnapped = false;

  private Camera m_theDarkness;

  protected override void Awake() {
    base.Awake();

    // Black full-screen camera with an empty culling mask, drawn above the others to hide a root
    // while it is resized.
    m_theDarkness = gameObject.AddComponent<Camera>();
    m_theDarkness.depth = 100.0f;
    m_theDarkness.clearFlags = CameraClearFlags.SolidColor;
    m_theDarkness.backgroundColor = Color.black;
    m_theDarkness.cullingMask = 0;
    m_theDarkness.enabled = false;
  }

  void ActivateRoot(GameObject go, string name) {
    if (go != null) {
      go.SetActive(true);
    }

    ActiveRoot = go;
    ActiveRootName = name;

    ApplySnapChanged(Screen.width, Screen.height);
  }

  public void AddUIRoot(string uiName, GameObject uiRootObj, float in_minAspect = 4.0f / 3.0f, float in_maxAspect = 16.0f / 9.0f) {
    m_uiRoots.Add(uiName, new UIRootInfo {
      uiRoot = uiRootObj,
      minAspect = in_minAspect,
      maxAspect = in_maxAspect
    });
        
    // Only the first registered root may start active; later ones are hidden until selected.
    // Adding a name twice throws from Dictionary.Add.
    if (m_uiRoots.Count > 1) {
      uiRootObj.SetActive(false);
    } else if (uiRootObj.activeSelf) {
      ActivateRoot(uiRootObj, uiName);
    }
  }

  public void SetActiveUIRoot(string uiName) {
    // A null name hides every root and leaves none active.
    if (uiName == null || m_uiRoots.ContainsKey(uiName)) {
      foreach (KeyValuePair<string, UIRootInfo> kvp in m_uiRoots) {
        if (kvp.Value.uiRoot != null) {
          kvp.Value.uiRoot.SetActive(false);
        }
      }

      if (uiName != null) {
        GameObject newUIRootObj = m_uiRoots[uiName].uiRoot;
        ActivateRoot(newUIRootObj, uiName);

        m_theDarkness.enabled = true;  // Hide the underlying contents of the canvas until we've resized and
        // constrained the new aspect ratio of the UI and its contents.  Without this, the
        // canvas's old contents will be drawn for a frame before recentering, etc.

        StartCoroutine(WaitOneShowNew());  // Delay the darkness-unmasking until our 2nd frame of activation.
        // for some reason on the first frame of this newUI object's activation, the canvas is not reporting
        // its newly provided aspectRatio request, and so the darkCamera was unmasking the old Canvas Camera's
        // contents for his 1st frame of activation.
        // Delaying one frame completely fixes this issue.
      } else {
        ActivateRoot(null, null);
      }
    } else {
      Debug.LogError("No known ui root named " + uiName);
    }
  }

  public void HideAll() {
    foreach (KeyValuePair<string, UIRootInfo> kvp in m_uiRoots) {
      if (kvp.Value.uiRoot != null) {
        kvp.Value.uiRoot.SetActive(false);
      }
    }

    // Empty name rather than null; it matches no root, so cameras fall back to the screen's own
    // ratio.
    ActivateRoot(null, string.Empty);
  }

  IEnumerator WaitOneShowNew() {
    yield return 1;

    m_theDarkness.enabled = false;
  }

  public void ApplySnapChanged(int w, int h) {
    // Too small to work with 
    if (w < kMinSupportedWidth) {
      if (!m_bOverSnapped) {
        Application.runInBackground = false;  // on PC this will actually Pause scene scripts
        m_bOverSnapped = true;
        // The popups come with the menu, after the first UI root has been added.
        if (PopupManager.Exists()) {
          PopupManager.Instance.ShowSnappedScreen(true);
        }

        JALVANEXTime.Pause();
      }
    } else if (m_bOverSnapped) {
      // Reactivate app when scaling back up in editor
      m_bOverSnapped = false;
      if (PopupManager.Exists()) {
        PopupManager.Instance.ShowSnappedScreen(false);
      }

      JALVANEXTime.UnPause();
    }

    if (ActiveRootName != null && m_uiRoots.ContainsKey(ActiveRootName)) {
      UIRootInfo info = m_uiRoots[ActiveRootName];
      RRGUITools.AdjustCamerasToAspectRatios(w, h, info.minAspect, info.maxAspect);
    } else {
      // Default to whatever our resolution is.
      float ratio = (float)w / (float)h;
      RRGUITools.AdjustCamerasToAspectRatios(w, h, ratio, ratio);
    }
  }
}
