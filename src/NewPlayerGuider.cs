/*
 * Runs the first-run tutorial as a chain of Unity coroutines. Start steps through a fixed sequence
 * of scripted battles, story dialogs and guided UI walkthroughs, and skips any stage whose
 * threshold player.guideStep has already passed; each stage also records finer sub-steps in that
 * same field. All stages share one guide panel built by initGuideObject, which holds a highlight
 * cursor, a full-screen click catcher, a slide pointer and two dialogs. A stage pauses for a tap
 * through WaitClick, which clears mScreenClicked and waits for ScreenListenerClickHandler to set
 * it again. RequestStartWar stores the server reply in mFightData, and LoadFightData reads it when
 * the next battle config is loaded, so each story stage must run before its battle.
 */
using SimpleJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class NewPlayerGuider : MonoBehaviour {
    /// <summary>
    /// GameApplication found on the same GameObject in Awake; every controller switch and battle
    /// start goes through it, and its CurrentCtrlId is polled to detect when a battle has returned
    /// to the chapter screen.
    /// </summary>
    private GameApplication app;

    /// <summary>
    /// Its guideStep is the stored progress value that Start compares against each stage threshold
    /// and that UpdateStep overwrites.
    /// </summary>
    private Player player;

    /// <summary>
    /// Holds the drag hint currently on screen. ShowArmyDragTips destroys an earlier one before
    /// adding a new one, so repeated wrong drags never stack hints, and each hint also destroys
    /// itself after 2 seconds.
    /// </summary>
    private GameObject mDragTip;

    /// <summary>
    /// NGUI panel created in initGuideObject at depth 25 that parents the cursor, click catcher,
    /// slide pointer and small dialog. GetEquipment raises its depth to 50, and Start destroys it
    /// when the tutorial ends.
    /// </summary>
    private UIPanel guidePanel;

    /// <summary>
    /// Highlight frame with "border" and "finger" children, moved by both moveCursor overloads.
    /// While it is active, ScreenListenerClickHandler counts only taps on its border.
    /// listenScreenClick hides it after each accepted tap.
    /// </summary>
    private GameObject cursor;

    private GameObject finger;

    private GameObject moveSprite;

    private GameObject angle;

    /// <summary>
    /// Small portrait dialog used by PlayDialog and by direct setText calls. initGuideObject turns
    /// on encoding for its label so inline tags such as [ff0000]...[-] render as colors.
    /// </summary>
    private StoryDialog dialog;

    /// <summary>
    /// Draws a drag hint from an army to a target through the battle camera. Point is called before
    /// each GuideDragArmyToTarget and Hide after it returns.
    /// </summary>
    private SlidePointer slidePointer;

    /// <summary>
    /// Width and height in UI units that the cursor takes when it frames a battle head in War4 and
    /// War5. It converts implicitly to a Vector3 with z = 0, which is why those calls resolve to
    /// the Transform overload of moveCursor.
    /// </summary>
    private static Vector2 GeneralHeadSize = new Vector2(120f, 150f);

    /// <summary>
    /// Cache filled by getTexture, so each portrait resource is loaded from Resources once per
    /// guider instance.
    /// </summary>
    private Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Camera that renders this object's layer, found in Awake. War2 projects battle positions into
    /// it.
    /// </summary>
    private Camera ui_camera;

    /// <summary>
    /// Handshake flag: listenScreenClick clears it and then waits, and ScreenListenerClickHandler
    /// sets it.
    /// </summary>
    private bool mScreenClicked;

    /// <summary>
    /// Full-screen widget at depth 10 inside the guide panel. While active it sits over the game UI
    /// and routes taps to ScreenListenerClickHandler. BlockScreen, listenScreenClick and PlayDialog
    /// switch it on and off.
    /// </summary>
    private GameObject screenClickListener;

    /// <summary>
    /// Full-scene story player built on an FbStoryPlayer object in initGuideObject. PlayStoryDialog
    /// and SetNickName use it, and its skip button feeds the same click handler.
    /// </summary>
    private StoryDialog storyDialog;

    /// <summary>
    /// Data from the last successful "player.warHandler.start" reply. It stays null until a request
    /// succeeds, so War1, which runs before any request, loads its config unchanged.
    /// </summary>
    private JsonObject mFightData;

    /// <summary>
    /// Caches the UI camera, application and player before the Start coroutine first reads them.
    /// </summary>
    private void Awake() {
        this.ui_camera = NGUITools.FindCameraForLayer(base.gameObject.layer);
        this.app = base.GetComponent<GameApplication>();
        this.player = Player.instance();
    }

    /// <summary>
    /// Writes straight into player.guideStep without comparing against the current value, so the
    /// last write wins. Sub-steps such as 203 or 501 stay below the next stage threshold, so a run
    /// that stops mid-stage repeats that stage from its start.
    /// </summary>
    private void UpdateStep(int step) {
        this.player.guideStep = step;
    }

    /// <summary>
    /// Unity runs this IEnumerator Start as a coroutine. Each stage runs only while guideStep is
    /// below its threshold and then writes that threshold. For example, a player saved at 260
    /// (inside Story1_5) skips War1 (260 ≥ 100), SetNickName (≥ 200) and Story1/War2 (≥ 250), then
    /// replays Story1_5 from its beginning because 260 &lt; 300.
    /// </summary>
    private IEnumerator Start() {
        this.initGuideObject();
        // These globals are switched off for the whole guide and set back at the end of Start,
        // where story auto-play and team-join-on-init are turned on again.
        Defines.isPlayerAiApply = false;
        FbPanel.checkAutoPlayStory = false;
        if (this.player.guideStep < 100) {
            yield return StartCoroutine(War1());
            UpdateStep(100);
        }
        // The chapter controller is entered here even when the first battle was skipped, because
        // the stages after it read FbPanel.instance.
        yield return this.app.SetController(ControllerId.Fb);
        if (this.player.guideStep < 200) {
            yield return StartCoroutine(SetNickName());
            UpdateStep(200);
        }
        if (this.player.guideStep < 250) {
            yield return StartCoroutine(Story1());
            yield return StartCoroutine(War2());
            UpdateStep(250);
        }
        if (this.player.guideStep < 300) {
            yield return StartCoroutine(Story1_5());
            UpdateStep(300);
        }
        yield return this.app.SetController(ControllerId.Fb, false);
        if (this.player.guideStep < 400) {
            yield return StartCoroutine(Story2());
            yield return StartCoroutine(this.War3());
            UpdateStep(400);
        }
        if (this.player.guideStep < 500) {
            yield return StartCoroutine(this.Story3());
            yield return StartCoroutine(War4());
            UpdateStep(500);
        }
        if (this.player.guideStep < 600) {
            // 501 is written right after entering the city screen; because it is below 600, a
            // player who quits during BuildCity re-enters the city and redoes the whole building
            // stage.
            yield return this.app.SetController(ControllerId.CityHome, true);
            UpdateStep(501);
            yield return StartCoroutine(this.BuildCity());
            UpdateStep(600);
        }
        // BuildCity leaves the city controller active, and Story4 needs the chapter panel, so
        // control returns to the chapter screen here when needed.
        if (this.app.CurrentCtrlId != ControllerId.Fb) {
            yield return app.SetController(ControllerId.Fb);
        }
        if (this.player.guideStep < 700) {
            yield return StartCoroutine(Story4());
            yield return StartCoroutine(War5());
            UpdateStep(700);
        }
        // No threshold is written here: ChooseGeneral writes 800 itself once the server call for
        // the chosen general has finished.
        if (this.player.guideStep < 800) {
            yield return StartCoroutine(ChooseGeneral());
        }
        if (this.player.guideStep < 900) {
            yield return StartCoroutine(JoinTeam());
            UpdateStep(900);
        }
        if (this.player.guideStep < 1000) {
            yield return StartCoroutine(GetEquipment());
        }
        // GetEquipment writes 1000 when it completes; this line guarantees the stored value ends
        // at 1000 on every path through the last stages, so a later launch skips every stage.
        if (this.player.guideStep != 1000) {
            UpdateStep(1000);
        }
        FbPanel.checkAutoPlayStory = true;
        BattleMain.TeamJoinBattleOnInit = true;
        Defines.isPlayerAiApply = false;
        // Destroying the guide panel also removes every guide object parented to it in
        // initGuideObject.
        NGUITools.Destroy(guidePanel.gameObject);
    }
    private IEnumerator TheStoryEnd()
    {
        yield return null;
    }
    /// <summary>
    /// Teaches rewards and the experience item. It enters the chapter screen, optionally walks the
    /// player through claiming a chapter reward, then opens the team view and the enhancement view
    /// to use the item. Progress sub-steps run from 901 to 913, then 1000.
    /// </summary>
    private IEnumerator GetEquipment()
    {
        // The click catcher stays up while panels load, so stray taps cannot reach the chapter
        // screen underneath.
        BlockScreen(true);
        if (app.CurrentCtrlId != ControllerId.Fb)
        {
            yield return app.SetController(ControllerId.Fb);
        }
        UpdateStep(901);
        FbPanel fbPanel = null;
        // FbPanel.instance is only set once the controller has built the panel, so it is polled
        // once per frame.
        do
        {
            fbPanel = FbPanel.instance;
            yield return null;
        }
        while (fbPanel == null);
        UpdateStep(902);
        yield return fbPanel.ShowChapter(0);
        UpdateStep(903);
        while (!fbPanel.isInfoReady)
        {
            yield return null;
        }
        UpdateStep(904);
        FbPanel.FbNodeDetail node = fbPanel.currFbDetail;
        this.dialog.Show();
        this.dialog.setPic(this.getTexture("xiaoqian"));
        // Only a prize_state of 1 leads into the reward-claim walkthrough; any other value goes
        // straight on to the experience-item text.
        if (node.prize_state == 1) {
            this.dialog.setText("主公之前战胜张角，平定了黄巾之乱。[ff0000]获得了一些奖励[-]，快去领取吧。");
            Transform tran_box = fbPanel.Find("Panel/title/box", null);
            yield return StartCoroutine(this.moveCursor(this.cursor, tran_box, default(Vector3)));
            yield return WaitClick(false);
            UpdateStep(905);
            // The guided tap was taken by the click catcher, so the guide fires the chest's
            // OnClick itself. With RequireReceiver, Unity logs an error if nothing on that object
            // handles OnClick.
            tran_box.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
            FbReward fbReward = null;
            do {
                fbReward = FbReward.instance;
            }
            while (fbReward == null);
            UpdateStep(906);
            Transform tran_get = fbReward.Find("Container/btnPrize", null);
            yield return StartCoroutine(this.moveCursor(this.cursor, tran_get, default(Vector3)));
            yield return WaitClick(false);
            UpdateStep(907);
            tran_get.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
            // Leaves the reward result on screen for 2 seconds before the guide closes the reward
            // view itself.
            yield return new WaitForSeconds(2f);
            fbReward.Close();
            UpdateStep(908);
        }
        dialog.setText("呀！有[ff0000]经验丹[-]啊！这可是好东西。主公，快用上！");
        yield return WaitClick(false);
        UpdateStep(909);
        yield return app.SetController(ControllerId.Team);
        TeamView teamPanel = TeamView.instance;
        // TeamView.instance is read once after the controller switch, and the loop waits for that
        // view to report ready before its buttons are looked up.
        while (!teamPanel.isReady) {
            yield return null;
        }
        UpdateStep(910);
        yield return new WaitForSeconds(.5f);
        Transform tran_btn = teamPanel.info.Find("btnQh");
        yield return StartCoroutine(this.moveCursor(this.cursor, tran_btn, default(Vector3)));
        yield return WaitClick(false);
        UpdateStep(911);
        tran_btn.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
        this.dialog.Hide();
        if (GeneralQianghua.instance == null) {
            yield return null;
        }
        GeneralQianghua qh = GeneralQianghua.instance;
        while (!qh.isReady) {
            yield return null;
        }
        // Raising the guide panel to depth 50 keeps the cursor and click catcher drawn above the
        // enhancement view's panels.
        this.guidePanel.transform.GetComponent<UIPanel>().depth = 50;
        Transform oneBtn = qh.Find("Container/bottom/bottom/back/Container/oneBtn", null);
        yield return StartCoroutine(this.moveCursor(this.cursor, oneBtn, default(Vector3)));
        yield return WaitClick(false);
        UpdateStep(912);
        oneBtn.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
        yield return new WaitForSeconds(1f);
        this.dialog.Show();
        this.dialog.setText("一口气升到了7级，经验丹果然是厉害！主公，我们快去打场战斗试试效果吧。");
        yield return this.WaitClick(false);
        UpdateStep(913);
        dialog.Hide();
        // The final step and ChapterToShow = 1 are set before returning to the chapter controller,
        // so the chapter screen opens on chapter index 1 once the guide ends.
        UpdateStep(1000);
        FbPanel.ChapterToShow = 1;
        yield return this.app.SetController(ControllerId.Fb);
    }
    /// <summary>
    /// Guides placing a general into an empty team slot, recording 801 to 807. When the team has no
    /// empty slot, it only shows and hides the dialog and records 807.
    /// </summary>
    private IEnumerator JoinTeam()
    {
        BlockScreen();
        yield return this.app.SetController(ControllerId.Team);
        UpdateStep(801);
        TeamView teamPanel = TeamView.instance;
        while (!teamPanel.isReady) {
            yield return null;
        }
        UpdateStep(802);
        // Picks the first team slot whose TeamFaceItem style is Add; null means there is no empty
        // slot.
        Transform addBtn = teamPanel.teamTran.Find(delegate(Transform btn)
        {
            return btn.GetComponent<TeamFaceItem>().style == TeamFaceItem.Style.Add;
        });
        dialog.Show();
        dialog.IsShowMask = false;
        if (addBtn != null)
        {
            dialog.setPic(getTexture("xiaoqiao"));
            dialog.setLeft();
            dialog.setText("点击『[ff0000]添加武将[-]』");
            yield return StartCoroutine(moveCursor(cursor, addBtn, default(Vector3)));
            yield return StartCoroutine(listenScreenClick());
            UpdateStep(803);
            cursor.SetActive(false);
            // The slot's index is passed to ShowUpGenerals so the general picked in the list fills
            // that slot.
            int idx = teamPanel.teamTran.IndexOf(addBtn);
            teamPanel.ShowUpGenerals(idx);
            ChangeGeneral changeGeneral = null;
            // The instance is captured once it appears, and the loop keeps yielding until it
            // reports ready; the null check comes first, so isReady is never read on a missing
            // view.
            while (changeGeneral == null || !changeGeneral.isReady)
            {
                if (changeGeneral == null)
                {
                    changeGeneral = ChangeGeneral.instance;
                }
                yield return null;
            }
            UpdateStep(804);
            GeneralListView generalListView = changeGeneral.GetComponent<GeneralListView>();
            GeneralListItem it =  null;
            // If the list has no first item and GetItem throws, the coroutine ends here with the
            // dialog still shown and no further step written; Start then records 900 and moves on.
            try
            {
                it = generalListView.GetItem(0);
            }
            catch (Exception)
            {
                yield break;
            }
            Transform upBtn = it.transform.FindChild("up_button");
            dialog.setText("点击『[ff0000]上阵[-]』");
            yield return StartCoroutine(moveCursor(cursor, upBtn, default(Vector3)));
            yield return WaitClick(false);
            UpdateStep(805);
            // The guide calls UpGeneral directly after the tap instead of forwarding the click to
            // the button.
            it.UpGeneral();
            dialog.setText("恭喜主公！武将已经上阵！\n随时可以出战了！");
            yield return WaitClick(false);
            UpdateStep(806);
        }
        dialog.Hide();
        UpdateStep(807);
    }
    /// <summary>
    /// Plays the departure story, opens the general chooser, reports the choice to the server, then
    /// plays a recruitment story addressed to the chosen general by name.
    /// </summary>
    private IEnumerator ChooseGeneral()
    {
        List<DialogSection> dialogs = new List<DialogSection>();
        dialogs.Add(new DialogSection("甄姬", "[000000]没想到张角刚死。又出来一个董卓，真不知道这乱世什么时候才到头。[-]", getTexture("xiaoqian2")));
        dialogs.Add(new DialogSection("少女小乔", string.Format("[000000]{0}大人，我等前来向您请辞。我欲前往江夏，随我姐姐一同讨伐董卓。[-]", player.name), getTexture("xiaoqiao2")));
        dialogs.Add(new DialogSection("少年许褚", "[000000]前日接到幼年好友夏侯兄弟来信，言许昌曹孟德乃当世枭雄，我正欲前往相助。[-]", getTexture("xuchu2")));
        dialogs.Add(new DialogSection("少年马超", "[000000]家父乃西凉太守马腾，此时正在集结兵马，讨伐董贼。我理应前往相助。[-]", getTexture("machao2")));
        dialogs.Add(new DialogSection("少女小乔", string.Format("[000000]大人，这段时日多亏您的照料，本想多留些时日，只是乱世来临，不得不离去，还望大人见谅。[-]", player.name), getTexture("xiaoqiao2")));
        dialogs.Add(new DialogSection("...", "[000000]三人离去[-]", null));
        dialogs.Add(new DialogSection("甄姬", "[000000]哎呀！三位将军都走了，这可怎么办啊？主公无论如何都要想办法留一个下来啊！还愣着干嘛啊？还不快去追！[-]", getTexture("xiaoqian2")));
        yield return StartCoroutine(PlayStoryDialog(dialogs));

        UpdateStep(701);
        // The click catcher is raised while the chooser prefab is created and dropped right after,
        // so the chooser's own buttons receive taps.
        BlockScreen();
        GuiderChooseGeneral choose = OpenChooseGeneral();
        BlockScreen(false);
        // Polls the chooser every 0.5 seconds until it reports a choice.
        while (!choose.hasChoose)
        {
            yield return new WaitForSeconds(0.5f);
        }
        UpdateStep(702);
        GeneralModel chooseModel = choose.chooseModel;
        // Sends the chosen general's typeId to "player.generalHandler.initGen". The reply is only
        // awaited, not checked, so step 800 is written whatever the server answered.
        PomeloRequest req = NetworkManager.instance.Request("player.generalHandler.initGen", new JsonObject
        {
            {
                "gid",
                chooseModel.typeId
            }
        }, null);
        while (!req.IsDone)
        {
            yield return null;
        }
        UpdateStep(800);
        string generalName = chooseModel.name;
        Texture2D generalTexture = null;
        // Only type ids 1019, 1020 and 1021 get a portrait; any other id leaves generalTexture
        // null, and the general's lines in the story below then carry no picture.
        switch (chooseModel.typeId)
        {
            case 1019:
                generalTexture = getTexture("xiaoqiao2");
                break;
            case 1020:
                generalTexture = getTexture("machao2");
                break;
            case 1021:
                generalTexture = getTexture("xuchu2");
                break;
        }
        dialogs = new List<DialogSection>();
        dialogs.Add(new DialogSection("我", string.Format("[000000]{0}将军请留步！[-]", generalName), null));
        dialogs.Add(new DialogSection(generalName, string.Format("[000000]原来是{0}大人", player.name), generalTexture));
        dialogs.Add(new DialogSection("我", string.Format("[000000]{0}将军，如今天下大乱，黎民百姓苦不堪言！\n某虽不才，却也要为天下苍生尽一份力！\n还请将军助我一臂之力！[-]", generalName), null));
        dialogs.Add(new DialogSection(generalName, "[000000]大人。。。[-]", generalTexture));
        dialogs.Add(new DialogSection(generalName, "[000000]大人既然看的起在下，\n愿效犬马之劳！[-]", generalTexture));
        dialogs.Add(new DialogSection("我", "[000000]得将军一人，胜过千军万马！！！[-]", null));
        dialogs.Add(new DialogSection(generalName, "[000000]参见主公！[-]", generalTexture));
        dialogs.Add(new DialogSection("甄姬", string.Format("[000000]恭喜主公获得{0}将军。快安排上阵吧。[-]", generalName), getTexture("xiaoqian2")));
        yield return StartCoroutine(PlayStoryDialog(dialogs));
    }
    /// <summary>
    /// Instantiates the chooser prefab under the guide panel and returns its GuiderChooseGeneral
    /// component. The local name hides the guidePanel field, which is reached through
    /// this.guidePanel.
    /// </summary>
    private GuiderChooseGeneral OpenChooseGeneral()
    {
        GameObject guidePanel = NGUITools.AddChild(this.guidePanel.gameObject, Resources.Load<GameObject>("prefab2/guide/Guide_Panel"));
        return guidePanel.GetComponent<GuiderChooseGeneral>();
    }
    /// <summary>
    /// Walks the player through the city screen. It plays the story, explains buildings, guides
    /// building a shop and a sawmill on empty lots, guides a paid fast upgrade of the main
    /// building, then plays the dialog that leads into the next battle. Sub-steps run from 502 to
    /// 526.
    /// </summary>
    private IEnumerator BuildCity()
    {
        this.BlockScreen();
        HomeController homeController = CityController.instance.homeController;
        // The city's world camera is the "Camera" child of the home controller's parent;
        // MoveCameraToBuildCenter pans it, and getRelatePosition projects from it.
        Camera camera = homeController.transform.parent.FindChild("Camera").camera;
        List<DialogSection> list = new List<DialogSection>();
        list.Add(new DialogSection(string.Empty, "[000000]在大家的努力下，终于消灭了张梁。但是大家还是来晚了一步，城主已经惨遭张梁的毒手[-]", null));
        list.Add(new DialogSection("百姓", "[000000]城主大人死了？那我们怎么办啊！[-]", this.getTexture("cunmin2")));
        list.Add(new DialogSection("少女小乔", "[000000]城主死了，百姓们又要过上颠沛流离的日子了。这个乱世当中，没有强者的保护，百姓是无法活下去的。[-]", this.getTexture("xiaoqiao2")));
        list.Add(new DialogSection("少年许褚", string.Format("[000000]我观{0}大人有人君之象，不如{0}大人就帮帮城中百姓，保护好这座城吧。[-]", this.player.name), this.getTexture("xuchu2")));
        list.Add(new DialogSection("我", "[000000]这怎么可以呢！[-]", null));
        list.Add(new DialogSection("百姓", string.Format("[000000]{0}大人，请您一定要救救我们啊！没人保护，我们只能等死啊！[-]", this.player.name), this.getTexture("cunmin2")));
        list.Add(new DialogSection("我", string.Format("[000000]这样。。。好！我{0}从今日起，便保护大家不受任何伤害。想要伤害城中百姓，除非踏过我的尸体！！[-]", this.player.name), null));
        list.Add(new DialogSection("甄姬", "[000000]主公，之前张梁在城中大肆破坏，将许多建筑全部摧毁了。现在我们接手了这座城市，城市的建设发展也是重中之重啊。[-]", this.getTexture("xiaoqian2")));
        yield return this.StartCoroutine(this.PlayStoryDialog(list));
        this.UpdateStep(502);
        yield return this.StartCoroutine(this.PlayDialog(new List<NewPlayerGuider.DialogSection>
        {
            new NewPlayerGuider.DialogSection("甄姬", "在张梁的破坏下，现在只剩下主城跟农田了。", this.getTexture("xiaoqian")),
            new NewPlayerGuider.DialogSection("甄姬", "[ff0000]主城[-]是一个城市的中心，升级主城还可以提高将领们的兵力哦。", this.getTexture("xiaoqian")),
            new NewPlayerGuider.DialogSection("甄姬", "[ff0000]农田[-]是生产粮草的地方，每次出征都会消耗粮草。", this.getTexture("xiaoqian")),
            new NewPlayerGuider.DialogSection("甄姬", "光有主城和农田是不够的，升级建造都需要花费大量金币木材。", this.getTexture("xiaoqian")),
            new NewPlayerGuider.DialogSection("甄姬", "我们需要先建造[ff0000]商店[-]和[ff0000]伐木场[-]，之前攻打黄巾军获得了不少资源，刚好派上用场。", this.getTexture("xiaoqian"))
        }, false));
        this.UpdateStep(503);
        BuildingController buildingController = null;
        Transform transform = null;
        Building building = null;
        yield return new WaitForSeconds(0.5f);
        // Each building type in this order is guided only when the player does not own one yet, so
        // a resumed run builds only what is missing.
        BuildTypes[] buildOrder = new BuildTypes[]
        {
            BuildTypes.SHOP,
            BuildTypes.SAWMILL
        };
        // j counts sub-steps across both buildings, four per guided building. If both are built,
        // the shop records 504 to 507 and the sawmill 508 to 511. If the shop already exists, the
        // sawmill uses 504 to 507.
        int j = 0;
        for (int i = 0; i < buildOrder.Length; i++)
        {
            BuildTypes buildTypes = buildOrder[i];
            if (this.player.getBuildByType(buildTypes) == null)
            {
                // The new building goes onto a SPACE lot; with no such lot the type is passed over
                // silently.
                building = this.player.getBuildByType(BuildTypes.SPACE);
                if (building != null)
                {
                    buildingController = homeController.getBuldingController(building.id);
                    transform = buildingController.transform;
                    BuildingTemplate template = BuildingTemplate.getTemplate(buildTypes);
                    this.dialog.Show();
                    this.dialog.setText(string.Format("旁边有一块空地，\n赶紧[ff0000]建造[-]{0}吧！", template.name));
                    this.dialog.setPic(this.getTexture("xiaoqian"));
                    this.dialog.setLeft();
                    // The camera target is the lot's local x shifted 130 units left, with the
                    // lot's y and z = 0, so the lot sits to one side of the dialog.
                    Vector3 camPos = new Vector3(transform.localPosition.x - 130f, transform.localPosition.y);
                    yield return StartCoroutine(MoveCameraToBuildCenter(camera, camPos));
                    Vector3 cursorPos;
                    Vector2 cursorSize;
                    // The out values give the lot's on-screen position and size in the cursor's UI
                    // space and feed the position-and-size overload of moveCursor.
                    getRelatePosition(this.ui_camera, camera, transform, cursor.transform, out cursorPos, out cursorSize);
                    yield return StartCoroutine(moveCursor(cursor, cursorPos, cursorSize));
                    yield return WaitClick(false);
                    UpdateStep(504 + j++);
                    buildingController.SelectedBuilding();
                    CityUIPanel.instance.showBuildList(buildingController);
                    // The 0.4-second wait lets the build list fill before its items are searched.
                    yield return new WaitForSeconds(0.4f);
                    // Finds the list entry whose template type matches the building being taught.
                    // When none matches, the rest of this building's guidance is passed over.
                    GameObject go = BuildPanel.instance.items.Find((GameObject item) => item.GetComponent<BuildingTemplateItem>().buildingTemplate.type == buildTypes);
                    if (go != null)
                    {
                        yield return StartCoroutine(moveCursor(cursor, go.transform, default(Vector3)));
                        dialog.setText("选择要[ff0000]建造的建筑[-].");
                        yield return WaitClick(false);
                        UpdateStep(504 + j++);
                        // Invokes the entry's NGUI onClick delegate directly, since the tap itself
                        // went to the click catcher.
                        UIEventListener.Get(go).onClick.Invoke(go);
                        dialog.setText(string.Format("{0}建造中。。。", template.name));
                        // Polls the lot's building record each frame until it reports completion.
                        while (!building.isCompleted())
                        {
                            yield return null;
                        }
                        UpdateStep(504 + j++);
                        dialog.setText("点击[ff0000]完成[-]建造吧!");
                        yield return WaitClick(false);
                        UpdateStep(504 + j++);
                        homeController.OnBulidingTap(buildingController.gameObject);
                        yield return new WaitForSeconds(1f);
                    }
                }
            }
        }
        // The upgrade walkthrough runs only when a HOME building exists, has a controller, and is
        // in the Normal state; step 526 is still written whenever a HOME building exists.
        building = this.player.getBuildByType(BuildTypes.HOME);
        if (building != null)
        {
            buildingController = homeController.getBuldingController(building.id);
            if (buildingController != null && buildingController.dataSource.state == Building.State.Normal)
            {
                this.dialog.Show();
                this.dialog.setPic(this.getTexture("xiaoqian"));
                this.dialog.setText("之前战斗我们截获了一些元宝，可以使用元宝完成[ff0000]快速升级[-]哦。");
                yield return WaitClick(false);
                this.UpdateStep(520);
                transform = buildingController.transform;
                yield return StartCoroutine(MoveCameraToBuildCenter(camera, transform.localPosition));
                Vector3 cursorPos;
                Vector2 cursorSize;
                getRelatePosition(this.ui_camera, camera, transform, cursor.transform, out cursorPos, out cursorSize);
                yield return StartCoroutine(moveCursor(cursor, cursorPos, cursorSize));
                yield return WaitClick(false);
                this.UpdateStep(521);
                this.dialog.Hide();
                buildingController.SelectedBuilding();
                CityUIPanel.instance.showBuildingMenu(buildingController);
                // Waits one fixed update so the building menu exists before it is found by its
                // global name and its third grid item is highlighted.
                yield return new WaitForFixedUpdate();
                Transform tran_upgrade = GameObject.Find("BuildingMenu").transform.FindChild("Grid/Item3");
                yield return StartCoroutine(this.moveCursor(this.cursor, tran_upgrade, default(Vector3)));
                yield return WaitClick(false);
                this.UpdateStep(522);
                CityUIPanel.instance.hideBuildingMenu();
                BuildingUpgradePanel buildingUpdatePanel = CityUIPanel.instance.showBuildingUpgrade();
                yield return StartCoroutine(moveCursor(cursor, buildingUpdatePanel.Find("need/fastBtn/Background", null), default(Vector3)));
                yield return WaitClick(false);
                this.UpdateStep(523);
                // FastFinish may return null; the confirm-button steps 524 and 525 are then passed
                // over, and only the dialog is hidden.
                FastUpgrade fastUpgrade = buildingUpdatePanel.FastFinish(null);
                if (fastUpgrade != null)
                {
                    Transform btn = fastUpgrade.Find("Button", null);
                    yield return StartCoroutine(moveCursor(cursor, btn, default(Vector3)));
                    yield return WaitClick(false);
                    UpdateStep(524);
                    EventDelegate.Execute(btn.GetComponent<UIButton>().onClick);
                    // After the confirm click, the building state is polled once a second until it
                    // returns to Normal.
                    while (building.state != Building.State.Normal)
                    {
                        yield return new WaitForSeconds(1f);
                    }
                    dialog.Show();
                    dialog.setText("这样便完成了主城建造，怎么样，还是很简单吧~");
                    yield return WaitClick(false);
                    UpdateStep(525);
                }
                this.dialog.Hide();
            }
            this.UpdateStep(526);
        }
        List<NewPlayerGuider.DialogSection> dialogs = new List<NewPlayerGuider.DialogSection>();
        dialogs.Add(new NewPlayerGuider.DialogSection("百姓", "不好啦！不好啦！黄巾军又打过来了，是黄巾军首领张角！他扬言要为他两个弟弟报仇。", this.getTexture("cunmin")));
        dialogs.Add(new NewPlayerGuider.DialogSection("甄姬", "哼！正愁找不到他呢，居然自己送上门来。", this.getTexture("xiaoqian")));
        dialogs.Add(new NewPlayerGuider.DialogSection("我", "诸位！请随我一同前往消灭那张角，平定这黄巾之乱！", null));
        dialogs.Add(new NewPlayerGuider.DialogSection("少女小乔", "正有此意。", this.getTexture("xiaoqiao")));
        dialogs.Add(new NewPlayerGuider.DialogSection("少年马超", "黄巾乱贼人人得而诛之，我马超愿随大人前往。", this.getTexture("machao")));
        dialogs.Add(new NewPlayerGuider.DialogSection("少年许褚", "哈哈！又可以打仗了，我们看看谁能斩杀张角！", this.getTexture("xuchu")));
        // This call passes true, so the click catcher is switched off once the last line has been
        // tapped.
        yield return StartCoroutine(PlayDialog(dialogs, true));
        yield break;
    }
    /// <summary>
    /// Same pattern as Story3, for chapter mission id 4: a prompt, a highlight on the mission, the
    /// fight button, then the war start request that War5 relies on. Sub-steps run from 601 to 607.
    /// </summary>
    private IEnumerator Story4()
    {
        BlockScreen();
        List<DialogSection> list = new List<DialogSection>();
        list.Add(new DialogSection("甄姬", "主公，请通过点击选择下一个目标“太平妖术师”吧。", getTexture("xiaoqian")));
        yield return StartCoroutine(PlayDialog(list));
        UpdateStep(601);
        BlockScreen();
        FbPanel fbPanel = FbPanel.instance;
        yield return fbPanel.ShowChapter(0);
        UpdateStep(602);
        FbMissionItem[] items = fbPanel.grid.GetComponentsInChildren<FbMissionItem>();
        FbMissionItem fb_item = new List<FbMissionItem>(items).Find(delegate(FbMissionItem item)
        {
            return item.info.id == 4;
        });
        if (fb_item != null)
        {
            yield return StartCoroutine(moveCursor(cursor, fb_item.transform, default(Vector3)));
            UpdateStep(603);
        }
        yield return WaitClick(false);
        UpdateStep(604);
        UIEventListener.Get(fb_item.gameObject).onClick(fb_item.gameObject);
        GameObject btnFight = null;
        // Polls every 0.05 seconds for an active "btnFight" object, which appears once the mission
        // detail opens.
        while (btnFight == null || !btnFight.activeSelf)
        {
            btnFight = GameObject.Find("btnFight");
            yield return new WaitForSeconds(0.05f);
        }
        UpdateStep(605);
        yield return StartCoroutine(moveCursor(cursor, btnFight.transform, default(Vector3)));
        yield return WaitClick(false);
        UpdateStep(606);
        // Stores the reply for mission 4 in mFightData, so War5's LoadFightData can copy its wid
        // into the battle data.
        yield return StartCoroutine(RequestStartWar(4));
        UpdateStep(607);
    }
    /// <summary>
    /// Plays the story after the third battle, then leads the player to mission id 3 in chapter 0
    /// and its fight button, and requests the war start that War4 reads. Sub-steps run from 401 to
    /// 408.
    /// </summary>
    private IEnumerator Story3()
    {
        List<DialogSection> list = new List<DialogSection>();
        list.Add(new DialogSection("少年许褚", "[000000]大人来的实在是太及时了，不然我们会被活活射死的！说来惭愧，我许褚上阵杀敌在行，排兵布阵就。。。[-]", getTexture("xuchu2")));
        list.Add(new DialogSection("少年许褚", "[000000]我看大人用兵如神，如臂使指。实在厉害啊！[-]", getTexture("xuchu2")));
        list.Add(new DialogSection("甄姬", "[000000]那是当然，我们主公"+ player.name +"，可是从小熟读兵书。指挥千军万马易如反掌。", getTexture("xiaoqian2")));
        list.Add(new DialogSection("我", "[000000]许褚将军谬赞了，敢问将军是否见到那人公将军张梁？[-]", null));
        list.Add(new DialogSection("少年许褚", "[000000]刚刚听说张梁前往城主府，不好，城主有危险！[-]", getTexture("xuchu2")));
        yield return StartCoroutine(PlayStoryDialog(list));
        UpdateStep(401);
        BlockScreen();
        list = new List<DialogSection>();
        list.Add(new DialogSection("甄姬", "主公，请通过点击选择下一个目标“激斗人公将军”吧。", getTexture("xiaoqian")));
        yield return StartCoroutine(PlayDialog(list));
        UpdateStep(402);
        BlockScreen();
        FbPanel fbPanel = FbPanel.instance;
        yield return fbPanel.ShowChapter(0);
        UpdateStep(403);
        // Collects the mission items under the chapter grid and picks the one whose info id is 3.
        FbMissionItem[] items = fbPanel.grid.GetComponentsInChildren<FbMissionItem>();
        FbMissionItem fb_item = new List<FbMissionItem>(items).Find(delegate(FbMissionItem item)
        {
            return item.info.id == 3;
        });
        if (fb_item != null)
        {
            yield return StartCoroutine(moveCursor(cursor, fb_item.transform, default(Vector3)));
            UpdateStep(404);
        }
        yield return WaitClick(false);
        UpdateStep(405);
        UIEventListener.Get(fb_item.gameObject).onClick(fb_item.gameObject);
        GameObject btnFight = null;
        while (btnFight == null || !btnFight.activeSelf)
        {
            btnFight = GameObject.Find("btnFight");
            yield return new WaitForSeconds(0.05f);
        }
        UpdateStep(406);
        yield return StartCoroutine(moveCursor(cursor, btnFight.transform, default(Vector3)));
        yield return WaitClick(false);
        UpdateStep(407);
        yield return StartCoroutine(RequestStartWar(3));
        UpdateStep(408);
    }
    /// <summary>
    /// Plays the story after the second battle, then guides opening a red envelope from the bag,
    /// buying an equipment item in the shop, and auto-equipping it in the team view. Sub-steps run
    /// from 259 to 268.
    /// </summary>
    private IEnumerator Story1_5()
    {
        BlockScreen();
        List<DialogSection> list = new List<DialogSection>();
        list.Add(new DialogSection("甄姬", "[000000]主公，我军已生擒敌将张宝。听凭主公发落！[-]", getTexture("xiaoqian2")));
        list.Add(new DialogSection("张宝", "[000000]哼！我大哥乃太平教首领张角，你们敢伤我一根汗毛，我大哥必将把你们碎尸万段！还不速速放我离去！[-]", getTexture("zhangbao2")));
        list.Add(new DialogSection("我", "[000000]张宝此人残害百姓，为祸四方，我今日当替天行道，除此恶獠！来人！拉下去，斩！", null));
        list.Add(new DialogSection("张宝", "[000000]大人饶命啊！我以后不敢了，大人您放我回去，什么金银珠宝，全部给你。", null));
        list.Add(new DialogSection(string.Empty, "[000000]。。。\n张宝   亡[-]", null));
        list.Add(new DialogSection("少女小乔", "[000000]久闻" + player.name + "大人乃一代豪杰，今日一见，杀伐果断，果然有人君之象。[-]", getTexture("xiaoqiao2")));
        list.Add(new DialogSection("甄姬", "[000000]主公，刚刚击杀张宝，在其身上发现一封[ff0000]红包[-]。快去看看吧。[-]", getTexture("xiaoqian2")));
        BlockScreen();
        yield return StartCoroutine(PlayStoryDialog(list));
        // Creates the bag view and sets its starting tab; the guide then waits for the
        // red-envelope list inside it to report ready.
        BagPanel bagPanel = Util.CreateView<BagPanel>(string.Empty);
        BagPanel.tab_on_start = BagPanel.TabId.HongBao;
        UpdateStep(259);
        list = new List<DialogSection>();
        list.Add(new DialogSection("甄姬", "红包放在[ff0000]包裹[-]中，点击打开看看吧。", getTexture("xiaoqian")));
        yield return StartCoroutine(PlayDialog(list, false));
        BagHongBaoList bagHongBaoList = bagPanel.transform.FindChild("Container/contents").GetComponent<BagHongBaoList>();
        while (!bagHongBaoList.isReady)
        {
            yield return null;
        }
        // With no red envelopes in the list, the opening steps are passed over and the guide goes
        // straight to the shop.
        if (bagHongBaoList.models.Count > 0)
        {
            BagHongBaoItem bagHongBaoItem = bagHongBaoList.GetItem(0);
            UpdateStep(260);
            yield return StartCoroutine(moveCursor(cursor, bagHongBaoItem.transform.FindChild("btn"), default(Vector3)));
            yield return WaitClick(false);
            bagHongBaoItem.OpenHongBao();
            while (HongBaoOpener.instance == null)
            {
                yield return null;
            }
            HongBaoOpener openObj = HongBaoOpener.instance;
            while (!openObj.isReady)
            {
                yield return null;
            }
            // Depth 24 puts the opener just below the guide panel's 25, so the cursor and dialog
            // draw on top of it.
            openObj.transform.GetComponent<UIPanel>().depth = 24;
            list = new List<DialogSection>();
            list.Add(new DialogSection("甄姬", "哇！里面有[ff0000]200礼金[-]哦。主公，快打开红包拿礼金吧。", getTexture("xiaoqian")));
            yield return StartCoroutine(PlayDialog(list, false));
            UpdateStep(261);
            yield return StartCoroutine(moveCursor(cursor, openObj.transform.FindChild("Container/Button_Free"), default(Vector3)));
            yield return WaitClick(false);
            openObj.OpenHongBao();
            if (!openObj.isOpen)
            {
                yield return null;
            }
            list = new List<DialogSection>();
            list.Add(new DialogSection("甄姬", "恭喜主公，获得了200礼金，我们快去[ff0000]商城[-]看看吧，说不定可以买到好武器。", getTexture("xiaoqian")));
            yield return StartCoroutine(PlayDialog(list, false));
            UpdateStep(262);
            yield return StartCoroutine(moveCursor(cursor, openObj.transform.FindChild("ContainerOpened/btn"), default(Vector3)));
            yield return WaitClick(false);
        }
        // Closes any open popups and sets the shop's static tab fields before the Shop controller
        // is entered, so the shop reads them when it opens.
        PopupView.CloseAll();
        Shop_Jiuguan.defaultTab = 3;
        Shop_Jiuguan.shopTabId = 2;
        UpdateStep(263);
        yield return app.SetController(ControllerId.Shop, false);
        while (!Shop_Jiuguan.instance.netFinish)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.1f);
        // Searches the shop grid for the item with eid 1004; only the first match is guided, and
        // without a match the stage ends after the shop opens.
        ShopGemItem[] items = Shop_Jiuguan.instance.transform.FindChild("Container/ShopPanel/grid2").GetComponentsInChildren<ShopGemItem>();
        foreach (ShopGemItem item in items)
        {
            if (item.eid == 1004)
            {
                Transform tran = Shop_Jiuguan.instance.transform.FindChild("Container/ShopPanel");
                // Moves the shop panel up by the item's distance below the grid origin to bring it
                // into view; an item at local y = -300 moves the panel up by 300.
                Vector3 vt = new Vector3(tran.localPosition.x, tran.localPosition.y + Mathf.Abs(item.transform.localPosition.y));
                tran.localPosition = vt;
                UpdateStep(264);
                list = new List<DialogSection>();
                list.Add(new DialogSection("甄姬", "主公主公，快看啊，商城中居然有[ff0000]天羽套装[-]哦！我们快去购买一把天羽扇吧。", getTexture("xiaoqian")));
                yield return StartCoroutine(PlayDialog(list, false));
                yield return StartCoroutine(moveCursor(cursor, item.transform.FindChild("getBtn"), default(Vector3)));
                yield return WaitClick(false);
                // The purchase view is filled from the item's JSON: the equipment id comes from
                // the nested "get" object, and the buy id and cost come from the top level.
                JsonObject d = (JsonObject)item.json["get"];
                EquipmentBuy equipmentBuy = Util.CreateView<EquipmentBuy>(string.Empty);
                equipmentBuy.EquipId = Convert.ToInt32(d["eid"]);
                equipmentBuy.buyId = item.json["id"].ToString();
                equipmentBuy.cost = (JsonObject)item.json["cost"];
                if (!equipmentBuy.isReady)
                {
                    yield return null;
                }
                UpdateStep(265);
                yield return StartCoroutine(moveCursor(cursor, equipmentBuy.transform.FindChild("Container/buyBtn"), default(Vector3)));
                yield return WaitClick(false);
                equipmentBuy.BuyEquip();
                list = new List<DialogSection>();
                list.Add(new DialogSection("甄姬", "恭喜主公，获得神兵天羽扇！快去给甄姬[ff0000]装备[-]上吧。", getTexture("xiaoqian")));
                yield return StartCoroutine(PlayDialog(list, false));
                if (!equipmentBuy.isBuyEq)
                {
                    yield return null;
                }
                PopupView.CloseAll();
                if (this.app.CurrentCtrlId != ControllerId.Team)
                {
                    BottomBar uiMain = this.app.FindView<BottomBar>();
                    // Finds the bottom-bar button named "8", and then moves the cursor to it with
                    // that widget's own size, only when the team screen is not already showing.
                    Transform tranBtn = uiMain.transform.FindChild(string.Format("buttons/{0}", 8));
                    Vector3 pos = this.cursor.transform.InverseTransformPoint(tranBtn.position);
                    Vector2 size = tranBtn.GetComponent<UIWidget>().localSize;
                    pos.x += size.x / 2f;
                    pos.y -= size.y / 2f;
                    UpdateStep(266);
                    yield return StartCoroutine(this.moveCursor(cursor, tranBtn, size));
                    yield return WaitClick(false);
                }
                yield return this.app.SetController(ControllerId.Team, true, false);
                TeamView teamPanel = TeamView.instance;
                while (!teamPanel.isReady)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(.5f);
                // Highlights the team info's "btnAutoChange" button and forwards the tap to it as
                // OnClick.
                Transform tran_btn = teamPanel.info.Find("btnAutoChange");
                UpdateStep(267);
                yield return StartCoroutine(this.moveCursor(this.cursor, tran_btn, default(Vector3)));
                yield return WaitClick(false);
                tran_btn.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
                UpdateStep(268);
                yield return new WaitForSeconds(1f);
                list = new List<DialogSection>();
                list.Add(new DialogSection("甄姬", "穿上天羽扇，感觉厉害了不少。", getTexture("xiaoqian")));
                list.Add(new DialogSection("甄姬", "主公，前方发现黄巾军，刚好试试新装备的厉害！", getTexture("xiaoqian")));
                yield return StartCoroutine(PlayDialog(list, false));
                break;
            }
        }
        yield break;
    }
    /// <summary>
    /// Leads the player to mission id 2 in chapter 0 and requests its war start for War3. Unlike
    /// Story3 and Story4, the request is sent right after the tap on the mission item, without a
    /// fight-button step.
    /// </summary>
    private IEnumerator Story2()
    {
        BlockScreen();
        List<DialogSection> list = new List<DialogSection>();
        list.Add(new DialogSection("甄姬", "主公，请通过点击选择下一个目标“护城之战”吧。", getTexture("xiaoqian")));
        yield return StartCoroutine(PlayDialog(list));
        BlockScreen();
        UpdateStep(302);
        FbPanel fbPanel = FbPanel.instance;
        yield return fbPanel.ShowChapter(0);
        UpdateStep(303);
        // Sets the chapter panel's UIProgressBar to 1, then waits 0.1 seconds before the grid
        // items are collected.
        fbPanel.GetComponent<UIProgressBar>().value = 1f;
        yield return new WaitForSeconds(.1f);
        FbMissionItem[] items = fbPanel.grid.GetComponentsInChildren<FbMissionItem>();
        FbMissionItem fb_item = new List<FbMissionItem>(items).Find(delegate(FbMissionItem item)
        {
            return item.info.id == 2;
        });
        if (fb_item != null)
        {
            yield return StartCoroutine(moveCursor(cursor, fb_item.transform, default(Vector3)));
            UpdateStep(304);
        }
        yield return WaitClick(false);
        UpdateStep(305);
        yield return StartCoroutine(RequestStartWar(2));
        UpdateStep(306);
        yield break;
    }
    /// <summary>
    /// Plays the villager story, then leads the player to mission id 1 and requests its war start,
    /// whose reply War2 uses. Step 203 is written before the cursor moves; when the item is
    /// missing, the cursor stays where it was.
    /// </summary>
    private IEnumerator Story1()
    {
        List<DialogSection> list = new List<DialogSection>();
        list.Add(new DialogSection("村民", "[000000]原来是" + player.name + "大人！听说大人一直在附近打击黄巾军。多亏了您，大家才能过上安稳的日子。[-]", getTexture("cunmin2")));
        list.Add(new DialogSection("村民", "[000000]想必旁边这位女将军便是甄姬将军。久闻甄姬将军是大人的左膀右臂，今日一见果然巾帼不让须眉。[-]", getTexture("cunmin2")));
        list.Add(new DialogSection("甄姬", "[000000]先生过誉了。黄巾军四处为乱，当人人得而诛之。敢问先生，是否有黄巾军的消息呢？[-]", getTexture("xiaoqian2")));
        list.Add(new DialogSection("村民", "[000000]听说黄巾军首领张角的弟弟张宝就在附近的谷田村。此人奸淫掳掠无恶不作。还望" + player.name + "大人能够除此恶霸。[-]", getTexture("cunmin2")));
        list.Add(new DialogSection("甄姬", "[000000]好的！那我们下个目标便是地公将军张宝。主公，事不宜迟，我们赶快出发吧。[-]", getTexture("xiaoqian2")));
        yield return StartCoroutine(PlayStoryDialog(list));
        UpdateStep(201);
        list = new List<DialogSection>();
        list.Add(new DialogSection("", "主公，请点击选择下一个目标“大战地公将军”!", null));
        yield return StartCoroutine(PlayDialog(list));
        UpdateStep(202);
        BlockScreen();
        FbPanel fbPanel = FbPanel.instance;
        yield return fbPanel.ShowChapter(0);
        UpdateStep(203);
        fbPanel.GetComponent<UIProgressBar>().value = 1f;
        yield return new WaitForSeconds(.1f);
        FbMissionItem[] items = fbPanel.grid.GetComponentsInChildren<FbMissionItem>();
        FbMissionItem fb_item = new List<FbMissionItem>(items).Find(delegate(FbMissionItem item)
        {
            return item.info.id == 1;
        });
        if (fb_item != null)
        {
            yield return StartCoroutine(moveCursor(cursor, fb_item.transform, default(Vector3)));
        }
        yield return WaitClick(false);
        UpdateStep(204);
        yield return StartCoroutine(RequestStartWar(1));
        UpdateStep(205);
        yield break;
    }
    /// <summary>
    /// Shows a single story line, then opens the name input and waits until its onSave callback
    /// fires. The callback sets hasInput, which ends the polling loop.
    /// </summary>
    private IEnumerator SetNickName()
    {
        DialogSection sec = new DialogSection("村民", "[000000]太感谢你们了！\n多亏了你们，不然我们村子就毁了。\n还未请教英雄[ff0000]尊姓大名[-]？[-]", getTexture("cunmin2"));
        storyDialog.Show();
        storyDialog.setName(sec.name);
        storyDialog.setPic(sec.pic);
        storyDialog.setText(sec.text);
        // Places the text at the same fixed position and size that PlayStoryDialog uses.
        storyDialog.setTextPositionAndSize(new Vector3(300f, -58f), 560, 171);
        yield return WaitClick(false);
        UpdateStep(101);
        GuideNameInputer gInput = GuideNameInputer.GetInstance(app.gameObject);
        bool hasInput = false;
        string nickname = string.Empty;
        gInput.onSave = delegate(string str)
        {
            nickname = str;
            hasInput = true;
        };
        while (!hasInput)
        {
            yield return null;
        }
        UpdateStep(102);
        gInput.Close();
        storyDialog.Hide();
        yield break;
    }
    /// <summary>
    /// Loads a battle config from Resources. When the config has a "data" object and the last war
    /// start reply has "wid", that wid is copied into the data; otherwise the config is returned as
    /// loaded, and a failed load returns null.
    /// </summary>
    private JsonObject LoadFightData(string path)
    {
        JsonObject jsonObject = Util.loadJson<JsonObject>(path);
        if (jsonObject != null && this.mFightData != null && this.mFightData.ContainsKey("wid") && jsonObject.ContainsKey("data"))
        {
            ((JsonObject)jsonObject["data"])["wid"] = this.mFightData["wid"];
        }
        return jsonObject;
    }
    /// <summary>
    /// Scripted final battle against the boss. The boss fires its skill first, the three named
    /// heroes then fire theirs one at a time on guided taps, and the coroutine waits for the battle
    /// to hand control back to the chapter screen. Sub-steps run from 620 to 631.
    /// </summary>
    private IEnumerator War5()
    {
        JsonObject json = this.LoadFightData("config/guide5");
        BattleMain.TeamJoinBattleOnInit = true;
        BattleMain.showCameraIntro = false;
        yield return app.StartBattle(Defines.BattleType.Battle_Type_Pve, json["data"] as JsonObject, BattleLoading.Type.Normal);
        // Points the battle controller's exit at the chapter controller; the loops at the end of
        // each battle wait for exactly that switch.
        app.CurrentController.to = ControllerId.Fb;
        BattleMain bm = BattleMain.instance;
        BattleController bc = BattleController.GetInstance();
        UpdateStep(620);
        // A 3600 time limit, with the timer, pause and auto buttons hidden, keeps the scripted
        // battle from ending on time or being paused by the player.
        bc.timeRemain = 3600;
        bm.TimeSpriteDisplay = false;
        bm.pause_display = false;
        bm.auto_button_display = false;
        yield return new WaitForSeconds(1f);
        UpdateStep(621);
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        List<DialogSection> dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("张角", "可恶的" + player.name + "！还我弟弟命来！", getTexture("zhangjiao")));
        dialogSecs.Add(new DialogSection("我", "张角！你假借太平道之名，为祸四方。今日，我便取你项上人头，换天下一个真正的太平！", null));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(622);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        // The boss is the first enemy army flagged isImportant. FocusAndPopSkill plays its skill,
        // and the loop waits for the controller to return to the battle state.
        BattleArmy boss = bc.enemyArmys.Find(delegate(BattleArmy e)
        {
            return e.isImportant;
        });
        bc.FocusAndPopSkill(boss, true);
        while (!bc.isInBattleState())
        {
            yield return null;
        }
        UpdateStep(623);
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        // The three heads are filtered by army name but keep the order of bm.battleHeads.heads, so
        // indices 0, 1 and 2 follow head order, not the order the names are written here.
        List<BattleHead> armyHeads = new List<BattleHead>(bm.battleHeads.heads.FindAll(delegate(BattleHead h)
        {
            return h.army.armyName == "少女小乔" || h.army.armyName == "少年马超" || h.army.armyName == "少年许褚";
        }).ToList());
        dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("少女小乔", "不好，被张角的武将计击中了，看我的“痊愈之光”！", getTexture("xiaoqiao")));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(624);
        // Each own army's skill gauge is set to its skill cost so the guided skills can fire.
        bc.myArmys.ForEach(delegate(BattleArmy am)
        {
            am.playerSkillGuage = am.battleSkill.cost;
        });
        yield return StartCoroutine(moveCursor(cursor, armyHeads[0].transform, GeneralHeadSize));
        yield return WaitClick(false);
        UpdateStep(625);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        bc.FocusAndPopSkill(armyHeads[0].army, true);
        while (!bc.isInBattleState())
        {
            yield return null;
        }
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("少年许褚", "张角，你的死期到了！", getTexture("xuchu")));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(626);
        yield return StartCoroutine(moveCursor(cursor, armyHeads[1].transform, GeneralHeadSize));
        yield return WaitClick(false);
        UpdateStep(627);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        bc.FocusAndPopSkill(armyHeads[1].army, true);
        while (!bc.isInBattleState())
        {
            yield return null;
        }
        UpdateStep(628);
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("少年马超", "去死吧，张角！！", getTexture("machao")));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(629);
        yield return StartCoroutine(moveCursor(cursor, armyHeads[2].transform, GeneralHeadSize));
        // Passing true switches the click catcher off after this last tap, giving the player input
        // back for the rest of the battle.
        yield return WaitClick(true);
        UpdateStep(630);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        bc.FocusAndPopSkill(armyHeads[2].army, true);
        // Waits for the battle to end and the chapter controller to become current, then blocks
        // the screen until that controller reports inited.
        while (app.CurrentCtrlId != ControllerId.Fb)
        {
            yield return null;
        }
        BlockScreen();
        while (!app.CurrentController.inited)
        {
            yield return new WaitForSeconds(0.5f);
        }
        UpdateStep(631);
        yield break;
    }
    /// <summary>
    /// Scripted battle against a boss. Three generals start on the field, the boss fires its skill,
    /// a fourth general joins with a full gauge, and the guided tap fires that general's skill.
    /// Sub-steps run from 420 to 429.
    /// </summary>
    private IEnumerator War4()
    {
        JsonObject json = this.LoadFightData("config/guide4");
        BattleMain.TeamJoinBattleOnInit = false;
        BattleMain.showCameraIntro = false;
        yield return app.StartBattle(Defines.BattleType.Battle_Type_Pve, json["data"] as JsonObject, BattleLoading.Type.Normal);
        app.CurrentController.to = ControllerId.Fb;
        BattleMain bm = BattleMain.instance;
        BattleController bc = BattleController.GetInstance();
        UpdateStep(420);
        bc.timeRemain = 3600;
        bm.TimeSpriteDisplay = false;
        bm.pause_display = false;
        bm.auto_button_display = false;
        List<GeneralModel> team = bm.mGeneralTeam;
        List<Vector2> positions = bm.currStage.teamInitPosition;
        int j = 0;
        // Places the first three team members at the first three start positions; j is captured by
        // the delegate and climbs 0, 1, 2.
        team.GetRange(0, 3).ForEach(delegate(GeneralModel gen)
        {
            bm.PutGeneralToBattle(gen, positions[j++], BattleObject.ObjectSide.Object_Side_Self);
        });
        yield return new WaitForSeconds(.5f);

        bc.changeState(BattleController.BattleState.Battle_InTalk);
        List<DialogSection> dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("张梁", "作为一城之主，居然就这么点钱。哼，真是该死！", getTexture("zhangliang")));
        dialogSecs.Add(new DialogSection("少年许褚", "张梁，城主在哪，速速交出城主！", getTexture("xuchu")));
        dialogSecs.Add(new DialogSection("张梁", "城主？城主早就被我杀了，你要见城主？好，我就送你去见城主！", getTexture("zhangliang")));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(421);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        // Five seconds of plain fighting pass before the next talk.
        yield return new WaitForSeconds(5f);
        UpdateStep(422);
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        dialogSecs.Clear();
        dialogSecs.Add(new DialogSection("张梁", "陪城主一起上路吧！", getTexture("zhangliang")));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(423);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        BattleArmy boss = bc.enemyArmys.Find(delegate(BattleArmy e)
        {
            return e.isImportant;
        });
        bc.FocusAndPopSkill(boss, true);
        while (!bc.isInBattleState())
        {
            yield return null;
        }
        UpdateStep(424);
        yield return new WaitForSeconds(1f);
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        dialogSecs.Clear();
        dialogSecs.Add(new DialogSection("甄姬", "可恶！没想到张梁这么厉害！", getTexture("xiaoqian")));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(425);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        // The fourth team member joins at start position index 3 with a full skill gauge, and
        // ShowDebut plays its entrance before the battle continues.
        BattleArmy botArmy = bm.PutGeneralToBattle(team[3], positions[3], BattleObject.ObjectSide.Object_Side_Self);
        botArmy.playerSkillGuage = botArmy.battleSkill.cost;
        yield return bm.ShowDebut(botArmy);
        BlockScreen();
        UpdateStep(426);
        yield return new WaitForSeconds(1f);
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        dialogSecs.Clear();
        dialogSecs.Add(new DialogSection("少年马超", "西凉马超来也！尔等还不速速束手就擒！", getTexture("machao")));
        dialogSecs.Add(new DialogSection("我", "马超将军小心了，张梁会使用武将计，可以快速的打击我军。", null));
        dialogSecs.Add(new DialogSection("我", "大家听我的指挥，我军马超，许褚都会使用强力的伤害武将计，马超将军，[ff0000]快使用武将计[-]，一起消灭张梁！", null));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(427);
        List<BattleHead> list = new List<BattleHead>(bm.battleHeads.heads);
        // The cursor goes to the last head in the list, and the guided tap fires the skill of that
        // head's army.
        BattleHead head = list.Last();
        yield return StartCoroutine(this.moveCursor(this.cursor, head.transform, GeneralHeadSize));
        yield return WaitClick(true);
        UpdateStep(428);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        bc.FocusAndPopSkill(head.army, true);
        while (app.CurrentCtrlId != ControllerId.Fb)
        {
            yield return null;
        }
        BlockScreen();
        while (!app.CurrentController.inited)
        {
            yield return new WaitForSeconds(0.5f);
        }
        UpdateStep(429);
        yield break;
    }
    /// <summary>
    /// Teaches unit counters. Injury and control are locked during the talks, two generals enter,
    /// one is guided onto an enemy, then auto-attack takes over until the battle returns to the
    /// chapter screen. Sub-steps run from 320 to 331.
    /// </summary>
    private IEnumerator War3()
    {
        JsonObject json = this.LoadFightData("config/guide3");
        BattleMain.TeamJoinBattleOnInit = false;
        BattleMain.showCameraIntro = false;
        yield return app.StartBattle(Defines.BattleType.Battle_Type_Pve, json["data"] as JsonObject, BattleLoading.Type.Normal);
        app.CurrentController.to = ControllerId.Fb;
        BattleMain bm = BattleMain.instance;
        BattleController bc = BattleController.GetInstance();
        yield return StartCoroutine(ShowGuiderTips());
        UpdateStep(320);
        bm.IconXiangKe.SetActive(false);
        bc.timeRemain = 3600;
        bm.TimeSpriteDisplay = false;
        bm.pause_display = false;
        bm.auto_button_display = false;
        // With injuries off, control off and head skills disabled, the opening talk plays over a
        // battle that cannot change.
        bc.InjuryDisable = true;
        bc.myArmys.ForEach(delegate(BattleArmy am)
        {
            am.CanControl = false;
        });
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        bm.battleHeads.heads.ForEach(delegate(BattleHead h)
        {
            h.skillCtrlEnabled = false;
        });
        yield return new WaitForSeconds(1f);
        UpdateStep(321);
        List<DialogSection> dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("", "另一方面。。。张梁已经攻破城池，正在城中烧杀掠夺。", null));
        dialogSecs.Add(new DialogSection("", "村民在少年许褚的帮助下，正在进行顽强的抵抗。", null));
        dialogSecs.Add(new DialogSection("少年许褚", "可恶，敌军以[ff0000]枪兵为先锋[-]，挡住我军前进到了。又以[ff0000]弓兵为后[-]，不停射击。这样下去，我们会被活活射死的。", getTexture("xuchu")));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(322);
        bc.InjuryDisable = false;
        yield return new WaitForSeconds(2f);
        UpdateStep(323);
        List<GeneralModel> team = bm.mGeneralTeam;
        List<Vector2> positions = bm.currStage.teamInitPosition;
        BattleArmy army1 = bm.PutGeneralToBattle(team[0], positions[0], BattleObject.ObjectSide.Object_Side_Self);
        army1.AutoAttackNearEnemy = false;
        yield return bm.ShowDebut(army1);
        UpdateStep(324);
        BattleArmy army2 = bm.PutGeneralToBattle(team[1], positions[1], BattleObject.ObjectSide.Object_Side_Self);
        army2.AutoAttackNearEnemy = false;
        yield return bm.ShowDebut(army2);
        UpdateStep(325);
        bm.battleHeads.heads.ForEach(delegate(BattleHead h)
        {
            h.skillCtrlEnabled = false;
        });
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        bm.IconXiangKe.SetActive(true);
        bm.IconXiangKe.GetComponent<TweenAlpha>().PlayForward();
        yield return new WaitForSeconds(2f);
        UpdateStep(326);
        dialogSecs = new List<NewPlayerGuider.DialogSection>();
        dialogSecs.Add(new NewPlayerGuider.DialogSection("我", "黄巾军以枪兵与弓兵为主。我军甄姬可以以[ff0000]骑兵克制敌军弓兵[-]。而小乔可以以[ff0000]弓兵克制敌军枪兵[-]。", null));
        dialogSecs.Add(new NewPlayerGuider.DialogSection("我", "合理的运用兵种相克的关系搭配阵容，可以更好的提高战斗力。", null));
        dialogSecs.Add(new NewPlayerGuider.DialogSection("我", "听我指挥，甄姬进攻弓兵，小乔进攻枪兵。", null));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(327);
        // Both armies are frozen and injuries switched off before the slide pointer appears; only
        // army2 is then given control for the guided drag.
        army1.CanControl = (army2.CanControl = false);
        army1.MoveEnabled = (army2.MoveEnabled = false);
        bc.InjuryDisable = true;
        List<BattleArmy> list = bc.enemyArmys;
        BattleArmy enemy2 = list[0];
        BattleArmy enemy1 = list[3];
        slidePointer.Point(army2.gameObject, enemy2.gameObject, bc.gameCamera);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        army2.CanControl = true;
        yield return StartCoroutine(GuideDragArmyToTarget(bc, army2, BattleArmy.TargetType.Target_Type_BattleObject, enemy2, 1f));
        UpdateStep(328);
        army1.CanControl = true;
        UpdateStep(329);
        army1.MoveEnabled = (army2.MoveEnabled = true);
        bc.InjuryDisable = false;
        slidePointer.Hide();
        yield return new WaitForSeconds(2f);
        UpdateStep(330);
        // After the guided drag, both armies and the battle main switch to automatic attack, and
        // the rest of the battle plays itself.
        army1.AutoAttackNearEnemy = (army2.AutoAttackNearEnemy = true);
        bm.setAutoAttack(true);
        while (app.CurrentCtrlId != ControllerId.Fb)
        {
            yield return null;
        }
        BlockScreen();
        while (!app.CurrentController.inited)
        {
            yield return new WaitForSeconds(0.5f);
        }
        UpdateStep(331);
        yield break;
    }
    /// <summary>
    /// Waits until the player's own drag gives the army the required order. Each frame after a
    /// swipe ends, a set target passes when its type matches and the object is the same reference,
    /// or the destination lies within ds of the point. Any other order is reset and the drag hint
    /// is shown again. For example, with the point (-3.61, -2.15), ds 1.8 and a destination of
    /// (-2.50, -1.00), the distance is about 1.60, so the order passes.
    /// </summary>
    private IEnumerator GuideDragArmyToTarget(BattleController bc, BattleArmy army, BattleArmy.TargetType targetType, object target, float ds = 1f)
    {
        // Clears any order given before the guide started, so only a new drag counts.
        army.ResetTarget();
        while (true)
        {
            if (!bc.isSwiping && army.targetType != BattleArmy.TargetType.Target_Type_None)
            {
                bool is_pass = false;
                if (army.targetType == targetType)
                {
                    if (targetType == BattleArmy.TargetType.Target_Type_BattleObject)
                    {
                        if (object.ReferenceEquals(army.targetObject, target))
                        {
                            is_pass = true;
                        }
                    }
                    else if (targetType == BattleArmy.TargetType.Target_Type_Position)
                    {
                        // For position targets, the target object must be a boxed Vector2, since
                        // it is unboxed here.
                        if (Vector2.Distance((Vector2)target, army.targetDistination) <= ds)
                        {
                            is_pass = true;
                        }
                    }
                }
                if (is_pass)
                {
                    break;
                }
                army.ResetTarget();
                ShowArmyDragTips();
            }
            yield return null;
        }
        yield break;
    }
    /// <summary>
    /// Teaches moving behind enemies for back attacks and then a counter unit. One general is
    /// dragged to a marked point and onto each starting enemy in turn, a second general joins when
    /// the boss appears, and the guide waits for a back attack on the boss. Sub-steps run from 210
    /// to 228.
    /// </summary>
    private IEnumerator War2()
    {
        JsonObject json = this.LoadFightData("config/guide2");
        BattleMain.TeamJoinBattleOnInit = false;
        BattleMain.showCameraIntro = false;
        yield return app.StartBattle(Defines.BattleType.Battle_Type_Pve, json["data"] as JsonObject, BattleLoading.Type.Normal);
        app.CurrentController.to = ControllerId.Fb;
        BattleMain bm = BattleMain.instance;
        BattleController bc = BattleController.GetInstance();
        yield return StartCoroutine(ShowGuiderTips());
        UpdateStep(210);
        bc.timeRemain = 3600;
        bm.TimeSpriteDisplay = false;
        bm.pause_display = false;
        bm.auto_button_display = false;
        List<GeneralModel> team = bm.mGeneralTeam;
        // The first general starts at the stage start position indexed by its own position value.
        BattleArmy army1 = bm.PutGeneralToBattle(team[0], bm.currStage.teamInitPosition[team[0].position], BattleObject.ObjectSide.Object_Side_Self);
        bm.battleHeads.heads.ForEach(delegate(BattleHead h)
        {
            h.skillCtrlEnabled = false;
        });
        army1.MoveEnabled = false;
        bc.InjuryDisable = true;
        army1.AutoAttackNearEnemy = false;
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        yield return new WaitForSeconds(1f);
        List<DialogSection> dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("我", "前面的村民有危险，甄姬，听我的指挥。\n我们[ff0000]绕到敌军后方[-]!", null));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(211);
        Vector2 pos = new Vector2(-3.608221f, -2.150729f);
        // The 2D guide point becomes the marker's world x and z, with y = 0, so the slide pointer
        // has a scene object to aim at.
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Guide/GuidePosition"), new Vector3(pos.x, 0f, pos.y), Quaternion.identity) as GameObject;
        slidePointer.Point(army1.gameObject, go, bc.gameCamera);
        yield return StartCoroutine(GuideDragArmyToTarget(bc, army1, BattleArmy.TargetType.Target_Type_Position, pos, 1.8f));
        UpdateStep(212);
        slidePointer.Hide();
        army1.CanControl = false;
        army1.MoveEnabled = true;
        // Polls every 0.5 seconds until the army reaches the destination it was dragged to.
        while (army1.pos != army1.targetDistination)
        {
            yield return new WaitForSeconds(0.5f);
        }
        UpdateStep(213);
        UnityEngine.Object.Destroy(go);
        dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("我", "很好，我们现在可以发动后发制人了！", null));
        dialogSecs.Add(new DialogSection("我", "通过[ff0000]后发制人[-]，我们还[ff0000]可以获得额外的奖励[-]。", null));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(214);
        // Takes a snapshot of the enemies present now; armies that appear later, such as the boss,
        // are not in this queue. Each enemy is dragged onto in turn, and the next starts only
        // after it dies.
        Queue<BattleArmy> eneimes = new Queue<BattleArmy>(bc.enemyArmys);
        while (eneimes.Count > 0)
        {
            BattleArmy enemy = eneimes.Dequeue();
            bc.InjuryDisable = true;
            army1.MoveEnabled = false;
            army1.CanControl = true;
            slidePointer.Point(army1.gameObject, enemy.gameObject, bc.gameCamera);
            yield return StartCoroutine(GuideDragArmyToTarget(bc, army1, BattleArmy.TargetType.Target_Type_BattleObject, enemy, 1f));
            slidePointer.Hide();
            bc.InjuryDisable = false;
            army1.MoveEnabled = true;
            army1.CanControl = false;
            while (enemy.isAlive)
            {
                yield return new WaitForSeconds(0.2f);
            }
        }
        UpdateStep(220);
        while (!bc.hasBossAppear)
        {
            yield return new WaitForSeconds(.5f);
        }
        UpdateStep(221);
        while (bm.isDebutRuning)
        {
            yield return new WaitForSeconds(.5f);
        }
        UpdateStep(222);
        yield return new WaitForSeconds(2f);
        // The bubble starts at the army's position projected from the battle camera into the UI
        // camera and is then lowered by 50 UI units.
        UIBubble b = UIBubble.BubbleTo(guidePanel.gameObject, Util.GetPositionInOtherCamera(bc.gameCamera, army1.transform, this.ui_camera), Vector3.up, "不好！我军是骑兵，张宝是枪兵，我们被克制了", 2f);
        b.transform.localPosition -= new Vector3(0, 50f);
        yield return new WaitForSeconds(2f);
        UpdateStep(223);
        Vector3 army2_pos = bm.currStage.teamInitPosition [1];
        BattleArmy army2 = bm.PutGeneralToBattle(team[1], army2_pos, BattleObject.ObjectSide.Object_Side_Self);
        army2.CanControl = false;
        yield return bm.ShowDebut(army2);
        UpdateStep(224);
        bm.battleHeads.heads.ForEach(delegate(BattleHead h)
        {
            h.skillCtrlEnabled = false;
        });
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        dialogSecs = new List<NewPlayerGuider.DialogSection>();
        dialogSecs.Add(new DialogSection("少女小乔", "坚持住，我来帮你！", getTexture("xiaoqiao")));
        dialogSecs.Add(new DialogSection("张宝", "可恶又来一个送死的。", getTexture("zhangbao")));
        dialogSecs.Add(new DialogSection("我", "太好了，少女小乔是[ff0000]弓兵[-]，可以有效的[ff0000]克制枪兵[-]。", null));
        dialogSecs.Add(new DialogSection("我", "[ff0000]配合后发制人[-]，我们一定可以战胜张宝!", null));
        dialogSecs.Add(new DialogSection("我", "甄姬，听我指挥!", null));
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(225);
        Vector2 guide_pos = new Vector2(-3.046421f, -0.7797093f);
        GameObject go2 = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Guide/GuidePosition"), new Vector3(guide_pos.x, 0f, guide_pos.y), Quaternion.identity) as GameObject;
        slidePointer.Point(army1.gameObject, go2, bc.gameCamera);
        army1.MoveEnabled = false;
        army1.CanControl = true;
        bc.InjuryDisable = true;
        BattleArmy boss = bc.enemyArmys.Find(delegate(BattleArmy am)
        {
            return am.isImportant;
        });
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        yield return StartCoroutine(GuideDragArmyToTarget(bc, army1, BattleArmy.TargetType.Target_Type_Position, guide_pos, 1.5f));
        UpdateStep(226);
        slidePointer.Hide();
        UnityEngine.Object.Destroy(go2);
        army1.MoveEnabled = true;
        bc.InjuryDisable = false;
        // Ends when the boss has taken a back attack or has died, whichever comes first.
        while (!boss.HasBackAttacked && boss.isAlive)
        {
            yield return null;
        }
        UpdateStep(227);
        while (app.CurrentCtrlId != ControllerId.Fb)
        {
            yield return null;
        }
        BlockScreen();
        while (!app.CurrentController.inited)
        {
            yield return new WaitForSeconds(0.5f);
        }
        UpdateStep(228);
        yield break;
    }
    /// <summary>
    /// Shows the gameplay tip prefab for 1.8 seconds; callers yield on it, so the battle setup
    /// waits until the tip is gone.
    /// </summary>
    private IEnumerator ShowGuiderTips()
    {
        GameObject original = Resources.Load<GameObject>("prefab2/guide/PlayGuiderTips");
        GameObject tipObj = NGUITools.AddChild(guidePanel.gameObject, original);
        yield return new WaitForSeconds(1.8f);
        NGUITools.Destroy(tipObj);
        yield break;
    }
    /// <summary>
    /// Adds a fresh drag hint anchored to the guide panel, replacing any earlier one;
    /// GuideDragArmyToTarget calls it after each wrong order.
    /// </summary>
    private void ShowArmyDragTips()
    {
        if (mDragTip != null)
        {
            Destroy(mDragTip);
        }
        GameObject gameObject = Resources.Load<GameObject>("prefab2/guide/ArmyDragGuideTips");
        mDragTip = NGUITools.AddChild(guidePanel.gameObject, gameObject);
        mDragTip.GetComponent<UIWidget>().SetAnchor(guidePanel.transform);
        mDragTip.SetActive(true);
        Destroy(mDragTip, 2f);
    }
    /// <summary>
    /// Opening battle. Villagers and raiders shout in random order while villagers lose health, the
    /// player's general enters, and the player is guided to back-attack four enemies in a fixed
    /// order. Sub-steps are 1 to 7, then 20 and 21.
    /// </summary>
    private IEnumerator War1()
    {
        JsonObject json = this.LoadFightData("config/guide1");
        BattleMain.TeamJoinBattleOnInit = false;
        BattleMain.showCameraIntro = false;
        yield return app.StartBattle(Defines.BattleType.Battle_Type_Pve, json["data"] as JsonObject, BattleLoading.Type.Guide);
        app.CurrentController.to = ControllerId.Fb;
        yield return StartCoroutine(ShowGuiderTips());
        BattleMain bm = BattleMain.instance;
        BattleController bc = BattleController.GetInstance();
        bc.timeRemain = 3600;
        bm.TimeSpriteDisplay = false;
        bm.pause_display = false;
        bm.auto_button_display = false;
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        bm.battleHeads.heads.ForEach(delegate(BattleHead h)
        {
            h.skillCtrlEnabled = false;
        });
        GameObject go_panel = guidePanel.gameObject;
        Camera camera_ui = NGUITools.FindCameraForLayer(go_panel.layer);
        UpdateStep(1);
        List<ArmyBubble> bubbles_list = new List<ArmyBubble>();
        string[] str1 = new string[]
        {
                "救命啊！",
                "大人您放过我们吧",
                "谁来救救我们",
                "啊！！"
        };
        int i = 0;
        // The i-th own army gets the i-th line of str1, and enemies get str2 the same way; each
        // list holds four lines.
        bc.myArmys.ForEach(delegate(BattleArmy am)
        {
            bubbles_list.Add(new ArmyBubble(am, str1[i++]));
        });
        string[] str2 = new string[]
        {
				"拿命来",
				"谁也救不了你们",
                "不给粮食就是死",
                "杀啊！"
        };
        i = 0;
        bc.enemyArmys.ForEach(delegate(BattleArmy am)
        {
            bubbles_list.Add(new ArmyBubble(am, str2[i++]));
        });
        // Shuffles the bubbles by sorting on a random int key from 1 to 99. OrderBy is stable, so
        // ties keep their list order.
        Queue<ArmyBubble> texts = new Queue<ArmyBubble>(bubbles_list.OrderBy((ArmyBubble b) => UnityEngine.Random.Range(1, 100)).ToList());
        while (texts.Count > 0)
        {
            ArmyBubble ele = texts.Dequeue();
            BattleArmy tmp_army = ele.army;
            string str = ele.text;
            bool is_myarmy = tmp_army.isMyArmy();
            // Own armies' bubbles point down and are raised 100 units, while enemies' point up and
            // are lowered 50, so the two sides' bubbles do not cover each other.
            UIBubble bubble = UIBubble.BubbleTo(go_panel, Util.GetPositionInOtherCamera(bc.gameCamera, tmp_army.transform, camera_ui), is_myarmy ? Vector3.down : Vector3.up, str, UnityEngine.Random.Range(1f, 2f));
            bubble.transform.localPosition += new Vector3(0, is_myarmy ? 100 : -50, 0);
            if (is_myarmy)
            {
                // Each villager bubble also removes 20 to 50 percent of that army's max health,
                // rounded down; with maxHp 1000 and a roll of 0.35, curHp drops by 350.
                tmp_army.curHp -= Mathf.FloorToInt(tmp_army.maxHp * UnityEngine.Random.Range(0.2f, 0.5f));
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.3f, 0.8f));
        }
        UpdateStep(2);
        yield return new WaitForSeconds(1.2f);
        bm.PutMyTeamToBattle(false);
        BattleArmy my = bm.myArmys[0];
        yield return bm.ShowDebut(my);
        bm.battleHeads.heads.ForEach(delegate(BattleHead h)
        {
            h.skillCtrlEnabled = false;
        });
        List<DialogSection> dialogSecs = new List<DialogSection>();
        dialogSecs.Add(new DialogSection("甄姬", "可恶！我们还是来晚了吗？\n主公，要想想办法啊！", getTexture("xiaoqian")));
        dialogSecs.Add(new DialogSection("我", "甄姬，听我指挥！我们可以[ff0000]从敌军背后发起攻击[-]！\n背后攻击造成[ff0000]3倍[-]的伤害！", null));
        bc.changeState(BattleController.BattleState.Battle_InTalk);
        yield return StartCoroutine(PlayDialog(dialogSecs));
        UpdateStep(3);
        bc.changeState(BattleController.BattleState.Battle_InBattle);
        // Enemies are targeted in the fixed index order 0, 3, 2, 1, so the battle data must hold
        // at least four enemy armies.
        Queue<BattleArmy> l_battles = new Queue<BattleArmy>();
        l_battles.Enqueue(bc.enemyArmys[0]);
        l_battles.Enqueue(bc.enemyArmys[3]);
        l_battles.Enqueue(bc.enemyArmys[2]);
        l_battles.Enqueue(bc.enemyArmys[1]);
        my.AutoAttackNearEnemy = false;
        // For each enemy, input is locked except for dragging, the drag is checked, then the army
        // is released. The loop waits first for the back attack and then for the death, and
        // records steps 4 to 7 for the four targets.
        for (int step = 1; ; step++) {
            bc.InjuryDisable = true;
            my.MoveEnabled = false;
            my.CanControl = true;
            BattleArmy em = l_battles.Dequeue();
            slidePointer.Point(my.gameObject, em.gameObject, bc.gameCamera);
            yield return StartCoroutine(GuideDragArmyToTarget(bc, my, BattleArmy.TargetType.Target_Type_BattleObject, em));
            UpdateStep(3 + step);
            slidePointer.Hide();
            my.CanControl = false;
            my.MoveEnabled = true;
            bc.InjuryDisable = false;
            while (!em.HasBackAttacked && em.isAlive) {
                yield return null;
            }
            while (em.isAlive)
            {
                yield return null;
            }
            if (l_battles.Count > 0)
            {
                yield return new WaitForSeconds(.5f);
                continue;
            }
            break;
        }
        UpdateStep(20);
        while (app.CurrentCtrlId != ControllerId.Fb)
        {
            yield return null;
        }
        BlockScreen();
        while (!app.CurrentController.inited)
        {
            yield return new WaitForSeconds(0.5f);
        }
        UpdateStep(21);
        yield break;
    }
    /// <summary>
    /// Returns the cached portrait for a key, or loads it from its fixed resource path and caches
    /// it. An unknown key maps to an empty path and returns null without caching; a failed load
    /// caches the null result.
    /// </summary>
    private Texture2D getTexture(string key) {
        Texture2D texture2D = null;
        if (this.textures.ContainsKey(key)) {
            texture2D = this.textures[key];
        } else {
            string text = string.Empty;
            switch(key) {
            case "xiaoqiao":
                text = "UI/guide/guide_generals_07";
                break;
            case "xiaoqiao2":
                text = "images/png/45_2";
                break;
            case "machao":
                text = "UI/guide/guide_generals_08";
                break;
            case "machao2":
                text = "images/png/13_2";
                break;
            case "xuchu":
                text = "UI/guide/guide_generals_09";
                break;
            case "xuchu2":
                text = "images/png/24_2";
                break;
            case "xiaoqian":
                        text = Defines.InReview ? "images/png/9998_0" : "UI/guide/guide_generals_02";
                break;
            case "xiaoqian2":
                text = "images/png/9999_0";
                break;
            case "zhangbao":
                text = "UI/guide/guide_generals_04";
                break;
            case "zhangbao2":
                text = "images/png/2067_2";
                break;
            case "cunmin":
                text = "UI/guide/guide_generals_03";
                break;
            case "cunmin2":
                text = "images/png/2089_1";
                break;
            case "zhangliang":
                text = "UI/guide/guide_generals_05";
                break;
            case "zhangjiao":
                text = "UI/guide/guide_generals_06";
                break;
            }
            if (!string.IsNullOrEmpty(text)) 
            {
                texture2D = Resources.Load<Texture2D>(text);
                this.textures.Add(key, texture2D);
            }
        }
        return texture2D;
    }

    /// <summary>
    /// Builds every shared guide object; the panel comes first because all the others parent to it.
    /// The cursor's border and the story skip button both use the same click handler as the
    /// full-screen catcher, so a tap on any of them ends WaitClick.
    /// </summary>
    private void initGuideObject() {
        guidePanel = app.createPanel("guide_panel");
        guidePanel.depth = 25;

        this.angle = NGUITools.AddChild(guidePanel.gameObject, Resources.Load<GameObject>("prefab2/guide/angle"));
        this.angle.SetActive(false);

        cursor = NGUITools.AddChild(guidePanel.gameObject, Resources.Load<GameObject>("prefab2/guide/cursor"));
        cursor.SetActive(false);
        UIEventListener.Get(cursor.transform.FindChild("border").gameObject).onClick = ScreenListenerClickHandler;

        finger = NGUITools.AddChild(guidePanel.gameObject, Resources.Load<GameObject>("prefab2/guide/finger"));
        finger.SetActive(false);
        moveSprite = NGUITools.AddChild(guidePanel.gameObject, Resources.Load<GameObject>("prefab2/guide/moveSprite"));
        moveSprite.SetActive(false);

        var go_slide_pointer = NGUITools.AddChild(guidePanel.gameObject, Resources.Load<GameObject>("prefab2/guide/SlidePointer"));
        go_slide_pointer.SetActive(false);
        slidePointer = go_slide_pointer.GetComponent<SlidePointer>();

        screenClickListener = NGUITools.AddChild(guidePanel.gameObject, Resources.Load<GameObject>("prefab2/guide/ScreenClickListener"));
        // Depth 10 inside the guide panel orders the catcher relative to the cursor and dialogs
        // drawn in the same panel.
        screenClickListener.GetComponent<UIWidget>().depth = 10;
        UIEventListener.Get(screenClickListener).onClick = ScreenListenerClickHandler;
        screenClickListener.SetActive(false);

        this.dialog = StoryDialog.createDialog(null, guidePanel.gameObject);
        UILabel component = this.dialog.Find<UILabel>("dialogBg/text", null);
        component.supportEncoding = true;
        component.color = Color.white;

        // The story player gets a top-anchored chapter background and a StoryDialog whose child
        // paths are set by hand; it starts hidden with no animation.
        GameObject gameObject = FbStoryPlayer.createPlayer();
        gameObject.SetActive(false);
        UITexture uITexture = NGUITools.AddChild<UITexture>(gameObject);
        uITexture.mainTexture = Resources.Load<Texture2D>("UI/bg_fb/fb_03");
        uITexture.pivot = UIWidget.Pivot.Top;
        uITexture.gameObject.AddComponent<UIAnchor>().side = UIAnchor.Side.Top;
        uITexture.MakePixelPerfect();
        this.storyDialog = gameObject.AddComponent<StoryDialog>();
        // Depth 30 keeps the story player's button panel, including its skip button, above the
        // guide panel's 25.
        this.storyDialog.Find<UIPanel>("BtnPanel", null).depth = 30;
        UIEventListener.Get(this.storyDialog.Find("BtnPanel/SkipBg", null).gameObject).onClick += this.ScreenListenerClickHandler;
        this.storyDialog.pic_path = "ViewContainer/StoryPic/Role";
        this.storyDialog.text_path = "ViewContainer/StoryPic/Border/TitleBg/DialogContent";
        this.storyDialog.name_path = "ViewContainer/StoryPic/Border/TitleBg/Label";
        this.storyDialog.Hide(View.AnimatorType.None, null, 0.2f, 0f);
    }
    /// <summary>
    /// Shows each section in the story player, waits for a tap, and stops early once the player has
    /// used skip. Because the skip button shares the click handler, a skip both ends the current
    /// wait and sets skiped. The click catcher is left active afterwards.
    /// </summary>
    private IEnumerator PlayStoryDialog(List<DialogSection> dialogSecs)
    {
        this.storyDialog.Show();
        foreach (DialogSection dialogSec in dialogSecs) {
            this.storyDialog.setName(dialogSec.name);
            this.storyDialog.setPic(dialogSec.pic);
            this.storyDialog.setText(dialogSec.text);
            this.storyDialog.setTextPositionAndSize(new Vector3(300f, -58f), 560, 171);
            yield return WaitClick(false);
            if (this.storyDialog.skiped)
                break;
        }
        this.storyDialog.Hide();
        yield break;
    }

    /// <summary>
    /// Shows each section in the small dialog with its text wrapped in one color tag, and ignores
    /// the section name. By default the click catcher is switched off after the last tap.
    /// </summary>
    private IEnumerator PlayDialog(List<DialogSection> dialogSecs, bool inactive_after_click = true) {
        dialog.Show();
        foreach (DialogSection dialogSec in dialogSecs) {
            dialog.setPic(dialogSec.pic);
            dialog.setText(string.Format("[fedd79]{0}[-]", dialogSec.text));
            yield return WaitClick(false);
        }
        dialog.Hide();
        if (inactive_after_click)
            screenClickListener.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Called with no argument it raises the full-screen click catcher, which stops taps from
    /// reaching the game UI underneath.
    /// </summary>
    private void BlockScreen(bool isActive = true) {
        screenClickListener.SetActive(isActive);
    }

    /// <summary>
    /// Returns the started Coroutine so callers can yield on it; the argument decides whether the
    /// click catcher goes away after the tap.
    /// </summary>
    private Coroutine WaitClick(bool inactive_after_click = false) {
        return StartCoroutine(listenScreenClick(inactive_after_click));
    }

    /// <summary>
    /// While the cursor is shown, only taps on its "border" count, so the player must tap the
    /// highlighted target. Once the cursor is hidden, any tap routed here counts.
    /// </summary>
    private void ScreenListenerClickHandler(GameObject go) {
        if (cursor.activeSelf && go.name != "border")
            return;

        mScreenClicked = true;
    }

    /// <summary>
    /// Starts the war for a chapter mission and waits for the reply. Only an OK reply replaces
    /// mFightData; otherwise the earlier data stays for the next LoadFightData.
    /// </summary>
    private IEnumerator RequestStartWar(int fbid) {
        PomeloRequest req = NetworkManager.instance.Request("player.warHandler.start", new JsonObject{{"fbid", fbid}}, null);
        while (!req.IsDone) {
            yield return null;
        }
        PomeloResponse resp = req.Response;
        if (resp.IsOk) {
            mFightData = resp.getData();
        }
    }

    /// <summary>
    /// Clears the flag before raising the catcher so that taps made before this wait do not count.
    /// The cursor is hidden once a tap has been accepted.
    /// </summary>
    private IEnumerator listenScreenClick(bool inactive_after_click = false) {
        mScreenClicked = false;
        screenClickListener.SetActive(true);
        while (!mScreenClicked) {
            yield return null;
        }
        if (cursor.activeSelf)
            cursor.SetActive(false);
        if (inactive_after_click)
            screenClickListener.SetActive(false);
    }

    /// <summary>
    /// Moves the cursor to a UI-space point, or to a world point converted through the cursor's
    /// parent, and resizes its border. It first disables any TweenTransform left by the other
    /// overload so the two tweens do not fight. The finger is shown only when the move ends; sizes
    /// are cast to int, so (120.7, 150.2) becomes 120 by 150.
    /// </summary>
    private IEnumerator moveCursor(GameObject cursor, Vector3 pos, Vector2 size, bool need_inverse_pos = false) {
        Transform tran = cursor.transform;
        GameObject border = tran.FindChild("border").gameObject;
        GameObject finger = tran.FindChild("finger").gameObject;
        TweenPosition tp = NGUITools.AddMissingComponent<TweenPosition> (cursor);
        TweenWidth tw = border.GetComponent<TweenWidth>();
        TweenHeight th = border.GetComponent<TweenHeight>();
        TweenTransform tt = cursor.GetComponent<TweenTransform>();
        if (tt != null)
            tt.enabled = false;
        if (!cursor.activeSelf)
            cursor.SetActive(true);
        tp.from = border.transform.localPosition;
        if (need_inverse_pos)
            tp.to = tran.parent.InverseTransformPoint(pos);
        else
            tp.to = pos;
		finger.SetActive (false);
        bool arrived = false;
        tp.ResetToBeginning();
		tp.ignoreTimeScale = false;
		tp.SetOnFinished (delegate {
			arrived = true;
			finger.SetActive(true);
		});
        tp.Play ();
        if (tw != null && th != null) {
            tw.to = (int)size.x;
            th.to = (int)size.y;
            tw.ResetToBeginning();
            th.ResetToBeginning();
			tw.ignoreTimeScale = false;
			th.ignoreTimeScale = false;
			tw.Play();
			th.Play();
		}
		while (!arrived) {
			yield return null;
		}
	}

	/// <summary>
	/// Tweens the cursor from its border's transform to a target transform. The border size comes
	/// from size when it is not zero, otherwise from the target's UIWidget, and stays unchanged
	/// when the target has neither. Any TweenPosition left by the other overload is disabled first.
	/// </summary>
	private IEnumerator moveCursor(GameObject cursor, Transform to, Vector3 size = default(Vector3)) {
		GameObject border = cursor.transform.Find ("border").gameObject;
		GameObject finger = cursor.transform.Find ("finger").gameObject;
		TweenTransform tt = NGUITools.AddMissingComponent<TweenTransform> (cursor);
		TweenWidth tw = border.GetComponent<TweenWidth> ();
		TweenHeight th = border.GetComponent<TweenHeight> ();
		TweenPosition tp = cursor.GetComponent<TweenPosition> ();
		if (tp != null)
			tp.enabled = false;
		if (!cursor.activeSelf)
			cursor.SetActive (true);

        tt.from = border.transform;
        tt.to = to;
		finger.SetActive (false);
        bool arrived = false;
        tt.SetOnFinished(delegate {
			arrived = true;
			finger.SetActive(true);
		});
        tt.ResetToBeginning();
		tt.Play ();
		if (tw != null && th != null) {
			if (size != default(Vector3)) {
				tw.to = (int)size.x;
				th.to = (int)size.y;
				tw.ResetToBeginning ();
				th.ResetToBeginning ();
				tw.Play ();
				th.Play ();
			} else {
				UIWidget w = to.GetComponent<UIWidget>();
				if (w != null) {
					tw.to = w.width;
					th.to = w.height;
					tw.ResetToBeginning ();
					th.ResetToBeginning ();
					tw.Play ();
					th.Play ();
				}
			}
		}
		while (!arrived) {
			yield return null;
		}
	}

    //返回 relateCamera 的 center 在 localCamera 的屏幕坐标系 并且转换到 local UI 的坐标系后的位置
    private Vector3 InversePoint(Camera localCamera, Camera relateCamera, Transform localTran, Vector3 center) {
        Vector3 wp = localCamera.ScreenToWorldPoint(relateCamera.WorldToScreenPoint(center));
        Vector3 rel_center = localTran.parent.InverseTransformPoint(wp);
        return rel_center;
    }

    /// <summary>
    /// Pans the city camera and its effect camera together to the same local position so effects
    /// stay aligned with buildings. Only the main camera's tween is watched for completion; both
    /// tweens last 0.6 seconds.
    /// </summary>
    private IEnumerator MoveCameraToBuildCenter(Camera localCamera, Vector3 toPosition) {
        bool isFinish = false;
        TweenPosition cameraTween = AddPositionTween(localCamera, toPosition);
        cameraTween.SetOnFinished(() =>
        {
            isFinish = true;
        });

        HomeController homeController = CityController.instance.homeController;
        Camera effectCamera = homeController.transform.parent.FindChild("EffectCamera").GetComponent<Camera>();
        AddPositionTween(effectCamera, toPosition);

        while (!isFinish) {
            yield return null;
        }
    }

    /// <summary>
    /// Reuses the camera's existing TweenPosition if there is one, restarts it from the camera's
    /// current local position, and sets a 0.6-second duration.
    /// </summary>
    private TweenPosition AddPositionTween(Camera localCamera, Vector3 to){
        TweenPosition tween = NGUITools.AddMissingComponent<TweenPosition>(localCamera.gameObject);
        tween.from = localCamera.transform.localPosition;
        tween.to = to;
        tween.ResetToBeginning ();
        tween.PlayForward();
        tween.duration = 0.6f;
        return tween;
    }

    /// <summary>
    /// Pairs an army with its bubble line so War1 can shuffle the lines while keeping each with its
    /// speaker.
    /// </summary>
    private class ArmyBubble {
        public BattleArmy army;
        public string text;
        public ArmyBubble(BattleArmy p_army, string p_text) {
            army = p_army;
            text = p_text;
        }
    }

    /// <summary>
    /// One line of dialog. PlayStoryDialog uses the name, PlayDialog ignores it, and a null picture
    /// is passed on as it is to setPic.
    /// </summary>
    private struct DialogSection {
        public string name;
        public string text;
        public Texture2D pic;
        public DialogSection(string n, string t, Texture2D tex = null) {
            name = n;
            text = t;
            pic = tex;
        }
    }
}
