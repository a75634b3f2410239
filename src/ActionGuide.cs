/*
 * Base MonoBehaviour for one step of the guided tutorial. Once data and manager are assigned,
 * Start runs the subclass's Execute coroutine and reports the outcome to the ActionQueueManager
 * through Finish. Missing data reports failure at once. All guides share one lazily created guider
 * panel, story dialog and cursor held in static fields.
 */
using UnityEngine;
using System.Collections;

public class ActionGuide : MonoBehaviour 
{
	public ActionQueueManager manager;

	public ActionData data
	{
		get;
		set;
	}

	public bool isDone
	{
		get;
		protected set;
	}

	protected GameApplication app;
	protected bool isFinished;

	/// <summary>
	/// Static, so every guide reuses the same instances until Clear destroys the dialog and the
	/// panel.
	/// </summary>
	private static StoryDialog DialogInstance;
	private static GameObject PanelInstance;
	private static GuideCursor CursorInstance;

	public static void Clear()
	{
		if (DialogInstance != null) {
			Destroy(DialogInstance);
		}

		if (PanelInstance != null) {
			Destroy(PanelInstance);
		}
	}

	protected GameObject panelObject
	{
		get {
			if(PanelInstance == null)
			{
				PanelInstance = NGUITools.AddChild(GameApplication.instance.gameObject,
				                                   Resources.Load<GameObject>("prefab2/guide/GuiderPanel"));
			}

			return PanelInstance;
		}
	}

	protected GuiderPanel guider
	{
		get {
			return panelObject.GetComponent<GuiderPanel>();
		}
	}

	protected GuideCursor cursor
	{
		get {
			if(CursorInstance == null)
			{
				GameObject go = NGUITools.AddChild(panelObject,
				                                Resources.Load<GameObject>("prefab2/guide/cursor"));
				CursorInstance = NGUITools.AddMissingComponent<GuideCursor>(go);
				go.SetActive(false);
			}

			return CursorInstance;
		}
	}
        
	protected StoryDialog dialog
	{
		get {
			if(DialogInstance == null)
			{
				DialogInstance = StoryDialog.createDialog(null, panelObject);
				DialogInstance.IsShowMask = false;
			}

			return DialogInstance;
		}
	}

	protected Coroutine ShowDialog(string text, bool waitClick = true)
	{
		return StartCoroutine (doShowDialog (text, waitClick));
	}

	protected IEnumerator doShowDialog(string text, bool waitClick)
	{
		dialog.Show (View.AnimatorType.None);
		dialog.setPic (Resources.Load<Texture2D> ("UI/guide/guide_generals_02"));
		dialog.setText (text);

		// With waitClick false the dialog stays on screen and the caller must hide it, as the PvP
		// guide does.
		if (waitClick) {
            yield return StartCoroutine (guider.ListenClick (true));
            
			dialog.Hide(View.AnimatorType.None);
		}
	}

	protected virtual void Start()
	{
		app = GameApplication.instance;

		if (data!=null) {
			StartCoroutine(ActionExecute());
		}else{
			Finish(false);
		}
	}

	/// <summary>
	/// Subclasses usually call Finish themselves, and isFinished stops a second report here.
	/// </summary>
	private IEnumerator ActionExecute()
	{
		yield return StartCoroutine(Execute());

		if (!isFinished) {
			Finish(true);
		}
	}

	protected virtual IEnumerator Execute(){
        yield break;
    }
	
	public void Abort()
	{
		Finish (false);
	}

	/// <summary>
	/// isDone and isFinished are set before the manager is told, so the guide's state is final when
	/// FinishAction receives it.
	/// </summary>
	protected void Finish(bool done)
	{
		isDone = done;
		isFinished = true;
		manager.FinishAction (this);
	}

	/// <summary>
	/// Releases the input block only if the shared panel exists, so destroying a guide never
	/// creates the panel.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (PanelInstance != null) {
			guider.BlockInput(false);
		}
	}
}
