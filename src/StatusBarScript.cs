/*
 * Runs a status bar whose text label slides down 50 units when shown, with an optional spinning
 * loading icon and an optional animated trail of dots. setText only stores the text, which reaches
 * the label in OnShow or setDotState. The setters return this so calls can be chained.
 */
using System.Collections;
using UnityEngine;

public class StatusBarScript : View {
	public static StatusBarScript instance;
	private UILabel label;
	private TweenPosition tw;
	private Transform bar;
	private TweenRotation tweenLoading;

	private string text;
	private UIPanel panel;
	private bool mStarted;

	protected override void Awake() {
		base.Awake();
		instance = this;
		bar = Find("bar");
		label = FindLabel("text", bar);
		tw = bar.GetComponent<TweenPosition>();
		tweenLoading = this.Find<TweenRotation>("Loading", bar);
        panel = GetComponent<UIPanel>(); //最下边一横排字属于哪一块功能画面，该功能画面没有开启时，此横排字不显示
		Vector3 barPosition = bar.transform.localPosition;
	}

	/// <summary>
	/// Waiting one frame lets the bar's layout position settle before the tween's from and to are
	/// taken; mStarted then lets OnShow replay it.
	/// </summary>
	IEnumerator Start() {
		yield return null;
		Vector3 pos = bar.transform.localPosition;
		tw.from = pos;
		pos.y -= 50;
		tw.to = pos;
		mStarted = true;
		tw.Play (true);
	}

	public StatusBarScript setText(string str) {
		text = str;
		return this;
	}

	public StatusBarScript setLoadingState(bool play) {
		tweenLoading.enabled = play;
		return this;
	}

	private bool showDot = false;					
	public StatusBarScript setDotState(bool play) {
		showDot = play;
		label.text = text;
		ResetDot ();
		return this;
	}

	private int dotCount = 0;
	private float dotDelta = 0;
	private int dotMax = 5;
	private float dotUpdateTime = 0.5f;

	protected override void OnShow()
	{
		label.text = text;
		base.OnShow();
		if (mStarted) {
			tw.Play (true);
		}
	}

	/// <summary>
	/// Every 0.5 s of accumulated time adds a dot, wrapping from 5 back to 1, so the label cycles
	/// "text." through "text....."; empty text stops the animation.
	/// </summary>
	void LateUpdate() {
		if (showDot && !string.IsNullOrEmpty(text)) {
			dotDelta += Time.deltaTime;
			if (dotDelta < dotUpdateTime)
				return;
			dotCount++;
			if (dotCount > dotMax)
				dotCount = 1;
			label.text = text + new string('.', dotCount);
			dotDelta = 0;
		}
	}

	void ResetDot() {
		dotCount = 0;
		dotDelta = 0;
	}

    void OnDestroy()
    {
    }
}
