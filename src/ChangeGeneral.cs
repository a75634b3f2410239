/*
 * Popup for choosing a replacement general for a team slot. Open creates a single shared instance
 * if needed, passes the team array and slot index to its GeneralListView, and shows it. Start
 * wires the sort popup and buttons and restores the saved sort key. It then waits for the list
 * data to load before updating the general count and marking the view ready.
 */
using UnityEngine;
using System.Collections;

/**
 * 替换武将列表
 */
public class ChangeGeneral : PopupView
{
	public GeneralListView list;
	UILabel lbCount;
	Player player;
    UIPopupList popList;
    UIButton btnBack;

	public static ChangeGeneral instance;

	protected override string btn_close_path {
		get {
			return base.btn_close_path;
		}
	}

	IEnumerator Start()
	{
		player = Player.instance ();
		list = GetComponent<GeneralListView>();

        base.Start();

        btnBack = Util.Find<UIButton>(cacheTran, "Container/btnBack");

		Transform bottomTran = cacheTran.FindChild("Container/bottomPanel");
        popList = Util.Find<UIPopupList>(bottomTran, "liebiaoBottom/choose_Popup");
        lbCount = Util.Find<UILabel>(cacheTran, "Container/bottomPanel/liebiaoBottom/wujiang_label");

        // The saved key is set before the onChange handler is attached on the next lines, so
        // OnPopupListChange does not run for this restore.
        popList.value = player[Defines.PlayerPrefType.General_Sort_Key];

        EventDelegate.Add(popList.onChange, OnPopupListChange);
        EventDelegate.Add(btnBack.onClick, BackHandler);
		
		// The count is shown once now and again after loading, since the models may be empty until
		// data_loaded is set.
		UpdateCount ();

		while (!list.data_loaded)
		{
			yield return null;
		}
		
		UpdateCount ();

        _isReady = true;
	}

    /// <summary>
    /// Closing calls CloseAll, while the back button closes only this view and shows TeamPanel
    /// again.
    /// </summary>
    protected override void CloseHandler()
    {
        CloseAll();
    }

	void BackHandler()
	{
        Close(AnimatorType.None, null, true, 0.2f);

        if (TeamPanel.instance != null)
        {
            TeamPanel.instance.Show(AnimatorType.None, null, null, 0.2f);
        }
	}

    void OnPopupListChange()
    {
        string key = popList.value;
        Util.Find<UILabel>(popList.transform, "Label").text = key;
        // The chosen key is saved as a player preference so that the next Start restores it.
        player[Defines.PlayerPrefType.General_Sort_Key] = key; 
            
        SetSorter(key);
        list.Sort();
    }

    void SetSorter(string key)
    {
        list.sorter = GeneralModel.GetSorter(key);
    }
	
	void UpdateCount()
	{
		int count = 0;
		if (list != null)
		{
			count = list.models.Count;
		}
		// A null list counts as 0 generals, and the maximum comes from player.maxGen.
		lbCount.text = string.Format("武将数: {0} / {1}", count, player.maxGen);
	}

	public static ChangeGeneral Open(GeneralModel[] teamArray, int index)
    {
		if (instance == null)
        {
            instance = Util.CreateView<ChangeGeneral>();
        }

		GeneralListView list = instance.GetComponent<GeneralListView> ();
		list.teamArray = teamArray;
		list.teamIndex = index;

        instance.Show(AnimatorType.None, null, null, 0.2f);
        
		return instance;
	}	
}
