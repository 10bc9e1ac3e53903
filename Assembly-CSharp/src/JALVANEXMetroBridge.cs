using System;

/// <summary>
/// The Unity side of the bridge to the phone. The phone side (the app shell and its plug-ins)
/// fills the static hooks; every member here forwards to its hook and answers "no" while the hook
/// is not installed.
/// </summary>
public class JALVANEXMetroBridge : AutoCreatedSingleton<JALVANEXMetroBridge>
{
    public delegate void MetroFuncNoArg();
    public delegate void MetroFuncStringArg(string arg);
    public delegate void MetroFunc2StringArg(string arg1, string arg2);
    public delegate void MetroFuncObjArg(object arg);
    public delegate void MetroFuncUIntArg(uint arg);
    public delegate object MetroFuncReturnObject();
    public delegate object MetroFunc2ObjArgReturnObj(object arg1, object arg2);

    public enum eLicenseState
    {
        Unknown,
        Trial,
        Full
    }

    public class TileNotifyInfo
    {
        public string m_xml;
        public string m_tag;
        public int m_value;

        public TileNotifyInfo(string xml, string tag) : this(xml, tag, 0)
        {
        }

        public TileNotifyInfo(string xml, string tag, int value)
        {
            m_xml = xml;
            m_tag = tag;
            m_value = value;
        }
    }

    // Counters: while above zero the phone blocks the UI, or shows the hardware cursor.
    public static int _bMetroBlockUI = 0;
    public static int _bMetroNeedsCursor = 0;

    // Hooks installed by the phone side.
    public static Func<bool> _dbEnabled;
    public static Func<bool> _IsOnTheInternet;
    public static Func<bool> _IsUserMusicPlaying;
    public static Func<bool> _IsTouchPresent;
    public static Func<string> _GetVersion;
    public static MetroFuncStringArg _OpenURL;
    public static MetroFuncStringArg _OpenURLFrame;
    public static MetroFuncObjArg _OpenURIFrame;
    public static MetroFuncNoArg _CloseWebFrame;
    public static MetroFuncStringArg _DeleteFile;
    public static Action<bool> _ShowStatusRing;
    public static Action<bool> _ShowBannerAd;
    public static Action<bool> _ShowLargeAd;
    public static Action<bool> _ShowBannerAdDuplex;
    public static Action<string, string, Action> _ShowPopup;
    public static Action<string, string, Action, Action> _ShowYesNoPopup;
    public static Action<string, string, int, int, Action> _ShowAskForReview;
    public static MetroFuncObjArg _AddTileNotification;
    public static MetroFuncNoArg _ClearTile;
    public static MetroFuncUIntArg _UpdateBadgeNumber;
    public static MetroFuncNoArg _ClearBadge;
    public static Func<string, bool> _OwnsProduct;
    public static MetroFuncStringArg _BuyProduct;
    public static MetroFuncObjArg _LoadProductInfo;

    // Hooks installed by the game's store code and called by the phone side.
    public static MetroFuncObjArg _OnReceiveProducts;
    public static MetroFuncStringArg OnProductPurchaseComplete;
    public static MetroFuncStringArg OnProductPurchaseFailed;

    /// <summary>Called by the phone side when the user's own music starts or stops.</summary>
    public MetroFuncNoArg OnMusicStateChanged;

    /// <summary>Polled every frame; the phone's async operations complete through it.</summary>
    public MetroFuncNoArg _PollAsyncOps;

    public eLicenseState LicenseState = eLicenseState.Unknown;

    // The window's size when the UI roots last heard of it.
    private int m_width;
    private int m_height;

    private void Update()
    {
        if (_PollAsyncOps != null)
        {
            _PollAsyncOps();
        }

        // The phone's window changed size (turned, or snapped narrow): the UI roots refit their
        // cameras, and a window too narrow to play in shows the snapped panel and pauses play;
        // the title refits its own (a root added later refits as it shows).
        int width = UnityEngine.Screen.width;
        int height = UnityEngine.Screen.height;
        if (width != m_width || height != m_height)
        {
            m_width = width;
            m_height = height;
            if (AutoCreatedSingleton<UIRootManager>.Exists())
            {
                AutoCreatedSingleton<UIRootManager>.Instance.ApplySnapChanged(width, height);
            }
            TitleControlUI title = UnityEngine.Object.FindObjectOfType<TitleControlUI>();
            if (title != null)
            {
                title.ApplySnapChanged(width, height);
            }
        }
    }

    private static bool Ask(Func<bool> hook)
    {
        return hook != null && hook();
    }

    public static bool NeedsCursor
    {
        get { return _bMetroNeedsCursor > 0; }
    }

    public static bool IsTouchPresent
    {
        get { return Ask(_IsTouchPresent); }
    }

    public static string GetVersion()
    {
        return _GetVersion != null ? _GetVersion() : "";
    }

    public static void OpenURL(string url)
    {
        if (_OpenURL != null)
        {
            _OpenURL(url);
        }
    }

    public static void OpenURIFrame(object uri)
    {
        if (_OpenURIFrame != null)
        {
            _OpenURIFrame(uri);
        }
    }

    public static void CloseWebFrame()
    {
        if (_CloseWebFrame != null)
        {
            _CloseWebFrame();
        }
    }

    public bool DbEnabled()
    {
        return Ask(_dbEnabled);
    }

    public bool IsOnTheInternet
    {
        get { return Ask(_IsOnTheInternet); }
    }

    public bool IsUserMusicPlaying
    {
        get { return Ask(_IsUserMusicPlaying); }
    }

    public void DeleteFile(string name)
    {
        if (_DeleteFile != null)
        {
            _DeleteFile(name);
        }
    }

    public void ShowStatusRing(bool show)
    {
        if (_ShowStatusRing != null)
        {
            _ShowStatusRing(show);
        }
    }

    public void ShowBannerAd(bool show)
    {
        if (_ShowBannerAd != null)
        {
            _ShowBannerAd(show);
        }
    }

    public void ShowBannerAdDuplex(bool show)
    {
        if (_ShowBannerAdDuplex != null)
        {
            _ShowBannerAdDuplex(show);
        }
    }

    public void ShowPopup(string title, string text)
    {
        ShowPopup(title, text, null);
    }

    public void ShowPopup(string title, string text, Action onClosed)
    {
        if (_ShowPopup != null)
        {
            _ShowPopup(title, text, onClosed);
        }
    }

    public void ShowYesNoPopup(string title, string text, Action onNo, Action onYes)
    {
        if (_ShowYesNoPopup != null)
        {
            _ShowYesNoPopup(title, text, onNo, onYes);
        }
    }

    public void ShowAskForReview(string title, string message, int hours, int skips, Action onDone)
    {
        if (_ShowAskForReview != null)
        {
            _ShowAskForReview(title, message, hours, skips, onDone);
        }
    }

    public void AddTileNotification(TileNotifyInfo info)
    {
        if (_AddTileNotification != null)
        {
            _AddTileNotification(info);
        }
    }

    public void ClearTile()
    {
        if (_ClearTile != null)
        {
            _ClearTile();
        }
    }

    public void UpdateBadgeNumber(int number)
    {
        if (_UpdateBadgeNumber != null)
        {
            _UpdateBadgeNumber((uint)number);
        }
    }

    public void ClearBadge()
    {
        if (_ClearBadge != null)
        {
            _ClearBadge();
        }
    }
}
