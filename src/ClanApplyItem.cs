/*
 * One pending clan application. Start finds its labels, head and two buttons and fills them from
 * the apply field. Agree and refuse both go to Approval on the enclosing ClanApplyList, along with
 * this row.
 */
using UnityEngine;

public class ClanApplyItem : View 
{
	/// <summary>
	/// Must be assigned before Start, which reads it through UpdateContent.
	/// </summary>
	public ClanModel.ApplyModel apply;
	
	UILabel power;
	UILabel name;
	UILabel guoli;
	UILabel tip;
	GeneralHead Head;
	UIButton btnAgree;
	UIButton btnRefuse;
	void Start()
	{
		power = Find<UILabel>("powerSprite/paiming_number", null);
		name = Find<UILabel>("name", null);
		guoli = Find<UILabel>("guoli_label/guoli_number", null);
		tip= Find<UILabel>("talk_back/Label", null);
		Head = Find<GeneralHead>("GeneralHead", null);
		btnAgree = Find<UIButton> ("agreeBtn", null);
		btnRefuse = Find<UIButton> ("RefuseBtn", null);
		
		EventDelegate.Add(btnAgree.onClick, OnBtnAgree);
		EventDelegate.Add(btnRefuse.onClick, OnBtnRefuse);
		
		UpdateContent();
	}

	void UpdateContent()
	{
		power.text = apply.power.ToString();
		name.text = apply.name;
		guoli.text = apply.level.ToString();
		tip.text = apply.note;
		// The head is drawn from separate picture, grow and rate values rather than from a player
		// model.
		Head.pic = apply.gpic;
		Head.grow = apply.grow;
		Head.rate = apply.rate;
	}

	void OnBtnAgree()
	{
		Approval (true);
	}

	void OnBtnRefuse()
	{
		Approval (false);
	}

	void Approval(bool pass)
	{
		ClanApplyList list = NGUITools.FindInParents<ClanApplyList> (transform);
		if (list != null)
		{
			list.Approval(pass, this);
		}
	}

}
