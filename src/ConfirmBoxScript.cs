/*
 * Runs a confirm dialog whose CloseBtn and OkBtn children share one handler. The handler passes
 * true for OkBtn and false for any other button to the onClick delegate, and it neither hides nor
 * destroys the dialog. The text property updates the label only when the text differs.
 */
using UnityEngine;

public class ConfirmBoxScript : MonoBehaviour {
	public delegate void ConfirmClickDelegate(bool cancelOrOk = false);
	public ConfirmClickDelegate onClick;
	GameObject closeBtn;
	GameObject OkBtn;
	
	private string _text;
	UILabel label;
	
	public string text {
		get {
			return this._text;
		}
		set {
			if(this._text != value){
			    this._text = value;
			    setText(value);
			}
		}
	}
	
	void Awake() {
		
		this.closeBtn = this.transform.FindChild("CloseBtn").gameObject;
		this.OkBtn = this.transform.FindChild("OkBtn").gameObject;
		UIEventListener.Get(closeBtn).onClick += OnClick;
		UIEventListener.Get(OkBtn).onClick += OnClick;
		label = this.transform.FindChild("text").GetComponent<UILabel>();
		
	}
	
	void setText(string text) {
		label.text = text;
	}
	
	public void setTextColor(Color color) {
		label.color = color;
	}
	
	void Reposition() {
		UIAnchor[] uiAnchors =  this.GetComponentsInChildren<UIAnchor>(false);
		foreach(UIAnchor item in uiAnchors) {
			item.enabled = true;
		}
	}
	
	void OnClick(GameObject btn) 
	{
		bool cancelOrOk = false;
		bool close = true;
		// The choice goes by the clicked object's name, so renaming OkBtn would report every click
		// as cancel.
		if(btn.name == "OkBtn") {
			cancelOrOk = true;
		}
		
		if(onClick != null) {
			onClick(cancelOrOk);
		}
	}
	
	void OnDestroy() {
		// Unsubscribes from both buttons, since the listeners live on the child objects.
		UIEventListener.Get(closeBtn).onClick -= OnClick;
		UIEventListener.Get(OkBtn).onClick -= OnClick;
		this.text = null;
		closeBtn = null;
		onClick = null;
	}
}
