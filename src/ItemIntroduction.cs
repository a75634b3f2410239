/*
 * Popup that describes a game item with a title, a description and an icon, plus a detail button
 * for generals, general fragments and equipment pieces. The static Show overloads create the view
 * and set type and ext. Start then finds the child widgets and calls UpdateContent, which takes
 * the base text from Defines.item_desc through GetIntroduction. That text is replaced from ext
 * when ext is a DropItemModel or BaseGeneralModel. Both detail handlers close this popup before
 * opening the next panel.
 */
using UnityEngine;

public class ItemIntroduction : PopupView
{
    public enum ItemType
    {
        Prop = 0,
    }

    /// <summary>
    /// type chooses the introduction entry and the button mode; ext holds the concrete model, which
    /// is a DropItemModel, a BaseGeneralModel or null.
    /// </summary>
    public GameItemType type {get;set;}
    public object ext {get;set;}

    private UILabel lbTitle;
    private UILabel lbDesc;
    private UIButton generalDescBtn;

    private UISprite spIconBox;
    private UISprite spIcon;

    private UIButton btn;

    static private Vector2 icon_size = new Vector2(110, 110);

    protected override string btn_close_path
    {
        get
        {
            return "Container/titleBg/closeBtn";
        }
    }

    void Start()
    {
        base.Start();

        lbTitle = Util.Find<UILabel>(cacheTran, "Container/box/Title");
        lbDesc = Util.Find<UILabel>(cacheTran, "Container/box/Desc");
        spIconBox = Util.Find<UISprite>(cacheTran, "Container/box/icon_box");
        spIcon = Util.Find<UISprite>(spIconBox.transform, "icon");
        generalDescBtn = Util.Find<UIButton>(cacheTran, "Container/box/general_descBtn");

        btn = Util.Find<UIButton>(cacheTran, "Container/btn");
        UpdateContent();
    }

    private void UpdateContent()
    {
        // GetIntroduction returns null for a type missing from Defines.item_desc, so the next line
        // requires an entry for every type shown here.
        var item = GetIntroduction(type);
        lbTitle.text = item.name;

        if (ext != null)
        {
            string desc = string.Empty;
            if (ext is DropItemModel)
            {
                DropItemModel drop = ext as DropItemModel;
                // General drops and equipment pieces supply their own name and description; other
                // drops keep the table title and use the table description.
                if (drop.is_general)
                {
                    lbTitle.text = drop.dropName;
                    desc = drop.desc;
                }
                else if (drop.type == GameItemType.EquipPiece)
                {
                    lbTitle.text = drop.dropName;
                    desc = drop.desc;
                }
                else
                {
                    desc = item.desc;
                }
            }
            else if (ext is BaseGeneralModel)
            {
                BaseGeneralModel item1 = ext as BaseGeneralModel;
                desc = item1.desc;
            }

            lbDesc.text = desc;
     
            // The icon is built as a DropItem child of the icon box, and its name label, count
            // label and collider are switched off so it only shows a picture and takes no clicks.
            DropItem icon = null;
            if (ext is DropItemModel)
            {
                icon = DropItem.Create(spIconBox.gameObject, ext as DropItemModel, ItemIntroduction.icon_size, new Vector2(0, 0));
            }
            else
            {
                icon = DropItem.Create(spIconBox.gameObject, ext as BaseGeneralModel, ItemIntroduction.icon_size, new Vector2(0, 0));
            }
            icon.name_enabled = false;
            icon.num_enabled = false;

            icon.GetComponent<BoxCollider>().enabled = false;
        }
        else
        {
            // With no model, the table description is used and the icon sprite is looked up from
            // type alone.
            lbDesc.text = item.desc;

            spIconBox.enabled = true;

            spIcon.spriteName = GameItemTools.getItemSpriteName(type);
            spIcon.gameObject.SetActive(true);
        }

        // Only General, GeneralFragment and EquipPiece turn the button on and give it a caption
        // and handler; for any other type the button stays as the prefab left it.
        switch (type)
        {
            case GameItemType.General:
            case GameItemType.GeneralFragment:
            case GameItemType.EquipPiece:
                UILabel label1 = Util.Find<UILabel>(btn.transform, "Label");
                if (type == GameItemType.GeneralFragment || type == GameItemType.General)
                {
                    // UpdateContent runs once from Start, so each handler is added to the button a
                    // single time.
                    EventDelegate.Add(btn.onClick, OpenGeneralDetail);
                    label1.text = "武将详情";
                }
                else if (type == GameItemType.EquipPiece)
                {
                    EventDelegate.Add(btn.onClick, OpenEquipDetail);
                    label1.text = "装备详情";
                }
                btn.gameObject.SetActive(true);
                break;
        }
    }

    private void OpenGeneralDetail()
    {
        Close(View.AnimatorType.None, null, true, 0.2f, 0);

        if (ext is DropItemModel)
        {
            GeneralDetailPanel.Open(ext as DropItemModel);
        }
        else
        {
            // On this branch ext is cast directly to BaseGeneralModel, so it must be one, and its
            // gid picks the general to open.
            GeneralDetailPanel.Open(((BaseGeneralModel)ext).gid);
        }
    }

    private void OpenEquipDetail()
    {
        Close(View.AnimatorType.None, null, true, 0.2f, 0);

        DropItemModel drop = ext as DropItemModel;
        // The equipment detail opens only for a drop with a positive eid; otherwise the click just
        // closes this popup.
        if (drop != null && drop.eid > 0)
        {
            EquipmentDetail.Open(drop.eid);
        }
    }

    public static ItemIntroduction Show(DropItemModel item)
    {
        var popup = Util.CreateView<ItemIntroduction>(string.Empty);
        // type and ext are set before Start runs, so UpdateContent sees them; the popup then opens
        // with a 0.2 second scale animation.
        popup.type = item.type;
        popup.ext = item;

        popup.Show(View.AnimatorType.Scale, null, null, 0.2f, 0);

        return popup;
    }

    public static GameItemIntroduction GetIntroduction(GameItemType type)
    {
        GameItemIntroduction item = null;
        // TryGetValue leaves item null when the type is absent, so callers get null instead of an
        // exception.
        Defines.item_desc.TryGetValue(type, out item);

        return item;
    }

    public static ItemIntroduction Show(BaseGeneralModel gen)
    {
        var popup = Util.CreateView<ItemIntroduction>(string.Empty);
        // A general model is always introduced as a general fragment, which gives it the
        // general-detail button; this overload returns the popup without calling Show.
        popup.type = GameItemType.GeneralFragment;
        popup.ext = gen;

        return popup;
    }
}
