// Stand-in for NGUI 2.x's widgets, atlas and panel: a widget keeps its colour, depth and texture,
// a sprite looks its sprite up in its atlas and works out its UV rects, a label keeps its text, a
// panel keeps its widgets and clip range. Nothing is drawn; a widget's size is its local scale, as
// in NGUI 2.x.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    [SerializeField] protected Material mMat;
    [SerializeField] protected Texture mTex;
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mDepth;
    protected bool mChanged = true;
    internal UIPanel mPanel;

    public UIWidget()
    {
    }

    public UIWidget(UIntPtr dummy) : base(dummy)
    {
    }

    public Color color
    {
        get { return mColor; }
        set
        {
            if (mColor != value)
            {
                mColor = value;
                mChanged = true;
            }
        }
    }

    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth != value)
            {
                mDepth = value;
                mChanged = true;
            }
        }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    /// <summary>The material's texture, or the texture given to the widget.</summary>
    public virtual Texture mainTexture
    {
        get { return mMat != null && mMat.mainTexture != null ? mMat.mainTexture : mTex; }
        set
        {
            mTex = value;
            if (mMat != null)
            {
                mMat.mainTexture = value;
            }
            mChanged = true;
        }
    }

    public void MarkAsChanged()
    {
        mChanged = true;
    }

    /// <summary>The four corners of the widget's quad (its local scale, placed by its pivot) in world space.</summary>
    internal Vector3[] WorldCorners()
    {
        int column = (int)mPivot % 3;
        int row = (int)mPivot / 3;
        float left = -column * 0.5f;
        float bottom = -1f + row * 0.5f;
        Transform t = transform;
        return new[]
        {
            t.TransformPoint(new Vector3(left, bottom, 0f)),
            t.TransformPoint(new Vector3(left, bottom + 1f, 0f)),
            t.TransformPoint(new Vector3(left + 1f, bottom + 1f, 0f)),
            t.TransformPoint(new Vector3(left + 1f, bottom, 0f))
        };
    }

    private void Start()
    {
        if (mPanel == null)
        {
            UIPanel panel = gameObject.GetComponentInParent<UIPanel>();
            if (panel != null)
            {
                panel.AddWidget(this);
            }
        }
    }

    private void OnDestroy()
    {
        if (mPanel != null)
        {
            mPanel.m_widgets.Remove(this);
        }
    }
}

public class UISprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled
    }

    public enum FillDirection
    {
        Horizontal,
        Vertical,
        Radial90,
        Radial180,
        Radial360
    }

    [SerializeField] protected UIAtlas mAtlas;
    [SerializeField] protected string mSpriteName;
    [SerializeField] protected bool mFillCenter = true;
    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected bool mInvert;

    protected UIAtlas.Sprite mSprite;
    protected Rect mInner;
    protected Rect mOuter;
    protected Rect mInnerUV;
    protected Rect mOuterUV;
    protected Vector3 mScale = Vector3.one;

    public UISprite()
    {
    }

    public UISprite(UIntPtr dummy) : base(dummy)
    {
    }

    public virtual Type type
    {
        get { return mType; }
        set
        {
            if (mType != value)
            {
                mType = value;
                mChanged = true;
            }
        }
    }

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set
        {
            if (mAtlas != value)
            {
                mAtlas = value;
                mMat = value != null ? value.spriteMaterial : null;
                mSprite = null;
                mChanged = true;
            }
        }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set
        {
            if (mSpriteName != value)
            {
                mSpriteName = value;
                mSprite = null;
                mChanged = true;
            }
        }
    }

    /// <summary>The atlas has a sprite of this name.</summary>
    public bool isValid
    {
        get { return GetAtlasSprite() != null; }
    }

    public override Texture mainTexture
    {
        get { return mAtlas != null && mAtlas.spriteMaterial != null ? mAtlas.spriteMaterial.mainTexture : base.mainTexture; }
    }

    private UIAtlas.Sprite GetAtlasSprite()
    {
        if (mAtlas == null || string.IsNullOrEmpty(mSpriteName))
        {
            mSprite = null;
        }
        else if (mSprite == null || mSprite.name != mSpriteName)
        {
            mSprite = mAtlas.GetSprite(mSpriteName);
        }
        return mSprite;
    }

    /// <summary>
    /// Sliced and tiled sprites note a change of scale; when forced, the inner and outer rects are
    /// taken from the atlas sprite and turned into 0..1 texture coordinates.
    /// </summary>
    public virtual void UpdateUVs(bool force)
    {
        if ((type == Type.Sliced || type == Type.Tiled) && cachedTransform.localScale != mScale)
        {
            mScale = cachedTransform.localScale;
            mChanged = true;
        }
        if (!isValid || !force)
        {
            return;
        }
        mInner = mSprite.inner;
        mOuter = mSprite.outer;
        mInnerUV = mInner;
        mOuterUV = mOuter;
        Texture tex = mainTexture;
        if (tex != null && mAtlas.coordinates == UIAtlas.Coordinates.Pixels)
        {
            mOuterUV = NGUIMath.ConvertToTexCoords(mOuterUV, tex.width, tex.height);
            mInnerUV = NGUIMath.ConvertToTexCoords(mInnerUV, tex.width, tex.height);
        }
    }

    /// <summary>Scales a simple or filled sprite to its size in pixels in the atlas; sliced and tiled ones keep a whole-pixel scale.</summary>
    public void MakePixelPerfect()
    {
        Vector3 scale = cachedTransform.localScale;
        if (isValid && type != Type.Sliced && type != Type.Tiled)
        {
            Texture tex = mainTexture;
            Rect outer = mSprite.outer;
            if (mAtlas.coordinates == UIAtlas.Coordinates.TexCoords && tex != null)
            {
                outer = new Rect(outer.x * tex.width, outer.y * tex.height, outer.width * tex.width, outer.height * tex.height);
            }
            scale = new Vector3(outer.width, outer.height, 1f);
        }
        cachedTransform.localScale = new Vector3(Mathf.Max(1f, Mathf.Round(scale.x)), Mathf.Max(1f, Mathf.Round(scale.y)), 1f);
        mChanged = true;
    }

    private void Update()
    {
        UpdateUVs(mChanged);
        mChanged = false;
    }
}

public class UITexture : UIWidget
{
}

public class UILabel : UIWidget
{
    [SerializeField] private string mText = "";

    public string text
    {
        get { return mText; }
        set
        {
            if (mText != (value ?? ""))
            {
                mText = value ?? "";
                mChanged = true;
            }
        }
    }
}

public class UIAtlas : MonoBehaviour
{
    public enum Coordinates
    {
        Pixels,
        TexCoords
    }

    [Serializable]
    public class Sprite
    {
        public string name = "";
        public Rect outer = new Rect(0f, 0f, 1f, 1f);
        public Rect inner = new Rect(0f, 0f, 1f, 1f);
    }

    public Material spriteMaterial;
    public List<Sprite> spriteList = new List<Sprite>();
    public Coordinates coordinates = Coordinates.Pixels;

    public Sprite GetSprite(string name)
    {
        return spriteList.Find(s => s.name == name);
    }
}

public class UIPanel : MonoBehaviour
{
    [SerializeField] private Vector4 mClipRange;
    internal readonly List<UIWidget> m_widgets = new List<UIWidget>();

    /// <summary>Centre x, y and size z, w of the clipped area in the panel's space; a zero size clips nothing.</summary>
    public Vector4 clipRange
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public void AddWidget(UIWidget widget)
    {
        if (widget == null || widget.mPanel == this)
        {
            return;
        }
        if (widget.mPanel != null)
        {
            widget.mPanel.m_widgets.Remove(widget);
        }
        m_widgets.Add(widget);
        widget.mPanel = this;
        widget.MarkAsChanged();
    }

    /// <summary>The world point lies inside the clip range (always, when the panel does not clip).</summary>
    internal bool IsVisible(Vector3 worldPos)
    {
        if (mClipRange.z <= 0f || mClipRange.w <= 0f)
        {
            return true;
        }
        Vector3 local = transform.InverseTransformPoint(worldPos);
        return Mathf.Abs(local.x - mClipRange.x) <= mClipRange.z * 0.5f && Mathf.Abs(local.y - mClipRange.y) <= mClipRange.w * 0.5f;
    }
}

public static class NGUIMath
{
    /// <summary>A rect in pixels (y down from the top) as 0..1 texture coordinates (y up from the bottom).</summary>
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        if (width == 0 || height == 0)
        {
            return rect;
        }
        return new Rect(rect.x / width, 1f - rect.yMax / height, rect.width / width, rect.height / height);
    }
}

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
        {
            go.SetActive(state);
        }
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }
}
