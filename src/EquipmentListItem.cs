/*
 * Inventory row that adds a strengthen button, a selection toggle and an equipped-by label to
 * EquipmentItem. mode switches between the button and the toggle, and Checked holds the selection
 * that EquipmentList counts and recycles; rows whose gname is set, which the label shows as
 * equipped, can never be checked.
 */
using UnityEngine;

public class EquipmentListItem : EquipmentItem<EquipmentModel>{

    UILabel lbSetup;
    UIButton btnStreng;
    UIToggle tgCheck;
    GameObject goBtnStreng;
    GameObject goTgCheck;
    GameObject toggBack;

    public enum Mode {
        Normal,
        Check
    }
    Mode mMode = Mode.Normal;
    public Mode mode {
        get {
            return mMode;
        }
        set {
            if (mMode != value) {
                mMode = value;
                // Before Start the widgets are not cached, so the new mode is only stored and
                // Start applies it.
                if (mStarted) {
                    OnModeChange();
                }
            }
        }
    }

    EquipmentList equipmentList;
    bool mChecked;
    public bool Checked {
        get {
            return mChecked;
        }
        set {
            // Equipped rows ignore every assignment, which keeps ChooseAll from selecting them.
            if(!string.IsNullOrEmpty(model.gname) ){
				return;
			}
			if (value != mChecked) {
                mChecked = value;
                UpdateToggle();
            }
        }
    }

    bool mStarted;
    void Start() {
        mStarted = true;
        Transform tran = transform;
        // These lookups come before base.Start because it calls UpdateContent, whose override here
        // uses lbSetup.
        lbSetup = tran.Find<UILabel>("lbSetup");
        btnStreng = tran.Find<UIButton>("btnStreng");
        tgCheck = tran.Find<UIToggle>("Toggle");
		toggBack = tran.Find("Toggle/disable").gameObject;
        goBtnStreng = btnStreng.gameObject;
        goTgCheck = tgCheck.gameObject;
        base.Start();

        EventDelegate.Add(btnStreng.onClick, OnBtnClick);
        btnStreng.gameObject.SetActive(true);
        equipmentList = NGUITools.FindInParents<EquipmentList>(tran);
		if(string.IsNullOrEmpty(model.gname) ){
	        tgCheck.value = mChecked;
	        EventDelegate.Add(tgCheck.onChange, OnToggle);
		}
		else{
			tgCheck.value = false;
			tgCheck.enabled = false;
		}
        OnModeChange();
    }

    void OnModeChange() {
        goBtnStreng.SetActive(mode == Mode.Normal);
        goTgCheck.SetActive(mode == Mode.Check);
		toggBack.SetActive (!string.IsNullOrEmpty(model.gname));
    }

    void UpdateToggle() {
        tgCheck.value = mChecked;
    }
    void OnToggle() {
        // The toggle writes mChecked directly rather than through Checked, then lets the list
        // recount.
        mChecked = tgCheck.value;
        if (equipmentList != null) {
            equipmentList.OnItemToggle(this);
        }
    }

    EquipAdvance advance;
    void OnBtnClick() {
        // Creates a fresh advance view on every click.
        advance = Util.CreateView<EquipAdvance>();
        advance.idx = model.id;
        advance.equip = model;
    }

    public override void UpdateContent() {
        base.UpdateContent();
        if (!string.IsNullOrEmpty(model.gname)) {
            lbSetup.text = string.Format("[ffffff]装备于{0}[-]", model.gname);
            lbSetup.gameObject.SetActive(true);
        }
    }

}
