/*
 * A panel with one close button that closes it without animation.
 */
using UnityEngine;
using SimpleJson;

public class NoClanFight : View {
	
	void Start (){
		EventDelegate.Add (Find<UIButton> ("Container/btnClose").onClick, BtnClosePanel);
	}
	
	void Update (){
	
	}

	public void BtnClosePanel(){
		Close (View.AnimatorType.None);
	}

}
