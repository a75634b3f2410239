using UnityEngine;
using SimpleJson;

/// <summary>
/// Shown when there is no guild war. Its only job is closing itself.
/// </summary>
public class NoClanFight : View {
	
	void Start (){
	
	}
	
	void Update (){
	
	}

	public void BtnClosePanel(){
		Close (View.AnimatorType.None);
	}

}
