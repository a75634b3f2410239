/*
 * Shows an optional logo and then the welcome view. autoPlayBgm is off, so the music starts only
 * through the PlayBgm call after the welcome view is created. The logo is shown only when
 * Defines.ShowLogo is set and WelcomeLogo says it has not been shown yet.
 */
using System.Collections;
using UnityEngine;

public class WelcomeController : Controller
{
	public override ControllerId cid { get { return ControllerId.Welcome; } }

	public override string bgm
	{
		get
		{
			return "bgm/welcome";
		}
	}

	protected override bool autoPlayBgm
	{
		get
		{
			return false;
		}
	}

	private static bool IsLogoShowed = false;

	private IEnumerator Start ()
	{
		StartCoroutine(base.Start());
		if (Defines.ShowLogo && !WelcomeLogo.HasLogoShowed) {
			var logo = Util.CreateView<WelcomeLogo>();
			while (!logo.isEnd) {
				yield return null;
			}
			logo.Hide();
		}

		var welcome_view_prefab = Resources.Load<GameObject>("prefab2/welcome/Welcome");
		var welcome_view = NGUITools.AddChild(gameObject, welcome_view_prefab);
		objects.Add(welcome_view);

		PlayBgm();
		OnInited(false);
	}
}
