/*
 * Lets the player type a gift code and redeem it. Awake wires the input's change event to keep a
 * copy of the text and the button to SendDuihuanID. The code goes to doGift, and the server's
 * package name and prize list are passed to GetLiBao, which opens to show them; on failure, the
 * server's error text appears in the tips label. The redeem button is disabled while a request is
 * pending, so it can't be sent twice.
 */
using UnityEngine;
using System.Collections.Generic;

public class DuihuanLiBao:View
{
	public static DuihuanLiBao instance;
	
	private UIInput input;
	private UIButton duihuan;
	private GameObject looksPanel;
	private GameObject looksGrid;
	private GameObject lookItem;
	
	private bool mInput;
	private string inputValue = string.Empty;
	private bool lookBool;
	
	void Start()
	{
		OpenLooksPanel();
	}
	
	void Awake()
	{
		input = Find<UIInput>("Sprite/Input");
		duihuan = Find<UIButton>("Sprite/Button");
		EventDelegate.Add(input.onChange,OnInput);
		EventDelegate.Add(duihuan.onClick,SendDuihuanID);
		
		// The prize grid and item prefab live on the parent object, not under this view.
		looksPanel = base.gameObject.transform.parent.gameObject;
		looksGrid  = Find("grid", looksPanel.transform).gameObject; 
		lookItem = Resources.Load("prefab2/common/LibaoItem") as GameObject;
	}
	
	private void CloseSelf()
	{
		Close(AnimatorType.None);
	}
	
	private void CloseFingerBoard()
	{
		string text = input.value;
		if(text != string.Empty)
		{
			Player.instance().note = text;
			mInput = false;
		}
		input.RemoveFocus();
	}
	
	private void OnInput()
	{
		// Hides any earlier error as soon as the text changes. inputValue is what SendDuihuanID
		// sends, not input.value read at click time.
		Find("Sprite/tips").gameObject.SetActive(false);
		this.inputValue = input.value;
	}
	
	private void SendDuihuanID()
	{
		// Disabled before the empty check, so each return path below must enable it again.
		duihuan.isEnabled = false;
		if (string.IsNullOrEmpty(inputValue))
		{
			MessageBox.alert("请输入兑换码", 1f, null);
			duihuan.isEnabled = true;
			return;
		}
		
		SimpleJson.JsonObject param = new SimpleJson.JsonObject();
		param.Add("code", inputValue);
		NetworkManager.request("player.playerHandler.doGift", param,
				delegate(PomeloResponse cb) {
			// Skips the reply if this view was destroyed before the server answered.
			if(this == null)
			{
				return;	
			}
			if(cb.isOk())
			{
				Find("Sprite/tips").gameObject.SetActive(false);
				List<DropItemModel> itemList = new List<DropItemModel>();
				
				SimpleJson.JsonObject data = cb.getData();
				string name = data["name"].ToString();
				// Each prize entry becomes a DropItemModel. GetLiBao's static name and list are
				// set before Open so the popup can read them.
				List<object> prizelist = (List<object>)data["prize"];
				
				foreach(var item in prizelist)
				{
					SimpleJson.JsonObject rewardItem = (SimpleJson.JsonObject)(item);
					
					DropItemModel model = new DropItemModel(rewardItem);
					itemList.Add(model);
				}
				
				GetLiBao.LBname = name;
				GetLiBao.list = itemList;
				GetLiBao.Open();
				
			}else
			{
				// Shows the server's own error text in the tips label.
				this.Find<UILabel>("Sprite/tips").text = cb.getErr();
				Find("Sprite/tips").gameObject.SetActive(true);
			}
			// Runs after both success and failure, so the button is usable again after any reply.
			duihuan.isEnabled = true;
		});
	}
	
	private void OpenLooksPanel()
	{
		
	}
	
	
	
	private void AddItems(LibaoItem item,int num)
	{
		var effectgrid = NGUITools.AddChild(looksGrid.gameObject, lookItem);
		effectgrid.gameObject.name = num.ToString();
		string url = item.pic;
		
		// 读图片
		NetworkResourceLoader.Instance.GetResource(url, (Texture2D tex) =>
		{
			if( this == null) 
			{
				return;	
			}
			effectgrid.GetComponent<UITexture>().mainTexture = tex;
			Find("Panel", effectgrid.transform).gameObject.SetActive(true);
		}, true);
		
		var panelGrid = Find("Panel/Grid", effectgrid.transform).gameObject;
		
		UISprite UiSprite = effectgrid.GetComponent<UISprite>();
		if(item.models.Count == 0)
		{
			return;	
		}
		
		// item的布局
		foreach(var model in item.models)
		{
			var dropItem = DropItem.Create(panelGrid, model, Vector2.zero, Vector2.zero);
			if (model.type == GameItemType.General) {
					dropItem.Find<UIWidget>("GeneralHead").depth = 20;
			} 			else {
				dropItem.Find<UIWidget>("icon").depth = 31;
				dropItem.Find<UIWidget>("num").depth = 32;
				dropItem.Find<UIWidget>("border").depth = 30;
				dropItem.Find<UIWidget>("border/icon").depth = 31;
				dropItem.Find<UIWidget>("border/pic").depth = 32;
				dropItem.Find<UIWidget>("backborder").depth = 29;
			}
			dropItem.Find<UIWidget>("Label").depth = 30;
		}
		
		if(item.models.Count < 5)
		{
			return;
		}
		
		Find("left", effectgrid.transform).gameObject.SetActive(true);
		Find("Panel", effectgrid.transform).gameObject.AddComponent<UIScrollView>();
		
		foreach(Transform trans in panelGrid.transform)
		{
			trans.gameObject.AddComponent<UIDragScrollView>();
			BoxCollider boxCollider = trans.gameObject.AddComponent<BoxCollider>();
			boxCollider.size = new Vector3(82, 82, 0);
		}
	}
	
	private void HideLookPanel()
	{
		looksPanel.SetActive(false);
	}
}
