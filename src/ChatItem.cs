/*
 * One chat message row, whose model must be set before Start reads it. Start formats the content
 * and shrinks single-line labels to their natural size. It then builds either a user header with a
 * name and a clickable head, or, for other flags, an action button. btn_type records what the
 * button does: 1 invites the sender to the admin's clan, 2 applies to join the sender's clan, and
 * 0 calls AskForPublishHongbao on the enclosing ChatPanel.
 */
using UnityEngine;

public class ChatItem : MonoBehaviour
{
	UILabel lbContent;
	GeneralHead head;
	UILabel lbName;
	UIButton btn;
	UILabel btnLabel;
	
	public bool is_self
	{
		get;
		set;
	}

	public ChatModel model
	{
		get;
		set;
	}

	void Start()
	{
		Transform tran = transform;
		lbContent = Util.Find<UILabel>(tran, "content");

		ChatModel.Flag base_type = model.flag;
		Player me = Player.instance();

		if (model.flag == ChatModel.Flag.User)
		{
			lbContent.text = string.Format("{0}", model.content);
		}
		else
		{
			// Non-user messages are wrapped in NGUI black colour tags.
			lbContent.text = string.Format("[000000]{0}[-]", model.content);
		}

		string temp = string.Empty;
		// Wrap writes the wrapped text into temp. When that text has one line or fewer, the label
		// shrinks to fit, and longer text keeps the prefab's size.
		lbContent.Wrap(lbContent.text, out temp);
		
		if (temp.Split(new char[]{'\n'}).Length <= 1)
		{
			lbContent.AssumeNaturalSize();
		}

		if (base_type == ChatModel.Flag.User)
		{
			lbName = Util.Find<UILabel>(tran, "name");
			lbName.text = model.name;
			head = Util.Find<GeneralHead>(tran, "GeneralHead");
			head.playerModel = model;
			UIEventListener.Get(head.gameObject).onClick += OnHeadClick;
		}
		else
		{
			btn = Util.Find<UIButton>(tran, "btn");
			btnLabel = Util.Find<UILabel>(btn.transform, "Label");

			// Admins see an invite for a sender with no clan, and a viewer without a clan sees a
			// join button for a sender who has one. Otherwise btn_type stays 0.
			if (me.isClanAdmin && model.clan_id == 0)
			{
				btn_type = 1;
			}
			else if (model.clan_id > 0 && me.clan_id == 0)
			{
				btn_type = 2;
			}

			switch (btn_type)
			{
			case 1:
				btnLabel.text = "邀请";
				btnLabel.spacingX = 8;
				btn.normalSprite = "btn_06";
				btn.disabledSprite = "btn_06_disable";
				break;
			case 2:
				btnLabel.text = "我要入会";
				btnLabel.spacingX = 8;
				btn.normalSprite = "btn_06";
				btn.disabledSprite = "btn_06_disable";
				break;
			default:
				btnLabel.text = "我也要发";
				btnLabel.spacingX = 8;
				btn.normalSprite = "btn_05_over";
				btn.disabledSprite = "btn_05_disable";
				break;
			}

			if (btn.isEnabled)
			{
				EventDelegate.Add(btn.onClick, OnBtnClick);
			}
		}
	}

	void OnHeadClick(GameObject go)
	{
		UserDetail ud = Util.CreateView<UserDetail>();

		ud.player = model;

		ud.Show(View.AnimatorType.Fade, null, null, 0.2f);
	}

	void OnBtnClick()
	{
		if (btn_type == 2)
		{
			Player.instance().ApplyJoinClan(model.clan_id, delegate(PomeloResponse resp) {
				// The reply may arrive after this row is destroyed. Unity's null comparison is
				// then true, and the label update is skipped.
				if (this == null) return;
				btnLabel.text = "已申请";
				btnLabel.spacingX = 1;
			});

			// The button is disabled right after the request is sent, before any reply arrives.
			btn.isEnabled = false;
		}
		else if (btn_type == 1)
		{
			NetworkManager.request("player.clanHandler.invite", new SimpleJson.JsonObject()
			{
				{"clan_id", Player.instance().clan_id},
				{"tid", model.pid}
			}, delegate(PomeloResponse resp) {
				if (this == null) return;
				btnLabel.text = "已邀请";
				btnLabel.spacingX = 1;
			});

			btn.isEnabled = false;
		}
		else
		{
			ChatPanel panel = NGUITools.FindInParents<ChatPanel>(transform);
			if (panel != null)
			{
				panel.AskForPublishHongbao();
			}
		}
	}
	
	int btn_type;
}
