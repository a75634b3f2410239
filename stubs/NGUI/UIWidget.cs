// Stand-in of NGUI's UIRect, UIWidget, UILabel, UIBasicSprite, UISprite, UITexture, UI2DSprite, UIAtlas and
// UISpriteData: widgets hold what the game writes (text, sprite, texture, size, depth, colour, pivot, anchors)
// and compute their corners, sides and anchored rectangle from it. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public enum AnchorUpdate { OnEnable, OnUpdate, OnStart }

	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public int absolute;
		[SerializeField] internal float relative;

		internal AnchorPoint() { }
		internal AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		internal void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}

		// Position of this anchor's edge in relativeTo's space: along the target rect's sides, or from the
		// target's position when it is no rect.
		internal float Value(Transform relativeTo, bool horizontal)
		{
			UIRect r = NGUITools.GetExisting<UIRect>(target.gameObject);
			if (r != null)
			{
				Vector3[] s = r.GetSides(relativeTo);
				return (horizontal ? Mathf.Lerp(s[0].x, s[2].x, relative) : Mathf.Lerp(s[3].y, s[1].y, relative)) + absolute;
			}
			Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
			return (horizontal ? p.x : p.y) + absolute;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	bool mStarted;

	public GameObject cachedGameObject { get { return gameObject; } }

	public abstract float alpha { get; set; }
	internal abstract Vector3[] worldCorners { get; }

	// The rect above this one; a placeholder parent grows a widget when none is found.
	public UIRect parent
	{
		get
		{
			Transform p = transform.parent;
			if (p == null) return null;
			// a placeholder's parent object stands for the widget the missing prefab had there
			if (UnityEngine.EngineHost.IsPlaceholder(p.gameObject) && p.parent != null) return NGUITools.GetExisting<UIRect>(p.gameObject) ?? p.GetComponent<UIWidget>();
			for (Transform t = p; t != null; t = t.parent)
			{
				UIRect r = NGUITools.GetExisting<UIRect>(t.gameObject);
				if (r != null) return r;
			}
			return p.GetComponent<UIWidget>();
		}
	}

	bool isAnchored
	{
		get { return leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target; }
	}

	// Left, top, right and bottom edge centres in relativeTo's space (NGUI's order).
	public Vector3[] GetSides(Transform relativeTo)
	{
		Vector3[] c = worldCorners;
		Vector3[] s = new Vector3[4];
		s[0] = Vector3.Lerp(c[0], c[1], 0.5f);
		s[1] = Vector3.Lerp(c[1], c[2], 0.5f);
		s[2] = Vector3.Lerp(c[2], c[3], 0.5f);
		s[3] = Vector3.Lerp(c[3], c[0], 0.5f);
		if (relativeTo != null)
			for (int i = 0; i < 4; ++i) s[i] = relativeTo.InverseTransformPoint(s[i]);
		return s;
	}

	// Anchors all four sides to t, keeping their relative/absolute values.
	public void SetAnchor(Transform t)
	{
		leftAnchor.target = t;
		rightAnchor.target = t;
		bottomAnchor.target = t;
		topAnchor.target = t;
		UpdateAnchors();
	}

	public void SetAnchor(GameObject go)
	{
		SetAnchor(go != null ? go.transform : null);
	}

	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left);
		rightAnchor.Set(t, 0f, right);
		bottomAnchor.Set(t, 0f, bottom);
		topAnchor.Set(t, 0f, top);
		UpdateAnchors();
	}

	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	// Left, right, bottom and top edges in the parent's space: the current ones, moved by the anchored sides.
	internal void AnchoredEdges(ref float lt, ref float rt, ref float bt, ref float tt)
	{
		Transform parent = transform.parent;
		if (leftAnchor.target) lt = leftAnchor.Value(parent, true);
		if (rightAnchor.target) rt = rightAnchor.Value(parent, true);
		if (bottomAnchor.target) bt = bottomAnchor.Value(parent, false);
		if (topAnchor.target) tt = topAnchor.Value(parent, false);
	}

	protected abstract void OnAnchor();

	protected virtual void Awake() { }

	protected virtual void OnEnable()
	{
		if (mStarted && updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors();
	}

	protected virtual void OnDisable() { }

	protected void Start()
	{
		mStarted = true;
		OnStart();
		UpdateAnchors();
	}

	protected void Update()
	{
		if (!mStarted) return;
		if (updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchors();
		OnUpdate();
	}

	protected virtual void OnStart() { }
	protected virtual void OnUpdate() { }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }
	public delegate void OnDimensionsChanged();

	public OnDimensionsChanged onChange;

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	AspectRatioSource mKeepAspect = AspectRatioSource.Free;
	float mAspectRatio = 1f;
	UIPanel mPanel;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; mColor = c; }
	}

	// A new pivot keeps the rectangle where it is: the transform moves to the new pivot point.
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector3 before = worldCorners[0];
			mPivot = value;
			Vector3 after = worldCorners[0];
			Vector3 pos = transform.position;
			pos.x += before.x - after.x;
			pos.y += before.y - after.y;
			transform.position = pos;
		}
	}

	// Locking one side makes the other follow the width/height ratio at the time of locking.
	public AspectRatioSource keepAspectRatio
	{
		get { return mKeepAspect; }
		set
		{
			mKeepAspect = value;
			if (value != AspectRatioSource.Free && mHeight != 0) mAspectRatio = (float)mWidth / mHeight;
		}
	}

	public int width
	{
		get { return mWidth; }
		set { if (mKeepAspect != AspectRatioSource.BasedOnHeight) SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { if (mKeepAspect != AspectRatioSource.BasedOnWidth) SetDimensions(mWidth, value); }
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	// At least 2 x 2, as NGUI; onChange runs when the size changes.
	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, 2);
		h = Mathf.Max(h, 2);
		if (mKeepAspect == AspectRatioSource.BasedOnWidth) h = Mathf.RoundToInt(w / mAspectRatio);
		else if (mKeepAspect == AspectRatioSource.BasedOnHeight) w = Mathf.RoundToInt(h * mAspectRatio);
		if (w == mWidth && h == mHeight) return;
		mWidth = w;
		mHeight = h;
		if (onChange != null) onChange();
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	// The panel above the widget (none grows).
	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
				for (Transform t = transform; t != null && mPanel == null; t = t.parent) mPanel = NGUITools.GetExisting<UIPanel>(t.gameObject);
			return mPanel;
		}
	}

	internal void ParentHasChanged() { mPanel = null; }

	Vector3[] localCorners
	{
		get
		{
			Vector2 po = NGUIMath.GetPivotOffset(mPivot);
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	internal override Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; ++i) c[i] = transform.TransformPoint(c[i]);
			return c;
		}
	}

	public Vector3 localCenter
	{
		get { Vector3[] c = localCorners; return Vector3.Lerp(c[0], c[2], 0.5f); }
	}

	public Vector3 worldCenter { get { return transform.TransformPoint(localCenter); } }

	// Position and size from the anchored sides, as NGUI's UIWidget.OnAnchor.
	protected override void OnAnchor()
	{
		Vector3 pos = transform.localPosition;
		Vector2 pvt = NGUIMath.GetPivotOffset(mPivot);
		float lt = pos.x - pvt.x * mWidth, rt = lt + mWidth, bt = pos.y - pvt.y * mHeight, tt = bt + mHeight;
		AnchoredEdges(ref lt, ref rt, ref bt, ref tt);
		Vector3 np = new Vector3(Mathf.Lerp(lt, rt, pvt.x), Mathf.Lerp(bt, tt, pvt.y), pos.z);
		if (np != pos) transform.localPosition = np;
		SetDimensions(Mathf.FloorToInt(rt - lt + 0.5f), Mathf.FloorToInt(tt - bt + 0.5f));
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 p = transform.localPosition;
		p.x = Mathf.Round(p.x);
		p.y = Mathf.Round(p.y);
		transform.localPosition = p;
	}

	protected override void Awake() { base.Awake(); }
	protected override void OnEnable() { mPanel = null; base.OnEnable(); }
	protected override void OnDisable() { base.OnDisable(); }
	protected override void OnStart() { }
	protected override void OnUpdate() { }
}

public class UILabel : UIWidget
{
	static readonly Regex markup = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuc]|/?sub|/?sup|/url|url=[^\]]*)\]");

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] int mMaxLineCount;
	public int spacingX;
	public bool supportEncoding = true;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = Mathf.Clamp(value, 0, 256); }
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { mMaxLineCount = Mathf.Max(0, value); }
	}

	// NGUI's old name for the width.
	public int lineWidth { get { return mWidth; } }

	// There is no font: a full-width character is one font size wide, any other half of that.
	float GlyphWidth(char ch) { return ch > 0x2E7F ? mFontSize : mFontSize * 0.5f; }

	// Breaks text into lines no wider than the label (markup takes no room); false when it needs more lines
	// than maxLineCount allows.
	public bool Wrap(string text, out string final)
	{
		int lines;
		final = Break(text, mWidth, out lines);
		return mMaxLineCount <= 0 || lines <= mMaxLineCount;
	}

	string Break(string text, float width, out int lines)
	{
		StringBuilder sb = new StringBuilder();
		float x = 0f;
		lines = 1;
		for (int i = 0; i < text.Length; ++i)
		{
			char ch = text[i];
			if (supportEncoding && ch == '[')
			{
				Match m = markup.Match(text, i);
				if (m.Success && m.Index == i)
				{
					sb.Append(m.Value);
					i += m.Length - 1;
					continue;
				}
			}
			if (ch == '\n') { sb.Append(ch); x = 0f; ++lines; continue; }
			float w = GlyphWidth(ch);
			if (x > 0f && x + w > width)
			{
				sb.Append('\n');
				x = 0f;
				++lines;
			}
			sb.Append(ch);
			x += w + spacingX;
		}
		return sb.ToString();
	}

	// Width and height of the text with one line per paragraph, as NGUI measures it.
	public void AssumeNaturalSize()
	{
		string[] lines = (supportEncoding ? markup.Replace(mText, "") : mText).Split('\n');
		float w = 0f;
		foreach (string line in lines)
		{
			float lw = 0f;
			foreach (char ch in line) lw += GlyphWidth(ch) + spacingX;
			if (line.Length > 0) lw -= spacingX;
			w = Mathf.Max(w, lw);
		}
		SetDimensions(Mathf.CeilToInt(w), lines.Length * mFontSize);
	}

	// Without glyph layout the clicked link is the label's first [url=...] link.
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		Match m = Regex.Match(mText, @"\[url=([^\]]*)\]");
		return m.Success ? m.Groups[1].Value : null;
	}
}

public abstract class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	[SerializeField] Flip mFlip = Flip.Nothing;

	public Flip flip
	{
		get { return mFlip; }
		set { mFlip = value; }
	}
}

public class UISprite : UIBasicSprite
{
	UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value ?? ""; }
	}

	// The atlas entry of the sprite; with no name, the atlas' first sprite (whose name it takes), as NGUI.
	public UISpriteData GetAtlasSprite()
	{
		if (mAtlas == null) return null;
		if (!string.IsNullOrEmpty(mSpriteName)) return mAtlas.GetSprite(mSpriteName);
		if (mAtlas.spriteList.Count == 0) return null;
		UISpriteData sp = mAtlas.spriteList[0];
		if (sp != null) mSpriteName = sp.name;
		return sp;
	}

	// Takes the sprite's size from the atlas when it is there.
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sp = GetAtlasSprite();
		if (sp != null) SetDimensions(sp.width, sp.height);
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Shader mShader;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	public Shader shader
	{
		get { return mShader; }
		set { mShader = value; }
	}

	// Takes the texture's size when there is one.
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mTexture != null) SetDimensions(mTexture.width, mTexture.height);
	}
}

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set { mSprite = value; }
	}
}

[Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int width;
	public int height;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	public Material spriteMaterial
	{
		get { return material; }
		set { material = value; }
	}

	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
		set { mSprites = value; }
	}

	internal UISpriteData GetSprite(string name)
	{
		foreach (UISpriteData s in mSprites) if (s != null && s.name == name) return s;
		return null;
	}
}
