/*
 * Collects feature unlocks reported by the Player and plays a guide for each one in turn.
 * enableCheck subscribes to the player's level-up and unlock events, which append UnlockData
 * entries to unlock_list once the player's main guide is over. CheckAndShow selects entries, sorts
 * them, removes them from the list and passes them as a queue to ShowUnlockGuide, which runs one
 * guide coroutine per entry and waits for each to end. Most guides begin with ShowUnlockPanel and
 * then use polling loops that yield each frame until a panel is ready or closed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanvario;

public class UnlockChecker : MonoBehaviour
{
	
		/// <summary>
		/// ext depends on type: OnPlayerLevelUp passes the count of new spaces for BuildingSpace
		/// and a list of new buildings for Building, and HongBaoOpenGuide reads it as a
		/// MyHongBaoModel.
		/// </summary>
		public class UnlockData {

				public Player.LockType type;
				public object ext;

				public UnlockData (Player.LockType t, object e = null)
				{
						type = t;
						ext = e;
				}
		};

		private Player player;

		public static UnlockChecker instance;

		/// <summary>
		/// Pending unlocks; an entry stays here until a CheckAndShow run selects it.
		/// </summary>
		List<UnlockData> unlock_list = new List<UnlockData> ();

		/// <summary>
		/// True while ShowUnlockGuide runs; CheckAndShow exits at once while it is set.
		/// </summary>
		private bool mGuiding = false;
		private bool isCheckEnabled = false;
		/// <summary>
		/// Level config seen at the previous level-up or at enableCheck, compared with the new one
		/// to find newly allowed buildings.
		/// </summary>
		private LevelBuilds lastLevelCfg = null;

		void Awake ()
		{
				instance = this;
		}

		public int unlockCount { get { return unlock_list.Count; } }

		public bool isGuiding { get { return mGuiding; }}

		// Use this for initialization
		void Start ()
		{
				enableCheck ();
		}

		public void AddUnlock (Player.LockType type, object ext = null)
		{
				unlock_list.Add (new UnlockData (type, ext));
		}

		/// <summary>
		/// Yielding on the returned Coroutine waits only for the delay and selection; the guides
		/// run in a separate coroutine started inside CheckAndShow.
		/// </summary>
		public Coroutine StartCheckAndShow (Player.LockType[] types = null, float delay = 0)
		{
				return StartCoroutine (CheckAndShow (types, delay));
		}

		// delay 秒后执行检测解锁策略。(开始逐个显示解锁框)
		public IEnumerator CheckAndShow (Player.LockType[] types = null, float delay = 0)
		{
				if (delay > 0) {
						yield return new WaitForSeconds (delay);
				}

				// Exiting here leaves unlock_list untouched, so its entries wait for a later call.
				if (mGuiding) {
						yield break;
				}

				var unlock_prizes = new List<UnlockData> ();

				// For example, types {Building} selects only Building entries and leaves all
				// others in the list.
				if (types != null && types.Length > 0) {
						unlock_prizes = unlock_list.FindAll (d => System.Array.Exists (types, t => t == d.type));
				} else {
						unlock_prizes = new List<UnlockData> (unlock_list);
				}

				if (unlock_prizes.Count > 0) {
						
						// 排序
						unlock_prizes.Sort ((UnlockData x, UnlockData y) => {
								return (int)x.type - (int)y.type;
						});

						(from d in unlock_prizes select d).ToList ().ForEach (d => {
								// Entries leave the list before their guides start, so a later
								// call cannot show them again.
								unlock_list.Remove (d);
						});

						StartCoroutine (ShowUnlockGuide (new Queue<UnlockData> (unlock_prizes)));
				}
		}

		private IEnumerator ShowUnlockGuide (Queue<UnlockData> queue)
		{
				mGuiding = true;

				while (queue.Count > 0) {
						UnlockData data = queue.Dequeue ();
						// Types with no case here are dequeued and skipped without any guide.
						switch (data.type) {
						case Player.LockType.Fight_PvP:
								yield return StartCoroutine (pvpGuide (data));
								break;
						case Player.LockType.TeamLimit:
								yield return StartCoroutine (joinTeamGuide (data));
								break;
						case Player.LockType.Activity_Resource:
						case Player.LockType.Activity_Exp:
						case Player.LockType.Activity_Merge_Material:
						case Player.LockType.Acitvity_Normal:
								yield return StartCoroutine (activityGuide (data));
								break;
						case Player.LockType.Building:
						case Player.LockType.BuildingSpace:
								yield return StartCoroutine (ShowUnlockPanel (data));
								break;
						}
				}

				mGuiding = false;
		}

		/// <summary>
		/// on player level changed
		/// </summary>
		void OnPlayerLevelUp (int level, List<Building> newSpaces, string mapid)
		{
				if (player == null) {
						return;
				}

                Lanvario.LevelBuilds levelCfg = player.levelCfg;

                // Before the main guide ends nothing is queued, but lastLevelCfg is still updated
                // below, so the next comparison starts from the current level.
                if (player.HasOverGuide) {

						if (newSpaces.Count > 0) {
								AddUnlock (Player.LockType.BuildingSpace, newSpaces.Count);
						}
		
                        if (lastLevelCfg != null){
                            if (lastLevelCfg != levelCfg) {
                                // Except yields buildings in the new config but not the old one;
                                // old {A, B} and new {A, B, C} give [C].
                                var newBuildings = levelCfg.buildings.Except(lastLevelCfg.buildings).ToList();
                                if (newBuildings.Count > 0) {
                                    AddUnlock(Player.LockType.Building, newBuildings.Distinct().ToList());
                                }
                            }
                        }

                        // Waits 2 seconds before selecting and showing all pending unlocks.
                        StartCheckAndShow (null, 2);
                }

                lastLevelCfg = levelCfg;
		}

		void OnPlayerUnlock (Player.LockType unlockType)
		{
				if (player != null && player.HasOverGuide) {
						// GeneralMerge is never queued; its guide runs only through
						// StartMergeGuide.
						if (unlockType != Player.LockType.GeneralMerge) {
								AddUnlock (unlockType);
						}
				}
		}

		void OnPlayerUnreadChange (Player.UnreadMsgType type, int cnt)
		{
				if (type == Player.UnreadMsgType.ClanInvite) {
						if (cnt > 0) {
						}
				}
		}

		void enableCheck ()
		{
				player = Player.instance ();

				// Start and OnEnable both call this; isCheckEnabled stops a second subscription,
				// and a null player leaves it off until a later call finds one.
				if (player == null  || isCheckEnabled) {
						return;
				}

				lastLevelCfg = player.levelCfg;
				
				player.onLevelUp += OnPlayerLevelUp;
				player.onUnlock += OnPlayerUnlock;

				isCheckEnabled = true;
		}

		void disableCheck ()
		{
				if (player == null || !isCheckEnabled) {
						return;
				}
	
				player.onLevelUp -= OnPlayerLevelUp;
				player.onUnlock -= OnPlayerUnlock;

				isCheckEnabled = false;
		}

		void OnEnable ()
		{
				enableCheck ();
		}

		void OnDisable ()
		{
				disableCheck ();
		}

		void OnDestroy ()
		{
	
		}

		// =================================================== Guide impliment ============================ 

		public void StartMergeGuide ()
		{
				StartCoroutine (mergeGuide (null));
		}

		private IEnumerator activityGuide (UnlockData data)
		{
				// show unlock panel
				yield return StartCoroutine (ShowUnlockPanel (data));

				// show xiaoqian dialog & listen click for teach how to open activities & list
				GameObject go = NGUITools.AddChild (GameApplication.instance.gameObject, Resources.Load<GameObject> ("prefab2/guide/GuiderPanel"));
				GuiderPanel guider = go.GetComponent<GuiderPanel> ();
				guider.Show (View.AnimatorType.None);
		
				// show xiaoqian
				Texture2D texture = Resources.Load<Texture2D> ("UI/guide/guide_generals_02");
				StoryDialog dialog = StoryDialog.createDialog (null, go);
				dialog.Show (View.AnimatorType.None);
				dialog.mask.gameObject.SetActive (false);
				dialog.setPic (texture);
				// A type not listed leaves the dialog text empty.
				string unlockName = string.Empty;
				switch (data.type) {
				case Player.LockType.Acitvity_Normal:
						unlockName = "主公，您解锁了史实活动功能，快去看看。";
						break;
				case Player.LockType.Activity_Exp:
						unlockName = "主公，您解锁了经验活动功能，快去看看。";
						break;
				case Player.LockType.Activity_Merge_Material:
						unlockName = "主公，您解锁了神将之魂功能，快去看看。";
						break;
				case Player.LockType.Activity_Resource:
						unlockName = "主公，您解锁了资源活动功能，快去看看。";
						break;
				}

				dialog.setText (unlockName);
		
				// listen click
				yield return StartCoroutine (guider.ListenClick ());

				GameApplication app = GameApplication.instance;
		
				yield return app.SetController (ControllerId.Activity, false, true);

				// SetController starts the switch, but the guide still polls until the new
				// controller reports itself inited.
				while (!app.CurrentController.inited) {
						yield return null;
				}

				// wait panel ready
				guider.fullScreenWidget.gameObject.SetActive (true);
				ActivityPanel activityPanel = ActivityPanel.instance;
		
				while (!activityPanel.isReady) {
						yield return null;
				}

				// find activity item transform
				
				Transform tranGrid = activityPanel.Find ("FirstPanel/Scroll View/grid");

				Transform tranItem = null;
				ActivityPanel.WzNode wzNode = null;

				// Picks the grid item whose WzNode lockType matches the unlocked type.
				foreach (Transform child in tranGrid) {
			
						// check whether type match unlock data...
						wzNode = UIEventListener.Get (child.gameObject).parameter as ActivityPanel.WzNode;
						if (wzNode.lockType == data.type) {
								tranItem = child;
								break;
						}
				}
		
				if (tranItem != null) {

						Transform tranScrollView = tranGrid.parent;
						// Waits one frame after adding the centering component before centering on
						// the item.
						UICenterOnChild ct = tranScrollView.gameObject.AddComponent<UICenterOnChild> ();
						yield return null;
						ct.CenterOn (tranItem);

						yield return StartCoroutine (guider.moveCursorTo (tranItem));
						yield return StartCoroutine (guider.ListenClick ());
						ct.enabled = false;
				}

				// The guider is destroyed before OnClick is sent, so the activity opens without
				// the overlay above it.
				Object.Destroy (go);

				if (tranItem != null) {
						tranItem.gameObject.SendMessage ("OnClick");
				}
		}

		private IEnumerator pvpGuide (UnlockData data)
		{
				// show unlock panel
				yield return StartCoroutine (ShowUnlockPanel (data));

				GameObject go = NGUITools.AddChild (GameApplication.instance.gameObject, Resources.Load<GameObject> ("prefab2/guide/GuiderPanel"));
				GuiderPanel guider = go.GetComponent<GuiderPanel> ();
				guider.Show (View.AnimatorType.None);

				// show xiaoqian
                Texture2D texture = Resources.Load<Texture2D>("UI/guide/guide_generals_02");
				StoryDialog dialog = StoryDialog.createDialog (null, go);
				dialog.Show (View.AnimatorType.None);
				dialog.mask.gameObject.SetActive (false);
				dialog.setPic (texture);
				dialog.setText ("恭喜主公，决斗功能开启，去看看吧。");

				// listen mask click
				yield return StartCoroutine (guider.ListenClick ());
				dialog.Hide (View.AnimatorType.None);

				// point to bottom pvp
				BottomBar bottomBar = UIMain.instance.bottomBar;
				Transform pvpBtnTran = bottomBar.transform.FindChild ("buttons/4");
				yield return StartCoroutine (guider.moveCursorTo (pvpBtnTran));
				yield return StartCoroutine (guider.ListenClick ());

				guider.HideCursor ();
		
				// show pvp controller && show title dialog
				GameApplication app = GameApplication.instance;

				// The switch is not yielded on here; the loop below waits for the Rank controller
				// to be inited.
				app.SetController (ControllerId.Rank, false, true);

				while (!app.CurrentController.inited) {
						yield return null;
				}

				dialog.Show (View.AnimatorType.None);
				dialog.setText ("在决战里面可以挑战其他玩家，提升排名，还可以抢夺金币和木材。排名高还可以得到更多的奖励哦。");

				yield return StartCoroutine (guider.ListenClick ());
				Object.Destroy (go);
		}

		IEnumerator joinTeamGuide (UnlockData data)
		{
				yield return StartCoroutine (ShowUnlockPanel (data));

				UIMain uiMain = UIMain.instance;
				if (uiMain == null) {
						yield break;
				}

				Transform tranBtn = uiMain.Find ("Container/BtnPanel/TeamButton/btn");

				GuidePointer gp = GuidePointer.Create (
						                  tranBtn, GuidePointer.Direction.Left,
						                  "可以上阵更多武将了", Vector3.zero);

				// The guide continues only after the pointer on the team button has closed.
				while (gp.ViewState != View.State.Closed) {
						yield return null;
				}

				TeamPanel tp = TeamPanel.instance;
				if (tp != null) {

						while (!tp.isReady) {
								yield return null;
						}

						// Looks for the team slot showing the Add style to point at.
						Transform addBtn = tp.teamTran.Find (delegate(Transform btn) {
								return btn.GetComponent<TeamFaceItem> ().style == TeamFaceItem.Style.Add;
						});
			
						if (addBtn != null) {
								gp = GuidePointer.Create (
										addBtn, GuidePointer.Direction.Up,
										"点击添加武将", new Vector3 (0, 30f, 0));
						}
				}

				// The guide ends only when no popup views remain open.
				while (PopupView.ViewList.Count > 0) {
						yield return null;
				}
		}

		private IEnumerator HongBaoOpenGuide (UnlockData data)
		{
				HongBaoOpener opener = Util.CreateView<HongBaoOpener> ();
				opener.is_grab = true;
				opener.model = data.ext as MyHongBaoModel;
				opener.Show (View.AnimatorType.None);

				// A destroyed Unity object compares equal to null, so this ends once the opener is
				// destroyed.
				while (opener != null) {
						yield return null;
				}
		}

		private IEnumerator ShowClanInvite (UnlockData data)
		{
				ClanInvitationOpen v = ClanInvitationOpen.Open ();
				while (v != null) {
						yield return null;
				}
		}

		/// <summary>
		/// Shows the unlock panel for the entry, waits until its onClosed callback fires or the
		/// panel is destroyed, then waits 0.1 seconds and until no popup remains.
		/// </summary>
		IEnumerator ShowUnlockPanel (UnlockData data)
		{

				UnlockPanel unlockGuider = null;

				bool closed = false;
		
				unlockGuider = UnlockPanel.Create (data.type, data.ext);
				closed = false;
				unlockGuider.onClosed = delegate(bool isHide) {
						closed = true;
				};
				unlockGuider.Show (View.AnimatorType.None);

				while (!closed && unlockGuider != null) {
						yield return null;
				}

				yield return new WaitForSeconds (0.1f);

				while (PopupView.HasPopup) {
						yield return null;
				}
		}

		IEnumerator mergeGuide (UnlockData data = null)
		{
				if (data != null) {

						yield return StartCoroutine (ShowUnlockPanel (data));
				}

				GameObject go = NGUITools.AddChild (GameApplication.instance.gameObject, Resources.Load<GameObject> ("prefab2/guide/GuiderPanel"));
				GuiderPanel guider = go.GetComponent<GuiderPanel> ();
				guider.Show (View.AnimatorType.None);

				// show xiaoqian
				Texture2D texture = Resources.Load<Texture2D> ("UI/guide/guide_generals_02");
				StoryDialog dialog = StoryDialog.createDialog (null, go);
				dialog.Show (View.AnimatorType.None);
				dialog.mask.gameObject.SetActive (false);
				dialog.setPic (texture);
				dialog.setText ("恭喜主公，解锁了进阶功能，去看看吧。");

				// listen mask click
				yield return StartCoroutine (guider.ListenClick ());

				UIMain uiMain = UIMain.instance;

				// point to team btn

				Transform tranBtn = uiMain.Find ("Container/BtnPanel/TeamButton");
				yield return StartCoroutine (guider.moveCursorTo (tranBtn));
				yield return StartCoroutine (guider.ListenClick (false));
				guider.HideCursor ();

				dialog.Hide (View.AnimatorType.None);
 
				// show team panel
				TeamPanel teamPanel = uiMain.ShowTeamPanel ();

				while (!teamPanel.isReady) {
						yield return null;
				}

				// point to Evolution btn
				Transform btnEvo = teamPanel.Find ("Container/info/btnEvo");
				yield return StartCoroutine (guider.moveCursorTo (btnEvo));
				yield return StartCoroutine (guider.ListenClick ());

				// Clicks the evolution button for the player, then removes the guider overlay.
				ClickButton (btnEvo);
				Object.Destroy (go);

				while (PopupView.ViewList.Count > 0) {
						yield return null;
				}
		}

		/// <summary>
		/// Searches btn and its parents for a BoxCollider and sends OnClick to it; returns false
		/// when none is found.
		/// </summary>
		private bool ClickButton (Transform btn)
		{
				BoxCollider bd = NGUITools.FindInParents <BoxCollider> (btn);
				if (bd != null) {
						bd.SendMessage ("OnClick");
						return true;
				}
		
				return false;
		}


}
