/*
 * Popup that lets the player spend genExpPk items on one general, one or ten at a time, and
 * animates the level progress bar for the result. Open creates the view and calls CreatePanel,
 * whose server reply fills the labels and seeds the shared state maxLevel, genExpPk, currentLevel
 * and expProess. Button clicks go through ChooseBtn to PlayAnimator or TenAnimator, which check
 * the level cap and stock, send a stronger request, tween the bar across every level gained, then
 * move that state forward. On close after at least one success, the last returned model is copied
 * into the general passed in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GeneralQianghua : PopupView {

    //子物体图片获取
    private UITexture pic;
    //btn
    private GameObject btn;
    private GameObject tenBtn;
    private GameObject close;
    private GameObject continueBtn;
	//loading
	private GameObject loading;
	//bottom
	private GameObject bottom;
	//back
	private GameObject tankuang;

    //强化需要的武魂
    public List<GeneralModel> upList = new List<GeneralModel>();

    public TeamPanel teampanel;
    private bool cgHeight = true;
    //归属武将数据
    private GeneralModel orgGeneral;
    //结果数据
    private GeneralModel latestGeneral;

    //武将数据
    private GeneralModel model;
    //需求武魂个数
    private int needExp = -1;
    /// <summary>
    /// Placeholder only; CreatePanel overwrites it with the server's maxLevel, and the level-cap
    /// checks read model.maxLevel directly.
    /// </summary>
    private int maxLevel = 20;
    //新的武将数据
    private Dictionary<int, GeneralModel> newListModel = new Dictionary<int, GeneralModel>();

	private Player player;	
	//进度条
	private TweenProgress progress;
	private UIProgressBar bar;
	private UILabel progressLabel;
	
    private View opener;
    private GeneralModel nextModel;
	/// <summary>
	/// Client-side item count, seeded from the info reply, lowered by 1 or 10 after each successful
	/// request, and raised by the shop callback when the player buys more.
	/// </summary>
	private int genExpPk;
	/// <summary>
	/// Bar fraction (0 to 1) where the next tween starts; always the levelUpProgress of the newest
	/// model.
	/// </summary>
	private float expProess;
	/// <summary>
	/// Level before the next request; the returned level minus this gives how many levels the bar
	/// must sweep through.
	/// </summary>
	private int currentLevel;
	private GeneralModel newModel;
	/// <summary>
	/// Becomes true after any successful request; CloseHandler skips the write-back and TeamPanel
	/// refresh while it is false.
	/// </summary>
	private bool bQianghua = false;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null whenever no panel exists.
	/// </summary>
	public static GeneralQianghua instance = null;
	
	/// <summary>
	/// The two flash effects are scene objects outside this view; OnlyFlash replaces them and
	/// DestroyFlash removes them when the panel is destroyed.
	/// </summary>
	private GameObject f_qianghua_back;
	private GameObject f_qianghua_front;
	

    // Use this for initialization
    void Start() {
        // Start runs after Awake, so player is already set when onChange is subscribed below;
        // OnDestroy removes that subscription.
        base.Start();
		// The tween and the bar sit on the same object, so every tween step changes bar.value and
		// fires OnProgressChange.
		progress = this.Find<TweenProgress>("Container/bottom/bottom/back/wuhun/back");
		bar = this.Find<UIProgressBar>("Container/bottom/bottom/back/wuhun/back");
		progressLabel = FindLabel("Label", bar.transform);
		EventDelegate.Add(bar.onChange, OnProgressChange);

        player.onChange += OnPlayerChange;
		_isReady = true;
    }
	
	/// <summary>
	/// Floors rather than rounds, e.g. a value of 0.456 shows "45%" and 0.999 shows "99%".
	/// </summary>
	void OnProgressChange(){
		progressLabel.text = string.Format("{0}%", Mathf.FloorToInt(bar.value * 100));
	}

    protected override void Awake() {
        base.Awake();
        instance = this;
        player = Player.instance();

        // The team list arrives in a callback; the Unity null check skips it if the view was
        // destroyed before the reply.
        player.getTeam((list) => {
            if (this == null)
                return;
            upList = new List<GeneralModel>(list);
        }, false);

		bottom = Find("Container/bottom/bottom").gameObject;
        pic = this.Find<UITexture>("Container/pic/pic");
		
        btn = Find("back/Container/oneBtn", bottom.transform).gameObject;
		UIEventListener.Get(btn).onClick += this.ChooseBtn;

        tenBtn = Find("back/Container/TenBtn",bottom.transform).gameObject;
        UIEventListener.Get(tenBtn).onClick += this.ChooseBtn;

        loading = Find("loading", pic.transform).gameObject;
        // Stays visible until the general's texture arrives in CreatePanel.
        loading.SetActive(true);
    }

    protected override void CloseHandler() {
        base.CloseHandler();

		// The base close logic has already run; everything below applies only if at least one
		// request succeeded.
		if(bQianghua==false) return;
        if (orgGeneral != null && this.latestGeneral != null) {
            this.orgGeneral.UpdateData(latestGeneral);
        }
		// Closing and reopening TeamPanel only when it exists makes it rebuild from the updated
		// data.
		if(TeamPanel.instance!=null)
		{
			TeamPanel.CloseIfExist();
			TeamPanel.Open(View.AnimatorType.None);
		}
    }

    /// <summary>
    /// This overload is the only place orgGeneral is set, so opening by id alone leaves nothing for
    /// CloseHandler to update.
    /// </summary>
    public void CreatePanel(GeneralModel gen) {
        orgGeneral = gen;
        this.CreatePanel(gen.id);
    }

    public void CreatePanel(int idx, Dictionary<int, GeneralModel> list = null) {
        string route = "player.generalHandler.info";
        SimpleJson.JsonObject message = new SimpleJson.JsonObject();
        message.Add("gid", idx);
        // The callback can come after the view is destroyed; both a failed reply and a destroyed
        // view stop here.
        NetworkManager.request(route, message, (PomeloResponse obj) => {
            if (obj.isOk() == false || this == null) {
                return;
            }
            SimpleJson.JsonObject data = obj.getData();
            this.model = new GeneralModel(data, Player.instance(), true);
            this.Find<UILabel>("back/name", this.bottom.transform).text = model.colorNameTwo;
			this.Find<UISprite>("back/rate", this.bottom.transform).spriteName = model.starSpriteName;
			this.Find<UILabel>("back/power/num", this.bottom.transform).text = this.model.power.ToString();
			this.Find<UILabel>("back/level/num", this.bottom.transform).text = model.level.ToString();
			this.Find<UILabel>("back/ExpPk/num",this.bottom.transform).text = this.model.expPk.ToString();
			// These cached values, not model, are what the buttons later compare and update.
			this.maxLevel = this.model.maxLevel;
			this.genExpPk = this.model.expPk;
			this.currentLevel = this.model.level;
			this.Find<UILabel>("back/wuhun/back/Label",bottom.transform).text=string.Format("{0}%",Mathf.FloorToInt(model.levelUpProgress*100));
			this.expProess = this.model.levelUpProgress;
             //模型数据
             GeneralTextureManager.getTexture(this.model, "png", (Texture2D tex) => {
                 if (this != null) {
                     if (this == null || tex == null) {
                         return;
                     }
					 loading.SetActive(false);
                     this.Find<UITexture>("Container/pic/pic").mainTexture = tex;
                 }
             }); 
        });
    }

    //按钮的调用
    void ChooseBtn(GameObject s)
    {
        // Both buttons share this handler, so the branch depends on each button object's name in
        // the prefab; "close" does nothing here.
        switch (s.name)
        {
            case "oneBtn":
				StartCoroutine(PlayAnimator());
                break;
            case "TenBtn":
				// Started by its name string, unlike PlayAnimator, which is started from the
				// enumerator.
				StartCoroutine("TenAnimator");
                break;
            case "close":
                break;
        }
    }
	
	IEnumerator PlayAnimator()
	{
		// Needs model from the CreatePanel reply; at the cap it alerts and sends nothing.
		if(currentLevel==model.maxLevel)
		{
			MessageBox.alert("武将已达到最高等级",1f);
			yield break;
		}
		// With no items the shop opens instead. The callback adds the bought amount to the number
		// in the label, e.g. label "0" and AddCnt 5 gives label "5" and genExpPk 5; the label must
		// hold a plain integer for Convert.ToInt32.
		if(genExpPk==0)
		{
			MessageBox.ChangeToShop("经验丹","经验丹","genExpPk",(cw)=>{
	if(cw!=null&&cw.AddCnt>0)
	{
		int tempInt= System.Convert.ToInt32(this.Find<UILabel>("back/ExpPk/num",bottom.transform).text);
		this.Find<UILabel>("back/ExpPk/num",bottom.transform).text=(tempInt+cw.AddCnt).ToString();
		genExpPk=tempInt+cw.AddCnt;
	}
				});
			yield break;
		}
		// Both buttons stay disabled until the reply is handled, so a second request cannot start
		// in the meantime.
		btn.GetComponent<UIButton>().isEnabled=false;
		tenBtn.GetComponent<UIButton>().isEnabled=false;
		string route = "player.generalHandler.stronger";
		SimpleJson.JsonObject message = new SimpleJson.JsonObject();
        message.Add("gid", model.id);
		// No callback is passed; the coroutine polls IsDone once per frame and then reads the
		// response.
		PomeloRequest ret = NetworkManager.request(route, message, null);
		while(!ret.IsDone){
			yield return null;
		}
		PomeloResponse cb = ret.response;
		if(cb.isOk())
		{
			// Runs as its own coroutine, so the effect plays alongside the bar animation.
			StartCoroutine(OnlyFlash());
			bQianghua = true;
			SimpleJson.JsonObject obj = cb.getData();
			SimpleJson.JsonObject json = (SimpleJson.JsonObject)obj["ginfo"];
			GeneralModel thisModel = new GeneralModel(json,Player.instance(),true);
			this.latestGeneral = thisModel;
			
            // The label drops by one at once, but genExpPk itself is lowered only after the
            // animation.
            this.Find<UILabel>("back/ExpPk/num", this.bottom.transform).text = (genExpPk - 1).ToString();
			int upgrade = thisModel.level - currentLevel;
			// No level gained: one 0.5s tween from the old fraction to the new one.
			if(upgrade < 1){
				
				this.Find<UILabel>("back/wuhun/back/Label",bottom.transform).text=string.Format("{0}%",Mathf.FloorToInt(thisModel.levelUpProgress*100));
				progress.duration = 0.5f;
				progress.from = expProess;
				progress.to = thisModel.levelUpProgress;
				progress.PlayForward();
				yield return new WaitForSeconds(0.5f);
			}else if(upgrade==1){
				progress.duration = 0.5f;
				progress.from = expProess;
				progress.to = 1f;
				progress.PlayForward();
				yield return new WaitForSeconds(0.5f);
				progress.duration = 0.5f;
				progress.from = 0;
				progress.to = thisModel.levelUpProgress;
				progress.PlayForward();

			}else if(upgrade>1){
				
			this.Find<UILabel>("back/wuhun/back/Label",bottom.transform).text=string.Format("{0}%",Mathf.FloorToInt(thisModel.levelUpProgress*100));
				progress.duration = 0.35f;
				progress.from = expProess;
				progress.to = 1f;
				progress.PlayForward();
				yield return new WaitForSeconds(0.35f);
				for(int i=0; i<upgrade-1; i++){
					progress.duration = 0.35f;
					progress.from = 0;
					progress.to = 1;
					progress.PlayForward();
					yield return new WaitForSeconds(0.35f);
				}
				progress.duration = 0.45f;
				progress.from = 0;
				progress.to = thisModel.levelUpProgress;
				progress.PlayForward();
			}
			// The last tween is not awaited, so the buttons come back while it is still running.
			btn.GetComponent<UIButton>().isEnabled = true;
			tenBtn.GetComponent<UIButton>().isEnabled = true;
			this.Find<UISprite>("back/rate", this.bottom.transform).spriteName = thisModel.starSpriteName;
			this.Find<UILabel>("back/power/num", this.bottom.transform).text = thisModel.power.ToString();
			this.Find<UILabel>("back/level/num", this.bottom.transform).text = thisModel.level.ToString();
			// Moving this state forward makes the next request animate from where this one ended.
			expProess = thisModel.levelUpProgress;
			this.genExpPk -=1;
			currentLevel = thisModel.level;
		}else
		{
			MessageBox.alert(cb.getErr(),1f);
			btn.GetComponent<UIButton>().isEnabled=true;
			tenBtn.GetComponent<UIButton>().isEnabled=true;
		}
	}
    /// <summary>
    /// Mirrors PlayAnimator, but sends cnt 10, needs at least 10 items and subtracts 10 afterwards.
    /// </summary>
    IEnumerator TenAnimator()
    {
        if (currentLevel == model.maxLevel)
        {
            MessageBox.alert("武将已达到最高等级", 1f);
            yield break;
        }
		// With 9 or fewer items the shop opens and no request is sent.
		if(genExpPk<10)
		{
			MessageBox.ChangeToShop("经验丹","经验丹","genExpPk",(cw)=>{
	if(cw!=null&&cw.AddCnt>0)
	{
		int tempInt= System.Convert.ToInt32(this.Find<UILabel>("back/ExpPk/num",bottom.transform).text);
		this.Find<UILabel>("back/ExpPk/num",bottom.transform).text=(tempInt+cw.AddCnt).ToString();
		genExpPk=tempInt+cw.AddCnt;
	}
				});
			yield break;
		}
        this.tenBtn.GetComponent<UIButton>().isEnabled = false;
        this.btn.GetComponent<UIButton>().isEnabled = false;
        string route = "player.generalHandler.stronger";
        SimpleJson.JsonObject message = new SimpleJson.JsonObject();
        message.Add("gid", model.id);
        message.Add("cnt", 10);
        PomeloRequest ret = NetworkManager.request(route, message, null);
        while (!ret.IsDone)
        {
            yield return null;
        }
        PomeloResponse cb = ret.response;
        if (cb.isOk()) {
			bQianghua = true;
			
            StartCoroutine(OnlyFlash());
            SimpleJson.JsonObject obj = cb.getData();
            SimpleJson.JsonObject json = (SimpleJson.JsonObject)obj["ginfo"];
            GeneralModel thisModel = new GeneralModel(json, Player.instance(), true);
            this.latestGeneral = thisModel;
           
            this.Find<UILabel>("back/ExpPk/num", this.bottom.transform).text = (genExpPk - 10).ToString();
            // As in PlayAnimator, the bar branch is chosen from the number of levels gained.
            int upgrade = thisModel.level - currentLevel;
			Debug.LogError("thisModel.levelUpProgress : "+thisModel.levelUpProgress);
			if(upgrade < 1){
				
				this.Find<UILabel>("back/wuhun/back/Label",bottom.transform).text=string.Format("{0}%",Mathf.FloorToInt(thisModel.levelUpProgress*100));
				progress.duration = 0.5f;
				progress.from = expProess;
				progress.to = thisModel.levelUpProgress;
				progress.PlayForward();
				yield return new WaitForSeconds(0.5f);
			}else if(upgrade==1){
				progress.duration = 0.5f;
				progress.from = expProess;
				progress.to = 1f;
				progress.PlayForward();
				yield return new WaitForSeconds(0.5f);
				progress.duration = 0.5f;
				progress.from = 0;
				progress.to = thisModel.levelUpProgress;
				progress.PlayForward();

			}else if(upgrade>1){
				
				
			this.Find<UILabel>("back/wuhun/back/Label",bottom.transform).text=string.Format("{0}%",Mathf.FloorToInt(thisModel.levelUpProgress*100));
				// Same shape as the single step, but with 0.4s for the first fill and 0.25s per
				// full sweep, so many levels go by faster.
				progress.duration = 0.4f;
				progress.from = expProess;
				progress.to = 1f;
				progress.PlayForward();
				yield return new WaitForSeconds(0.4f);
				for(int i=0; i<upgrade-1; i++){
					progress.duration = 0.25f;
					progress.from = 0;
					progress.to = 1;
					progress.PlayForward();
					yield return new WaitForSeconds(0.25f);
				}
				

				progress.duration = 0.45f;
				progress.from = 0;
				progress.to = thisModel.levelUpProgress;
				progress.PlayForward();
				
			}

            this.Find<UISprite>("back/rate", this.bottom.transform).spriteName = thisModel.starSpriteName;
            this.Find<UILabel>("back/power/num", this.bottom.transform).text = thisModel.power.ToString();
            this.Find<UILabel>("back/level/num", this.bottom.transform).text = thisModel.level.ToString();
            expProess = thisModel.levelUpProgress;
            this.genExpPk -= 10;
            currentLevel = thisModel.level;
            // Here the buttons are enabled after the cached state is updated, unlike PlayAnimator.
            this.tenBtn.GetComponent<UIButton>().isEnabled = true;
            this.btn.GetComponent<UIButton>().isEnabled = true;
        } else
        {
            MessageBox.alert(cb.getErr(), 1f);
			this.tenBtn.GetComponent<UIButton>().isEnabled = true;
			this.btn.GetComponent<UIButton>().isEnabled = true;
        }
    }
	
	void OnPlayerChange(string key , object val){
		// Only a "soul" change refreshes the three counts; other keys are ignored.
		if(key == "soul"){
			this.Find<UILabel>("Container/bottom/bottom/green/num").text = player.greenSoulCount.ToString();
			this.Find<UILabel>("Container/bottom/bottom/blue/num").text = player.blueSoulCount.ToString();
			this.Find<UILabel>("Container/bottom/bottom/purple/num").text = player.purpleSoulCount.ToString();
		}
	}
		
    //回调
    void OnChangeValue(string key, object value) {
        Debug.LogError("type: " + key + " / " + value);
    }

    #region 数据处理
    private void Clear()
    {
        if (this.upList != null)
        {
            this.upList.Clear();
        }
        if (newListModel.Count > 0)
        {
            newListModel.Clear();
        }
    }

    /// <summary>
    /// Clears the static handle and unsubscribes before base cleanup, so later player changes
    /// cannot reach a destroyed panel.
    /// </summary>
    protected override void OnDestroy() {
        instance = null;
        player.onChange -= OnPlayerChange;
        DestroyFlash();
        base.OnDestroy();
    }
	
	/// <summary>
	/// The back effect is replaced at once; the front effect comes 0.8s later, so repeated clicks
	/// replace each effect rather than stacking them.
	/// </summary>
	IEnumerator OnlyFlash(){
		
        if (f_qianghua_back != null)
        {
            GameObject.Destroy(f_qianghua_back);
        }
		GameObject.Destroy(f_qianghua_back);
		GameObject prefab_b = Resources.Load("prefab2/flash/f_qianghua_back") as GameObject;
		// Placed at fixed world coordinates, not under this view's transform.
		this.f_qianghua_back = GameObject.Instantiate(prefab_b,new Vector3(9.8f,-20,0),Quaternion.identity) as GameObject;
		f_qianghua_back.transform.localScale = new Vector3(0.7f,0.7f,0.7f);
		yield return new WaitForSeconds(0.8f);
		
        if (f_qianghua_front != null)
        {
            GameObject.Destroy(f_qianghua_front);
        }
		Debug.Log(f_qianghua_front);
		GameObject prefab_f = Resources.Load("prefab2/flash/f_qianghua_front") as GameObject;
		this.f_qianghua_front  = GameObject.Instantiate(prefab_f,new Vector3(10f,-20f,0),Quaternion.identity) as GameObject;
		f_qianghua_front.transform.localScale = new Vector3(1f,1f,1f);
	    // Every particle material gets render queue 5000, so it draws after materials with lower
	    // queues.
	    ParticleRenderer [] materials  =	f_qianghua_front.GetComponentsInChildren<ParticleRenderer>();
		foreach(var m in materials){
			foreach(var m1 in m.materials){
				m1.renderQueue = 5000;
			}
		}
	}
	
	void DestroyFlash(){
        if (f_qianghua_back != null)
        {
            GameObject.Destroy(f_qianghua_back);
        }
		if(f_qianghua_front!=null)
		{
			GameObject.Destroy(f_qianghua_front);
		}
	}

    /// <summary>
    /// Builds the view, starts the info request and shows it; the labels fill in only when the
    /// reply arrives.
    /// </summary>
    public static GeneralQianghua Open(GeneralModel model) {
        GeneralQianghua panel = Util.CreateView<GeneralQianghua>(string.Empty);
        panel.CreatePanel(model);
        panel.Show(View.AnimatorType.None);
        return panel;
    }
	
    #endregion
}
