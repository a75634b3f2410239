/*
 * Base row that displays one general. Start resolves each child label through virtual path
 * properties, so subclasses can point at other prefab layouts. UpdateContent then fills whichever
 * labels were found. Subclasses must call this Start before UpdateContent, since the fields stay
 * null until then.
 */
using UnityEngine;

public class BrotherGeneralListItem : ListItem<BrotherGeneralModel>
{
	GeneralHead head;
	UILabel lbName;
	UILabel lbWuli;
	UILabel lbZhili;
	UILabel lbTipo;
	UILabel lbPower;
	UILabel lbShareCount;

	/// <summary>
	/// Each path is relative to this row's transform. Override a path to match a different prefab.
	/// </summary>
	protected virtual string path_head
	{
		get
		{
			return "GeneralHead";
		}
	}

	protected virtual string path_name
	{
		get
		{
			return "name_label";
		}
	}

	protected virtual string path_wuli
	{
		get
		{
			return "wuli/num";
		}
	}

	protected virtual string path_zhili
	{
		get
		{
			return "zhili/num";
		}
	}

	protected virtual string path_tipo
	{
		get
		{
			return "tipo/num";
		}
	}

	protected virtual string path_power
	{
		get
		{
			return "shuxing1_sprite/wood_number";
		}
	}

	protected virtual string path_share_count
	{
		get
		{
			return "share/num";
		}
	}

	protected void Start()
	{
		Transform tran = transform;
		head = Util.Find<GeneralHead>(tran, path_head);
		lbName = Util.Find<UILabel>(tran, path_name);
		lbWuli = Util.Find<UILabel>(tran, path_wuli);
		lbZhili = Util.Find<UILabel>(tran, path_zhili);
		lbTipo = Util.Find<UILabel>(tran, path_tipo);
		lbPower = Util.Find<UILabel>(tran, path_power);
		lbShareCount = Util.Find<UILabel>(tran, path_share_count);
	}

	public override void UpdateContent()
	{
		// Every field is null-checked, so a prefab that lacks a child just leaves that value
		// unshown.
		if (head != null)
		{
			head.general = model;
			// The head's star child is hidden for every general in these rows.
			head.transform.FindChild("star").gameObject.SetActive(false);
		}

		if (lbName != null)
		{
			lbName.text = string.Format("{0}", model.name);
		}

		if (lbWuli != null)
		{
			lbWuli.text = string.Format("{0}", model.wuli);
		}

		if (lbZhili != null)
		{
			lbZhili.text = string.Format("{0}", model.zhili);
		}

		if (lbTipo != null)
		{
			lbTipo.text = string.Format("{0}", model.tipo);
		}

		if (lbPower != null)
		{
			lbPower.text = string.Format("{0}", model.power);
		}

		if (lbShareCount != null)
		{
			// Shows the remaining shares over the limit. For example, a limit of 5 and a count of
			// 2 give "3/5".
			lbShareCount.text = string.Format("{0}/{1}", model.ShareLimit - model.ShareCount, model.ShareLimit);
		}
	}
}
