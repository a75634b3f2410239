/*
 * Renders one reward or inventory cell from a DropItemModel and opens the matching detail view
 * when it is clicked. A static Create overload picks the prefab by item type, attaches the
 * component and assigns item. Unity then calls Start, which finds the child widgets and fills in
 * the name, count, picture and border from item, so item must be set before Start runs. Equipment
 * pictures load in a coroutine whose NetworkTexture is kept in a field so OnDestroy can dispose
 * it. The public flags are read only in Start or OnClick, so they take effect only if they are set
 * before those run.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;

/// <summary>
/// 掉落的道具物品信息
/// </summary>
public class DropItem : View {
	/// <summary>
	/// Data for this cell. Start and OnClick dereference it without a check, so it must be assigned
	/// first; Create does this.
	/// </summary>
	public DropItemModel item;

	private UISprite		spIcon;
	private UITexture		texPic;

	private UILabel 		lbName;			// 显示道具名字的Label
	private UILabel			lbNum;			// 显示道具数量的Label
	private UIWidget		mWidget;
	private UISprite		spBorder;		// 背景框

	/// <summary>
	/// Holds the last DropItem whose Awake ran; each new cell overwrites it.
	/// </summary>
	public static DropItem 	instance;
	/// <summary>
	/// Copied to the widget depth in Start only when it is greater than zero, so 0 keeps the
	/// prefab's depth.
	/// </summary>
	public int				depth = 0;
	public int labelSize = 18;
	/// <summary>
	/// When non-empty, getLabelText wraps the name in NGUI colour markup. For example, "ff0000"
	/// turns "Sword" into "[ff0000]Sword[-]".
	/// </summary>
	public string labelColor = string.Empty;//标签颜色
	
	
	//DropItem显示物品每个格子，下面几个值用于控制如何显示。

	//物品格子下面的文本框是否显示。	
	public bool				num_enabled = true;
	//物品格子下面的数量文字。
    public string numValue = string.Empty;
	/// <summary>
	/// When false, Start hides the name label instead of filling it.
	/// </summary>
	public bool name_enabled = true;
    //显示物品细节
    public bool Enable_Detail = true;
    //将武将兵种显示出来。
    public bool armyType_enabled = true;
	private NetworkTexture nt;

    /// <summary>
    /// 返回物品信息用于显示在格子下的文本框中
    /// </summary>
    /// <returns></returns>
    public string getLabelText(){
		// Equipment, equipment pieces, generals and general fragments show the model's own
		// dropName. Other types look up the shared description table by type, and a type missing
		// from that table leaves the text empty.
		string res = string.Empty;
        switch (item.type)
        {
            case GameItemType.Equip:
            case GameItemType.EquipPiece:
            case GameItemType.General:
            case GameItemType.GeneralFragment:
                res = string.Format("{0}", item.dropName);
                break;
		default:
				GameItemIntroduction gameItemIntro = null;
				if(Defines.item_desc.TryGetValue(item.type,out gameItemIntro)){
					res = gameItemIntro.name;
				}
                break;
		}
		if(!string.IsNullOrEmpty(labelColor)){
			res = string.Format("[{0}]{1}[-]", labelColor, res);
		}
		return res;
	}

	void Awake () {
		instance = this;
	}

    /// <summary>
    /// NGUI约定的函数。某个元素被点击后这个函数会被NGGUI引擎调用。
    /// </summary>
	void OnClick () {
        //物品不显示细节，直接返回。用于在准备战斗时
		if(!Enable_Detail){
			return;
		}
		// Checked in order: generals open the general panel, equipment opens its detail by eid,
		// VIP items get a VipDetail view holding the whole model, and every other type, pieces and
		// fragments included, falls through to ItemIntroduction.
		if(item.type == GameItemType.General){
			// 进入查看详细武将的界面
            GeneralDetailPanel.Open(item);
		}else if (item.type == GameItemType.Equip) {
            //装备的细节界面
			EquipmentDetail.Open( item.eid );

        }else if (item.type == GameItemType.VipDj) {
            //vip道具的细节界面
            VipDetail detail = Util.CreateView<VipDetail>("");
            detail.model = item;
        }
        else
        {
            //物品的细节界面
            ItemIntroduction.Show(item);
        }
	}
	
	void Start () {
        //背景框
		spBorder = Util.Find<UISprite>(transform,"border");
        //物品的图标
		spIcon = Find<UISprite>("border/icon");
        //物品的大图
		texPic = Find<UITexture>("border/pic");
		mWidget = GetComponent<UIWidget>();
        //物品名称
		lbName = FindLabel("Label");
        //显示数量
		lbNum = FindLabel("num");

		//设置物品名称
		if(name_enabled){
			lbName.text = getLabelText();
			lbName.fontSize = labelSize;
		}else{
			lbName.gameObject.SetActive(false);
		}
		
		// Generals get no count text. Otherwise, an empty numValue with a positive num shows "x"
		// and the count, so num 5 gives "x5". Any other case shows numValue as given, even when it
		// is empty.
		if(num_enabled){		// 大于0时显示数量
			if(item.type == GameItemType.General){

			}else{
				if(string.IsNullOrEmpty(numValue) && item.num > 0){
					lbNum.text = string.Format("x{0}", item.num);
					lbNum.gameObject.SetActive(true);
				}else{
					lbNum.text = numValue;
					lbNum.gameObject.SetActive(true);
				}
			}
		}else{
			lbNum.gameObject.SetActive(false);
		}
		
		//设置图片，道具的话，需要通过类型获取图片名称。
		if(item.type == GameItemType.General || item.type == GameItemType.GeneralFragment){
			GeneralHead head = Find<GeneralHead>("GeneralHead");
			head.rate = item.generalRate;
			head.grow = item.grow;
			head.pic = item.pic;
			head.armyType = item.armyType;
			// Only a false value is pushed, so the head otherwise keeps its own setting.
			if(!armyType_enabled)
				head.bArmyType_enabled = armyType_enabled;
			head.isFragment = item.type == GameItemType.GeneralFragment;
		}else if(item.type == GameItemType.Equip || item.type == GameItemType.EquipPiece){
			StartCoroutine(LoadPicTexture());
            //装备碎片显示不同的图标
            if (item.type == GameItemType.EquipPiece)
            {
                transform.FindChild("border/fragment").gameObject.SetActive(true);
            }
		}else{
			spIcon.spriteName = GameItemTools.getItemSpriteName(item.type);
			spIcon.gameObject.SetActive (true);
			// Subscribed only in the sprite-icon case, so OnWidgetChange resizes the icon only for
			// those cells.
			mWidget.onChange += OnWidgetChange;
		}
		
		switch (item.type) {
		case GameItemType.Equip:
            case GameItemType.EquipPiece:
			// Equipment borders follow grow, and a positive suite_id also lights the suite marker.
			spBorder.spriteName = EquipmentModel.GetBorderSpriteName(item.grow);
			if(item.suite_id > 0){
				spBorder.transform.FindChild("suite_light").gameObject.SetActive(true);
			}
			break;
		}
		if(depth > 0){
			mWidget.depth = depth;
		}
	}

	IEnumerator LoadPicTexture(){
		string url = item.pic;
		nt = new NetworkTexture(url);
		// The texture is assigned only after the download coroutine finishes; until then the
		// picture child stays as the prefab left it.
		yield return StartCoroutine(nt.Execture());
		texPic.mainTexture = nt.texture;
		texPic.gameObject.SetActive(true);
	}

	void OnWidgetChange (){
		if(spIcon.gameObject.activeSelf){
			// Keeps the icon two pixels narrower than the cell; a 100-wide widget gives a 98-wide
			// icon.
			spIcon.width = mWidget.width - 2;
		}
	}

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    void OnDestroy()
	{
        base.OnDestroy ();
		// nt stays null for every cell except equipment and equipment pieces, hence the check.
		if(nt != null){
			nt.Dispose();
		}

    }

    /// <summary>
    ///  创建一个掉落物品。
    /// </summary>
    /// <param name="parent">掉落物品的父节点。生成的物品挂载这个节点下。</param>
    /// <param name="model">掉落物品的数据。</param>
    /// <returns></returns>
    public static DropItem Create(GameObject parent,DropItemModel model,Vector2 size = default(Vector2),Vector2 offset = default(Vector2))
	{
		GameObject go = null;

		GameObject prefab = null;
		// Generals and general fragments need the prefab that contains the GeneralHead child that
		// Start looks up; everything else shares the generic prefab.
		switch (model.type)
        {
            //武将的确定比较特殊。其他返回通用 DropItem预制。
        case GameItemType.General:
		case GameItemType.GeneralFragment:
			prefab = Resources.Load<GameObject>("prefab2/fb/DropItemGeneral"); 
			break;
		default :
			prefab = Resources.Load<GameObject>("prefab2/fb/DropItem"); 
			break;
		}

		go = NGUITools.AddChild(parent,prefab);
		// A zero vector means "keep the prefab size" or "no offset", so an explicit (0,0) cannot
		// be requested.
		if(size != default(Vector2)) {
			go.GetComponent<UIWidget>().SetDimensions((int)size.x,(int)size.y);
		}
		
		if(offset != default(Vector2)) {
			Transform tran1 = go.transform;
			Vector3 pos1 = tran1.localPosition;
			pos1+=(Vector3)offset;
			tran1.localPosition = pos1;
		}
		// AddMissingComponent reuses a DropItem already on the prefab or adds one. item is set
		// here, before Start runs.
		DropItem drop =  (DropItem)NGUITools.AddMissingComponent<DropItem>(go);
		drop.item = model;
		
		return drop;
	}

    /// <summary>
    /// 创建一个物品或者武将。
    /// </summary>
    /// <param name="container">物品或者武将挂载到这个下面。</param>
    /// <param name="prop">物品或者武将的数据模型。</param>
    /// <returns></returns>
    public static DropItem Create(GameObject container, PropModel prop, Vector2 size = default(Vector2), Vector2 offset = default(Vector2))
	{
		// Wraps the PropModel in a DropItemModel and goes through the main overload.
		DropItemModel model = new DropItemModel(prop);
		return Create(container,model,size,offset);
	}

    /// <summary>
    /// 创建一个武将的道具。
    /// </summary>
    /// <param name="container">创建的武将道具挂载到这个下面。</param>
    /// <param name="gen">武将信息。</param>
    /// <returns></returns>
    public static DropItem Create(GameObject container, BaseGeneralModel gen, Vector2 size = default(Vector2), Vector2 offset = default(Vector2))
	{
		// Wraps the general in a DropItemModel and goes through the main overload.
		DropItemModel model = new DropItemModel(gen);
		return Create(container,model,size,offset);
	}
}
