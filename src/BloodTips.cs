/*
 * Shows a value as a row of up to eight sprites, one per character, each named by the color prefix
 * plus that character. It can add a second row of up to four word sprites under the "zw" child,
 * picked from the isBackAttack and isRestrain flags. Awake caches the sprites, UpdateValue lays
 * them out and Play restarts the Animator. Start and OnEnable call these so that an object enabled
 * again shows its new value. Disabled or released instances join the static ReleaseList, and
 * destroyed ones leave it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BloodTips: MonoBehaviour
{
	private const int MAX_ZW_LENGTH = 4;

	
	public Transform pool;	//血字的回收地址
	/// <summary>
	/// Shared by every instance; OnDisable and Release both add without checking, so one object can
	/// be listed twice, and only OnDestroy removes entries.
	/// </summary>
	public static List<BloodTips> ReleaseList = new List<BloodTips>();	//准备回收的血字列表
	
	public string value = string.Empty;
	public Vector3 size = Vector3.one;
	public bool isSkill = false;
	public bool isBackAttack = false;
	public bool isRestrain = false;

	public string color = "b";

	private int maxLength = 8;		
	private Transform mTran;
	private UISprite[] sprites = new UISprite[8];
	private UISprite[] sprites_zw = new UISprite[MAX_ZW_LENGTH];
	private bool isUpdated = false;
	private bool mStarted = false;
	private Animator animator;
	private bool isShowWz = true;
	
	void Awake()
	{
		mTran = transform;
		// Needs children tip_1 to tip_8; if one is missing, FindChild returns null and the
		// GetComponent call throws a NullReferenceException.
		for (int i = 0; i < maxLength; i++) {
			sprites [i] = mTran.FindChild ("tip_" + (i + 1)).GetComponent<UISprite> ();;
		}
		animator = GetComponent<Animator>();
		
	}
	void Start()
    {
		mStarted = true;
		if (!isUpdated)
        {
			UpdateValue ();
		}
		Play();
    }
	/// <summary>
	/// On the first enable this runs before Start, so Play returns early and Start starts the
	/// animation instead; after OnDisable has cleared isUpdated, a later enable redraws and replays
	/// here.
	/// </summary>
	void OnEnable()
	{
		foreach (UISprite sp in sprites)
		{
			sp.alpha = 1;
		}
		if (!isUpdated)
		{
			UpdateValue ();
			Play();
		}
	}
	
	void Play()
    {
		if(!mStarted) return;
		animator.enabled = true;
		SetSkill(isSkill ? 2 : 1);
		animator.Play ("Default");
		
	}
	
	void SetSkill (int val)
	{
		if(animator != null)
			animator.SetInteger("isSkill", val);
	}

	
	void OnDisable()
	{
		isUpdated = false;
		ReleaseList.Add(this);
	}
	
	public void Release()
	{
		ReleaseList.Add(this);
	}
	
	void UpdateValue ()
	{
		if (isShowWz) {
			for (int i = 0; i<MAX_ZW_LENGTH; i++) {
				sprites_zw [i] = mTran.FindChild ("zw/zw_" + (i + 1)).GetComponent<UISprite> ();
			}
		}
		string newvalue = value;
		// An empty value returns before the scale and word row are set and leaves isUpdated false,
		// so the next enable tries again.
		if (string.IsNullOrEmpty(value)) return;
		
		UISprite sprite = null;
		bool active = false;
		
		int length_zw = newvalue.Length;
		for (int i_total = 0; i_total < maxLength; i_total ++)
		{
			if (i_total + 1 > maxLength)
			{
				return;
			}
			sprite = sprites[i_total];
			active = (i_total < length_zw);
			sprite.gameObject.SetActive(active);

			if (active)
			{
				if(isSkill)
				{
					sprite.alpha = 1;
				}
				// For color "b" and value "35" this names tip_1 "b3" and tip_2 "b5" and hides
				// tip_3 to tip_8; characters past the eighth are not drawn.
				sprite.spriteName = string.Format("{0}{1}", color,newvalue[i_total]);
				sprite.enabled = true;
				sprite.MakePixelPerfect();
			}
		}
		mTran.localScale = size;
		if (isShowWz) {
			if (isBackAttack && isRestrain) {
				ShowWz ("后发相克");
			} else if (isBackAttack) {
				ShowWz ("后发");
			} else if (isRestrain) {
				ShowWz ("相克");
			} else {
				transform.FindChild ("zw").gameObject.SetActive (false);
			}
		}
		isUpdated = true;
	}
	/// <summary>
	/// 显示文字
	/// </summary>
	void ShowWz(string str) {
		Transform wz = transform.FindChild ("zw");
		UISprite sprite = null;
		bool active = false;
		
		int length_zw = str.Length;

		for (int i_total = 0; i_total < MAX_ZW_LENGTH; i_total++)
		{
			if (i_total + 1 > maxLength)
				return;
			sprite = sprites_zw[i_total];
			active = (i_total < length_zw);
			
			sprite.gameObject.SetActive(active);
			
			if (active)
			{
				if(isSkill)
				{
					sprite.alpha = 1;
				}
				sprite.spriteName = string.Format("{0}{1}", color, GetSpriteName(str[i_total].ToString()));
				sprite.enabled = true;
				sprite.MakePixelPerfect();
			}
		}
		UISprite sp = Util.Find<UISprite>(wz, "zw_1");
		// diff is size.x times the first word sprite's width minus 20; with scale 1, width 40 and
		// two characters the row moves to x = -40.
		float diff = size.x * sp.width - 20 * size.x;
		wz.localPosition = new Vector3(-str.Length * diff,0, 0);
		wz.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Each of the four known characters maps to a sprite-name suffix; any other character gets an
	/// empty suffix, leaving only the color prefix.
	/// </summary>
	string GetSpriteName(string str) {
		switch (str) {
		case "相":
			return "xiang";
		case "发":
			return "fa";
		case "后":
			return "hou";
		case "克":
			return "ke";
		default:
			return string.Empty;
		}
	}
	void OnDestroy()
	{
		ReleaseList.Remove(this);
	}
}
