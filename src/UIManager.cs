/*
 * Keeps a static registry of enabled managers, kept current in Start, OnEnable and OnDisable, and
 * a stack of the views each manager has opened. Open pushes a view and activates it. Back pops the
 * latest view and closes it, returning false when the stack is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIManager : MonoBehaviour {
	public static List<UIManager> list = new List<UIManager>();

	public UIManager opener;
	
	Stack<View> stack = new Stack<View> ();
	
	private new void Start() {
		if(!list.Contains(this)) {
			list.Add(this);
		}
	}
	
	new void OnEnable() {
		if(!list.Contains(this)) {
			list.Add(this);
		}
	}
	
	new void OnDisable() {
		list.Remove(this);
	}

	public void Open(View view, AnimatorType type = AnimatorType.None) {
		stack.Push(view);
		view.gameObject.SetActive (true);
	}
	
	public void Close(View view) {
	}
	
	public bool Back() {
		if(stack.Count > 0) {
			View view = stack.Pop();
			view.Close(View.AnimatorType.None);
			return true;
		}
		return false;
	}
	
	public void Replace() {
		
	}

	public enum AnimatorType {
		None = 0,
		Fade = 1,
		Move = 2,
		Scale = 3,
	}
}
