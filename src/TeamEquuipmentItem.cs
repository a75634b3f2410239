/*
 * Drives one equipment slot on a team screen. A caller sets state and equipment, and LateUpdate
 * applies state changes to the child objects. While the slot is Full, assigning a new model
 * redraws the border and labels and reloads the icon texture. A rise in the model's Version
 * counter instead refreshes the enclosing TeamPanel or TeamView and redraws only the border. The
 * loaded texture is released before each reload and on destroy.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJson;




public class TeamEquuipmentItem : MonoBehaviour
{
	public enum State
	{
		Default,
		Empty,
		Full,
	}
	/// <summary>
	/// 0.125 seconds, the shortest time before a delayed texture is shown.
	/// </summary>
	static float ShowTextureDelay = 2 * 0.0625f;

	bool equipment_updated = false;
	EquipmentModel mEquipment;
	State mState = State.Default;
	public State state = State.Default;

	GameObject goInnerBorder;
	GameObject goTexture;
	GameObject goLight;
	public GameObject topLight { get { return goLight; } }
	GameObject goLabel;
	GameObject goAdd;
	GameObject goLoading;

	UITexture texture;
	UISprite spBorder;
	UISprite spLevel;
	UILabel lbLevel;
	UILabel lbName;

	TeamPanel teamPanel;
	TeamView teamView;

	int mEquipVersion;

	public EquipmentModel equipment
	{
		get
		{
			return mEquipment;
		}
		set
		{
			// Assigning the same model again does nothing. A new model records its Version so
			// later in-place changes can be detected.
			if (mEquipment != value)
			{
				mEquipment = value;
				equipment_updated = true;
				if (value != null)
				{
					mEquipVersion = value.Version;
				}
			}
		}
	}

	public bool CheckSuiteActive()
	{
		GameObject suite_light = transform.FindChild("suite_light").gameObject;
		if (mEquipment == null) {
			suite_light.SetActive(false);
			return false;
		}
		bool active = mEquipment.hasSuite;
		suite_light.SetActive(active);
		return active;
	}

	void Start()
	{
		Transform container = base.transform;
		Transform t = container.FindChild("inner_border");
		goInnerBorder = t.gameObject;
		goTexture = container.FindChild("Texture").gameObject;
		goLight = container.FindChild("light").gameObject;
		goLabel = container.FindChild("Label").gameObject;
		goAdd = container.FindChild("add").gameObject;
		goLoading = container.FindChild("loading").gameObject;

		spBorder = goInnerBorder.GetComponent<UISprite>();
		texture = goTexture.GetComponent<UITexture>();
		spLevel = Util.Find<UISprite>(t, "LevelSprite");
		lbLevel = Util.Find<UILabel>(t, "level");
		lbName = Util.Find<UILabel>(t, "name");

		teamPanel = NGUITools.FindInParents<TeamPanel>(container);
		teamView = NGUITools.FindInParents<TeamView>(container);
	}
	void LateUpdate()
	{
		// The public state is copied to mState only here, so child objects change at most once per
		// frame.
		if (state != mState)
		{
			mState = state;
			ApplyState();
		}

		if (mState == State.Full)
		{
			bool delay_texture_update = true;

			// Skipped when a new model was assigned this frame, since the setter already recorded
			// its Version.
			if (!equipment_updated && mEquipment != null && mEquipment.Version > mEquipVersion)
			{
				equipment_updated = true;
				mEquipVersion = mEquipment.Version;
				// A version bump keeps the current icon and refreshes only the border and the
				// team's general info.
				delay_texture_update = false;

				if (teamPanel != null)
				{
					teamPanel.RefreshGeneralInfo();
				}
				else if (teamView != null)
				{
					teamView.RefreshGeneralInfo();
				}
			}
			if (equipment_updated)
			{
				UpdateBorder();
				if (delay_texture_update)
				{
					UpdateEquipmentTexture();
				}
				equipment_updated = false;
			}
		}
	}
	void UpdateBorder()
	{
		spBorder.spriteName = mEquipment.borderSmallSpriteName;
		spLevel.spriteName = string.Format("outbox_equip_{0}_t", mEquipment.color);
		lbLevel.text = string.Format("{0}", mEquipment.level);
		lbName.text = mEquipment.NameColor2;
	}
	void UpdateEquipmentTexture()
	{
		// The previous NetworkTexture is disposed before a new one is created.
		DisposeTexture();
		texture.mainTexture = null;
		StartCoroutine(doUpdateTexture(false));
	}
	NetworkTexture nt;
	IEnumerator doUpdateTexture(bool delay_show = true)
	{
		goLoading.SetActive(true);
		goLoading.GetComponent<UIWidget>().alpha = 0;

		TweenAlpha ta = NGUITools.AddMissingComponent<TweenAlpha>(goLoading);
		// The loading indicator fades in only after one second, so fast loads do not flash it.
		ta.delay = 1;
		ta.from = 0;
		ta.to = 1;
		ta.duration = 0.05f;
		ta.PlayForward();

		float start_time = Time.time;

		nt = new NetworkTexture(equipment.smallPic);
		yield return StartCoroutine(nt.Execture());

		float load_time = Time.time - start_time;
		// With delay_show, the icon appears no sooner than ShowTextureDelay after the load
		// started. Example: a 0.05 second load waits another 0.075 seconds. UpdateEquipmentTexture
		// passes false, so it does not wait.
		if (delay_show && load_time < ShowTextureDelay)
			yield return new WaitForSeconds(ShowTextureDelay - load_time);

		goLoading.SetActive(false);
		texture.mainTexture = nt.texture;
	}

	void ApplyState()
	{
		goInnerBorder.SetActive(mState == State.Full);
		goTexture.SetActive(mState == State.Full);
		goLabel.SetActive(mState == State.Empty);
		goAdd.SetActive(mState == State.Empty);
		goLoading.SetActive(false);
	}

	void DisposeTexture()
	{
		if (nt != null)
		{
			nt.Dispose();
			nt = null;
		}
	}
	void OnDestroy()
	{
		DisposeTexture();
	}
}
