/*
 * On start, plays the logo sound and sets a static flag; PlayEnd sets isEnd.
 */
using UnityEngine;

public class WelcomeLogo : View {
	public static bool HasLogoShowed = false;
	public bool isEnd { get; private set; }
	void Start() {
		HasLogoShowed = true;
		SoundManager.PlaySound("welcome/logo", false);
	}
	public void PlayEnd() {
		isEnd = true;
	}
}
