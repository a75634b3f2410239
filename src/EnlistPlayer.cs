/*
 * Plays the recruit animation for one general. Play creates the view off-screen and calls DoPlay,
 * which stores the recruit type and general before Start runs, shows the view and starts doPlay.
 * Start, itself a coroutine, downloads the general's large portrait, waits, then loads and
 * instantiates the 3D scene and hooks its step callback. doPlay waits for that scene before
 * syncing sounds and triggering the camera animation. OnDestroy frees the 3D scene and the
 * downloaded texture.
 */
using System.Collections;
using UnityEngine;

public class EnlistPlayer : View {
  private GameObject mEnlist3d;
  private Enlist3DCtrl elCtrl;
  private GameObject mGeneralEnlist; // 主界面
  private BollType mBollType;
  [System.NonSerialized]
  private GeneralModel mGeneral;
  private GameObject mLoading;
  private GameObject mSkip; //跳过按钮
  private NetworkTexture mNetworkTexture;

  public enum BollType {
    Blue = 0,       //普通招兵
    Red,            //高级招兵
    Ten             //招兵十连抽
  };

  private IEnumerator Start() {
    mLoading = Find("loading", null).gameObject;
    mSkip = Find("skip", null).gameObject;
    mGeneralEnlist = Find("GeneralEnlist", null).gameObject;
    EnlistGeneralDetail enlistDetail = mGeneralEnlist.GetComponent<EnlistGeneralDetail>();
    mLoading.SetActive(true); //loading
    // load image
    mNetworkTexture = new NetworkTexture(GeneralTextureManager.getUri(this.mGeneral, "big"));
    // Waits until the download finishes before its texture is assigned.
    yield return StartCoroutine(mNetworkTexture.Execture());
    enlistDetail.Find<UITexture>("pic", null).mainTexture = mNetworkTexture.texture;

    yield return new WaitForSeconds(0.5f);

    ResourceRequest req = Resources.LoadAsync<GameObject>("prefab2/shop/Enlist3D");
    yield return req;

    mEnlist3d = Instantiate(req.asset) as GameObject;
    mEnlist3d.SetActive(true);
    // 提示武将剪影显示在3dUI之上
    mEnlist3d.transform.FindChild("EnlistCamera").camera.depth = 1;
    
    elCtrl = mEnlist3d.GetComponent<Enlist3DCtrl>();
    elCtrl.onStep = OnPlayStep;
    enlistDetail.general = this.mGeneral;

    mLoading.SetActive(false);
    
    Transform tran3d = mEnlist3d.transform;
    // Ten gets no background effect here.
    if (mBollType == BollType.Blue)
    {
      // 背景特效
      tran3d.FindChild("haikei/haikei_N").gameObject.SetActive(true);
    }
    else if (mBollType == BollType.Red)
    {
      // 背景特效
      tran3d.FindChild("haikei/haikei_S").gameObject.SetActive(true);
    }
    // back button
    UIButton btnClose = mGeneralEnlist.transform.FindChild("Container/title/back/Sprite/btnClose").GetComponent<UIButton>();
    EventDelegate.Add(btnClose.onClick,new EventDelegate.Callback(this.DestroySelf));
  }
  /// <summary>
  /// 完毕销毁
  /// </summary>
  void DestroySelf()
  {
    this.Close(AnimatorType.None,null,true);
  }

  /// <summary>
  /// Only step 1 from the 3D controller has an effect, which is to reveal the detail panel.
  /// </summary>
  private void OnPlayStep(int step) {
    switch (step) {
      case 1:
        mGeneralEnlist.SetActive(true);
        break;
    }
  }

  public void DoPlay(BollType type, GeneralModel gen) {
    this.mBollType = type;
    this.mGeneral = gen;
    this.Show();
    StartCoroutine(doPlay());
  }

  private IEnumerator doPlay()
  {
    // Polls once per frame, because Start creates the scene only after its loads complete.
    while (mEnlist3d == null)
      yield return null;

    // Only the haikei_S effect sounds, including those on inactive children, follow the global
    // sound setting.
    AudioSource[] sounds = mEnlist3d.transform.FindChild("haikei/haikei_S").GetComponentsInChildren<AudioSource>(true);
    foreach(AudioSource s in sounds)
    {
      s.enabled = SoundManager.playSound;
    }

    mEnlist3d.SetActive(true);
    mEnlist3d.transform.FindChild("EnlistCamera").GetComponent<Animator>().SetInteger("play", 1);
  }

  public void DoPlay(GeneralModel[] generals) {
  }

  protected override void OnDestroy() {
    base.OnDestroy();
    if (mEnlist3d != null) {
      Destroy(mEnlist3d);
    }
    if(mNetworkTexture !=null)
    {
      mNetworkTexture.Dispose();
    }
  }

  /// <summary>
  /// 创建招兵处理UI
  /// </summary>
  public static EnlistPlayer Create() {
    var prefab = Resources.Load<GameObject>("prefab2/enlist/EnlistPlayer");
    var go = NGUITools.AddChild(GameApplication.instance.gameObject, prefab);
    go.transform.localPosition = new Vector3(2000,0,0);
    return go.GetComponent<EnlistPlayer>();
  }

  public static EnlistPlayer Play(BollType type, GeneralModel general) {
    EnlistPlayer ep = EnlistPlayer.Create();
    ep.DoPlay(type, general);
    return ep;
  }
}
