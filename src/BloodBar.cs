/*
 * Health bar that plays queued tweens one after another. setBlood enqueues a target value and a
 * duration, and starts playing only when the tween is idle. When a tween finishes, onFinished
 * calls PlayTween again to take the next entry. Awake starts the bar at 0 with the tween disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class BloodBar : MonoBehaviour {
	UILabel name;
	UIProgressBar progressBar;
	UISprite valueSprite;
	TweenProgress twp;
	Queue<float[]> bloodUpdates = new Queue<float[]>();
	void Awake(){
		name = transform.FindChild("name").GetComponent<UILabel>();
		valueSprite = transform.FindChild("value").GetComponent<UISprite>();
		progressBar = GetComponent<UIProgressBar>();
		twp = GetComponent<TweenProgress>();
		twp.enabled = false;
		// The false argument keeps the callback registered after it fires, so every finished tween
		// pulls the next queued update.
		EventDelegate.Add(twp.onFinished, PlayTween,false); 
		progressBar.value = 0;

	}
	void Start () {
	}
	public void setBlood(float val,float duration){
		bloodUpdates.Enqueue(new float[]{val,duration});
		// twp.enabled acts as the busy flag: while a tween runs, new values just wait in the
		// queue.
		if(twp.enabled == false){
			PlayTween();
		}
	}
	void PlayTween(){
		if(bloodUpdates.Count>0){
			float[] newBlood = bloodUpdates.Dequeue();
			Debug.LogError("PlayTween "+System.DateTime.UtcNow+" "+newBlood[0]+" "+newBlood[1]);
			float val = newBlood[0];
			float duration = newBlood[1];
			twp.to = val;
			twp.ResetToBeginning();
			// The tween always plays forward so it ends on the target; the comparison only picks the log line.
			if(twp.from < val ){
				Debug.LogError("playForward");
				twp.PlayForward();
			} else {
				twp.PlayForward();
				Debug.LogError("PlayForward lower");
			}

		}
	}
	public void setName(string playerName){
		name.text = playerName;
	}
	/// <summary>
	/// A full bar (value 1 or more) gets one sprite and anything lower gets the other.
	/// </summary>
	public void UpdateBloodBg(){
		float value = progressBar.value;
		if(value>=1f){
			valueSprite.spriteName = "bg_fight_blood_01";
		}else
		{
			valueSprite.spriteName = "bg_fight_blood_02";
		}
	}
}
