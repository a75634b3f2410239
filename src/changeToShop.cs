/*
 * A view with a public iType string whose ClosePanel method calls the base Close.
 */
using UnityEngine;

public class ChangeToShop : View {
	
	public string iType;
	
	public void ClosePanel(){
		
		Close();
	}
}
