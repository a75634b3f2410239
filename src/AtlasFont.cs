/**文字的动态图集**/
using UnityEngine;

public class AtlasFont : MonoBehaviour {
    public GameObject atlasObject;
	public GameObject itemObject;
	/// <summary>
	/// The gap added between neighbouring glyphs, but not after the last one.
	/// </summary>
	public float margin = 0f;//间距
	
	private string mNumber = string.Empty;
	private Vector2 mOffset = Vector2.zero;
	
	/// <summary>
	/// Comes from a UIWidget on the same object, or Center if there is none, and decides where
	/// UpdateTexture places the container.
	/// </summary>
	private UIWidget.Pivot mPivot;
	private GameObject mContainer;
	private UIAtlas mAtlas;
	private int mLength;
	private float mContainerWidth = 0;
	private float mContainerHeight = 0;
	
	// Use this for initialization
	void Awake () {
		mContainer = transform.FindChild("Container").gameObject;
		mAtlas = atlasObject.GetComponent<UIAtlas>();

	    UIWidget widget = GetComponent<UIWidget>();
		mPivot = widget == null ? UIWidget.Pivot.Center : widget.pivot;
	}
	
	void Start () {
	}
	
	/// <summary>
	/// Builds one sprite per character, and each sprite's name is the character itself, so the
	/// atlas needs a sprite named after every character passed in. Width adds up glyph widths plus
	/// the margins between them; height is the tallest glyph.
	/// </summary>
	void UpdateTexture() {
		mLength = mNumber.Length;
		if(mContainer.transform.childCount > mLength) 
		{
			// Destroy is deferred to the end of the frame, so childCount stays fixed while this
			// loop runs.
			for(int i = mLength; i < mContainer.transform.childCount; i ++)
				Destroy(mContainer.transform.GetChild(i).gameObject);
		}
		for(int i = 0; i < mLength; i ++) 
		{
			GameObject m = GetChild(i);
			m.transform.localPosition = new Vector3(mOffset.x, mOffset.y);
			UISprite s = m.GetComponent<UISprite>();
			s.atlas = mAtlas;
			s.spriteName = mNumber[i].ToString();
			s.MakePixelPerfect();
			NGUITools.AdjustDepth(m, 2000);
			mOffset += new Vector2(s.width + margin, 0);
			mContainerWidth += s.width;
			if(i < mLength - 1)
				mContainerWidth += margin;
			if(s.height > mContainerHeight)
				mContainerHeight = s.height;
		}
		// Example: three glyphs of width 20 with margin 2 give a width of 64. Center then puts the
		// container at x = -32 and Right at x = -64. Pivots not listed here, such as Top, leave it
		// at the origin.
		Vector2 cPos = Vector2.zero;
		switch(mPivot) 
		{
			case UIWidget.Pivot.Left:
				cPos = new Vector2(0, 0);
			break;
			case UIWidget.Pivot.BottomLeft:
				cPos = new Vector2(0, mContainerHeight * 0.5f);
			break;
			case UIWidget.Pivot.TopLeft:
				cPos = new Vector2(0, -mContainerHeight * 0.5f);
			break;
			case UIWidget.Pivot.Right:
				cPos = new Vector2(-mContainerWidth, 0);
			break;
			case UIWidget.Pivot.BottomRight:
				cPos = new Vector2(-mContainerWidth, mContainerHeight * 0.5f);
			break;
			case UIWidget.Pivot.TopRight:
				cPos = new Vector2(-mContainerWidth, -mContainerHeight * 0.5f);
			break;
			case UIWidget.Pivot.Center:
				cPos = new Vector2(-mContainerWidth * 0.5f, 0);
			break;
		}
		mContainer.transform.localPosition = cPos;
	}
	
	GameObject GetChild(int index) 
	{
		if(mContainer.transform.childCount > index) 
		{
			return mContainer.transform.GetChild(index).gameObject;
		}else 
		{
			GameObject go = Instantiate(itemObject) as GameObject;
			go.transform.parent = mContainer.transform;
			return go;
		}
	}
	
	/// <summary>
	/// Resets the offset and size totals first, because UpdateTexture adds to them.
	/// </summary>
	public void SetNumber(string number) {
		mNumber = number;
		mOffset = Vector2.zero;
		mContainerWidth = 0;
		mContainerHeight = 0;
		UpdateTexture();
	}
	
	public void Hide() {
		Destroy(gameObject);
	}
}
