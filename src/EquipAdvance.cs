/*
 * Runs the equipment advance panel. It fetches one item's details by idx, fills the level, stat
 * and material widgets from the resulting EquipmentModel, and lets the player advance once or
 * repeatedly. Awake finds the widgets and wires the buttons. Start then shows the picture loader
 * and calls Receive, whose response rebuilds model and calls ShowInfo. Both advance handlers
 * disable their buttons and send "player.equipHandler.advance". On success they play the flash
 * effects and start refresh, which re-enables the buttons 1.5 seconds later and calls Receive
 * again. When materials are short they open a shop dialog instead, and a purchase also leads back
 * to Receive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJson;

public class EquipAdvance : View
{
    /// <summary>
    /// Equipment id sent as "eid" with every info and advance request.
    /// </summary>
    public int idx;
    /// <summary>
    /// Optional model owned by the caller and kept in step with the server. Each info response
    /// copies the growth values and max-level flag into it, and each successful advance raises its
    /// level.
    /// </summary>
    public EquipmentModel equip;
    /// <summary>
    /// Key of the first material ShowInfo found short since this field was last cleared.
    /// BtnHechengClick reads it to choose a shop dialog, and only that method's purchase callbacks
    /// clear it.
    /// </summary>
    private string lessKey = string.Empty;

    /// <summary>
    /// The latest server copy of the item, replaced on each Receive.
    /// </summary>
    private EquipmentModel model;
    private UILabel name;
    private UILabel currentLevel;
    private UILabel nextLevel;
    private UIGrid meGrid;
    private UIGrid nextGrid;
   private GameObject maxSp;
    private UIGrid needGrid;
    private UIButton Btn;
    private UIButton AllBtn;
    private UITexture pic;
    private GameObject loading;
    private UILabel atk;
    private UILabel bra;
    private UILabel hp;
    private UILabel nextAtk;
    private UILabel nextBra;
    private UILabel nextHp;

    private NetworkTexture nt;
    private GameObject f_qianghua_back;
    private GameObject f_qianghua_front;
    void Start()
    {
        // Awake hid this loader. LoadPic hides it again once the big picture has arrived.
        loading.SetActive(true);
        Receive();
    }
    void Awake()
    {
        Transform bottom = Find("Container/bottom");
        name = Find<UILabel>("back/Container/name",bottom);
        currentLevel = Find<UILabel>("back/Container/meGrid/level/Label", bottom);
        nextLevel = Find<UILabel>("back/Container/nextGrid/Nextlevel/Label", bottom);
        meGrid = Find<UIGrid>("back/Container/meGrid",bottom);
        nextGrid = Find<UIGrid>("back/Container/nextGrid",bottom);
        maxSp = Find("back/Container/maxSprite", bottom).gameObject;
        maxSp.SetActive(false);
        needGrid = Find<UIGrid>("needObj/Panel/Grid",bottom);
        Btn = Find<UIButton>("back/Container/Button", bottom);
        AllBtn = Find<UIButton>("back/Container/OnceBtn", bottom);
        atk = Find<UILabel>("atk/num", meGrid.transform);
        bra = Find<UILabel>("bra/num", meGrid.transform);
        hp = Find<UILabel>("hp/num", meGrid.transform);
        nextAtk = Find<UILabel>("atk/num", nextGrid.transform);
        nextBra = Find<UILabel>("bra/num", nextGrid.transform);
        nextHp = Find<UILabel>("hp/num", nextGrid.transform);
        // BreeBtn is hidden whenever Defines.InReview is true, and ShowInfo keeps to the same rule
        // when it shows the button again.
        Find("Container/bottom/BreeBtn").gameObject.SetActive(!Defines.InReview);
        pic = Find<UITexture>("Container/Container/pic");
        loading = Find("Container/Container/pic/loading").gameObject;
        loading.SetActive(false);
        EventDelegate.Add(Btn.onClick, BtnHechengClick);
        EventDelegate.Add(AllBtn.onClick, BtnIsAll);
        EventDelegate.Add(Find<UIButton>("Container/bottom/BreeBtn").onClick, BreeOpen);
        EventDelegate.Add(Find<UIButton>("Container/btnClose").onClick, ClosePanel);
    }
    private void Receive()
    {
        string reqPath = "player.equipHandler.info";
        var req = new JsonObject();
        req.Add("eid", idx);
        // There is no failure branch, so a failed request leaves the panel as it was.
        NetworkManager.request(reqPath, req, (PomeloResponse cb) =>
        {
            if (cb.isOk())
            {
                JsonObject data = cb.getData();
                model = new EquipmentModel(data);
                if(equip!=null)
                {
                    equip.atk_grow = model.atk_grow;
                    equip.bra_grow = model.bra_grow;
                    equip.hp_grow = model.hp_grow;
                    equip.isMaxLevel = model.isMaxLevel;
                }
                
                ShowInfo();
            }
        });

    }
    private void ShowInfo()
    {
        // Rows from an earlier call are removed before new ones are built. Destroy takes effect at
        // the end of the frame, not immediately.
        if (needGrid.transform.childCount > 0)
        {
            foreach (Transform child in needGrid.transform)
            {
                Destroy(child.gameObject);
            }
        }
        name.text = model.NameColor2;
        currentLevel.text = model.level.ToString();
        atk.text = string.Format("+{0}", model.atk);
        // Each stat row is shown only when its value is above zero, and the next-level rows below
        // follow the same rule.
        atk.parent.gameObject.SetActive(model.atk > 0);
        bra.text = string.Format("+{0}", model.bra);
        bra.parent.gameObject.SetActive(model.bra > 0);
        hp.text = string.Format("+{0}", model.hp);
        hp.parent.gameObject.SetActive(model.hp > 0);
        // The picture is reloaded on every ShowInfo, that is after each Receive.
        StartCoroutine("LoadPic");
        // At max level, the eqStoneR, gold and BreeBtn objects and every next-level row are
        // hidden, and maxSp is shown.
        if (model.isMaxLevel)
        {
            maxSp.SetActive(true);
            Find("Container/bottom/eqStoneR").gameObject.SetActive(false);
            Find("Container/bottom/gold").gameObject.SetActive(false);
            Find("Container/bottom/BreeBtn").gameObject.SetActive(false);
            foreach (Transform item in nextGrid.transform)
            {
                item.gameObject.SetActive(false);
            }
        }
        else
        {
            Find("Container/bottom/eqStoneR").gameObject.SetActive(true);
            Find("Container/bottom/gold").gameObject.SetActive(true);
            if (!Defines.InReview)
            {
                Find("Container/bottom/BreeBtn").gameObject.SetActive(true);
            }
            Find("Container/bottom/needObj/back_left").gameObject.SetActive(true);
            Find("Container/bottom/needObj/back_right").gameObject.SetActive(true);
            maxSp.SetActive(false);
            nextAtk.text = string.Format("+{0}", model.nextAtk);
            nextAtk.parent.gameObject.SetActive(model.nextAtk > 0);
            nextBra.text = string.Format("+{0}", model.nextBra);
            nextBra.parent.gameObject.SetActive(model.nextBra > 0);
            nextHp.text = string.Format("+{0}", model.nextHp);
            nextHp.parent.gameObject.SetActive(model.nextHp > 0);
            // The next level shown is the current one plus one, for example level 7 shows 8.
            nextLevel.text = (model.level + 1).ToString();
        }
        // Both grids are laid out again because rows may have been turned on or off above.
        meGrid.GetComponent<UIGrid>().Reposition();
        nextGrid.GetComponent<UIGrid>().Reposition();
        if (model.needAdvance.Count > 0)
        {
            model.needAdvance.ForEach(item =>
            {
                DropItemModel dm = new DropItemModel(item);
                DropItem d = DropItem.Create(needGrid.gameObject, dm);
                d.GetComponent<UIWidget>().depth = 20;
                var cur = Convert.ToInt32(item["cur"]);
                var cnt = Convert.ToInt32(item["cnt"]);
                string xnt = string.Empty;
                // Owned amount against required amount: with cur 5 and cnt 5 the row gets the
                // green prefix, and with cur 3 and cnt 5 it gets the red prefix and its key may be
                // recorded. The prefixes are NGUI color codes.
                if (cur >= cnt)
                {
                    xnt = string.Format("[5be100]x{0}", cnt);
                }
                else
                {
                    // Only the first short key is kept. If two materials are short, the one
                    // earlier in needAdvance decides the shop dialog.
                    if (string.IsNullOrEmpty(lessKey))
                    {
                        lessKey = item["key"].ToString();
                    }
                    xnt = string.Format("[ff2727]x{0}", cnt);
                }
                d.numValue = xnt;
                // The bottom counters for gold and eqStoneR show the owned amount cur, not the
                // required cnt.
                if ((item["key"]).ToString() == "gold")
                {
                    Find<UILabel>("Container/bottom/gold/num").text=cur.ToString();
                }
                if ((item["key"]).ToString() == "eqStoneR")
                {
                    Find<UILabel>("Container/bottom/eqStoneR/num").text = cur.ToString();
                }
            });
            needGrid.GetComponent<UIGrid>().Reposition();
        }
    }
    IEnumerator LoadPic()
    {
        // NetworkTexture is kept in nt while its coroutine runs. The texture is assigned once that
        // coroutine finishes.
        nt = new NetworkTexture(model.bigPic);
        yield return StartCoroutine(nt.Execture());
        pic.mainTexture = nt.texture;
        loading.SetActive(false);
    }
    public void BtnHechengClick()
    {
        // Both buttons are disabled before any check so a second tap can't send another request.
        // Every early return enables them again.
        Btn.isEnabled = false;
        AllBtn.isEnabled = false;
        // When the model says the item can't advance, lessKey picks the shop for eqStoneR or gold.
        // Any other key only shows an alert.
        if (!model.isAdvance)
        {
            if (lessKey=="eqStoneR")
            {
                MessageBox.ChangeToShop("强化石", "强化石", "eqStoneR",call => {
                    if (call != null)
                    {
                        if(call.AddCnt>0)
                        {
                            if (needGrid.transform.childCount > 0)
                            {
                                foreach (Transform child in needGrid.transform)
                                {
                                    Destroy(child.gameObject);
                                }
                            }
                            lessKey = string.Empty;
                            Receive();
                        }
                    }
                },false);
            }
            else if (lessKey=="gold")
            {
                MessageBox.ChangeToShop("金币", "招财符", "goldPk", call =>
                {
                    if (call != null)
                    {
                        if (call.AddCnt > 0)
                        {
                            if (needGrid.transform.childCount > 0)
                            {
                                foreach (Transform child in needGrid.transform)
                                {
                                    Destroy(child.gameObject);
                                }
                            }
                            lessKey = string.Empty;
                            Receive();
                        }
                    }
                }, true);
            }
            else
            {
                MessageBox.alert("材料不足", 1);
            }
            // The shop dialog reports back later through its callback, so the buttons are enabled
            // again at once. A purchase with AddCnt above zero clears lessKey and reloads through
            // Receive.
            Btn.isEnabled = true;
            AllBtn.isEnabled = true;
            return;
        }
        if (model.isMaxLevel)
        {
            MessageBox.alert("装备已达到最高级",1);
            Btn.isEnabled = true;
            AllBtn.isEnabled = true;
            return;
        }

        string reqPath = "player.equipHandler.advance";
        var req = new JsonObject();
        req.Add("eid", idx);
        NetworkManager.request(reqPath, req, (PomeloResponse cb) =>
        {
            if (cb.isOk())
            {
                if(equip!=null)
                {
                    // A single advance raises the caller's model by exactly one level.
                    equip.LevelUp(1);
                }
                StartCoroutine(OnlyFlash());
                // On success the buttons stay disabled until refresh enables them.
                StartCoroutine("refresh");
            }
            else
            {
                Btn.isEnabled = true;
                AllBtn.isEnabled = true;
                MessageBox.alert(cb.getErr(),1);
            }
        });
    }
    public void BtnIsAll()
    {
        Btn.isEnabled = false;
        AllBtn.isEnabled = false;
        // Unlike BtnHechengClick, the max-level check comes first here. The short material is also
        // read from model.lessKey rather than from the lessKey field, and the purchase callbacks
        // leave that field as it is.
        if (model.isMaxLevel)
        {
            MessageBox.alert("装备已达到最高级",1);
            AllBtn.isEnabled = true;
            Btn.isEnabled = true;
            return;
        }
        if(!model.isAdvance&&model.lessKey=="eqStoneR")
        {
            MessageBox.ChangeToShop("强化石", "强化石", "eqStoneR",call => {
                if (call != null)
                {
                    if (call.AddCnt > 0)
                    {
                        if (needGrid.transform.childCount > 0)
                        {
                            foreach (Transform child in needGrid.transform)
                            {
                                Destroy(child.gameObject);
                            }
                        }
                        Receive();
                    }
                }
            },false);
            AllBtn.isEnabled = true;
            Btn.isEnabled = true;
            return;
        }
        if (!model.isAdvance && model.lessKey == "gold")
        {
            MessageBox.ChangeToShop("金币", "招财符", "goldPk", cf =>
            {
                if (cf != null)
                {
                    if (cf.AddCnt > 0)
                    {
                        if (needGrid.transform.childCount > 0)
                        {
                            foreach (Transform child in needGrid.transform)
                            {
                                Destroy(child.gameObject);
                            }
                        }
                        Receive();
                    }
                }
            }, true);
            AllBtn.isEnabled = true;
            Btn.isEnabled = true;
            return;
        }

        string reqPath = "player.equipHandler.advance";
        var req = new JsonObject();
        req.Add("eid", idx);
        // type 1 selects the repeated advance. The response then carries the item's resulting
        // level.
        req.Add("type", 1);
        NetworkManager.request(reqPath, req, (PomeloResponse cb) =>
        {
            if (cb.isOk())
            {
                JsonObject data = cb.getData();
                int lvevl = Convert.ToInt32(data["level"]);
                // Levels gained. For example, model.level 5 and a response level of 9 give
                // LevelUp(4).
                int lv = lvevl - model.level;
                if (equip != null)
                {
                    equip.LevelUp(lv);
                }
                StartCoroutine(OnlyFlash());
                StartCoroutine("refresh");
            }
            else
            {
                AllBtn.isEnabled = true;
                Btn.isEnabled = true;
                MessageBox.alert(cb.getErr(),1);
            }
        });
    }
    
    public void BreeOpen()
    {
        // BreeUp's fields are set only after Open has run, and this panel closes last.
        BreeUp.Open(0, string.Empty);
        BreeUp.instance.currentPsBool = true;
        BreeUp.instance.currentIndex = 0;
        BreeUp.instance.currentName = "获得武魂";
        Close();
    }
    IEnumerator refresh()
    {
        // The first wait lets the flash play before the material rows are cleared. With the second
        // wait, the buttons come back 1.5 seconds after success.
        yield return new WaitForSeconds(1f);
        if (needGrid.transform.childCount > 0)
        {
            foreach (Transform child in needGrid.transform)
            {
                Destroy(child.gameObject);
            }
        }
        yield return new WaitForSeconds(0.5f);
        Btn.isEnabled = true;
        AllBtn.isEnabled = true;
        Receive();
    }
    public void ClosePanel()
    {
        Close();
    }
    public void BtnBackClick()
    {
        
    }

    protected override void OnDestroy()
    {
        // The flash effects are instantiated without a parent, so they don't go away with this
        // object and have to be destroyed here.
        DestroyFlash();
        base.OnDestroy();
    }

    IEnumerator OnlyFlash()
    {
        // Any effect from an earlier advance is destroyed first, so repeated advances don't leave
        // stacked copies.
        if (f_qianghua_back != null)
        {
            Destroy(f_qianghua_back);
        }
        GameObject prefab_b = Resources.Load("prefab2/flash/f_qianghua_back") as GameObject;
        f_qianghua_back = Instantiate(prefab_b, new Vector3(9.8f,-20f,0f), Quaternion.identity) as GameObject;
        f_qianghua_back.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);

        // The front effect appears 0.8 seconds after the back one.
        yield return new WaitForSeconds(0.8f);

        if (f_qianghua_front != null)
        {
            Destroy(f_qianghua_front);
        }
        GameObject prefab_f = Resources.Load("prefab2/flash/f_qianghua_front") as GameObject;
        f_qianghua_front = Instantiate(prefab_f, new Vector3(10f, -19.6f, 0f), Quaternion.identity) as GameObject;
        f_qianghua_front.transform.localScale = new Vector3(1f, 1f, 1f);
        ParticleRenderer[] materials = f_qianghua_front.GetComponentsInChildren<ParticleRenderer>();
        foreach (var item in materials)
        {
            foreach (var m in item.materials)
            {
                // 5000 is the top of Unity's render queue range, so these particles draw after
                // materials with lower queues.
                m.renderQueue = 5000;
            }
        }
    }
    private void DestroyFlash()
    {
        if (f_qianghua_back != null)
        {
            Destroy(f_qianghua_back);
        }
        if (f_qianghua_front != null)
        {
            Destroy(f_qianghua_front);
        }
    }
}
