
/// <summary>
/// Tweens a UIProgressBar's value linearly from from to to, restarting whenever enabled, and uses
/// the sibling bar if none is assigned.
/// </summary>
public class TweenProgress : UITweener
{
    public UIProgressBar progress;
    public float from;
    public float to;
	public float current
	{
		get
		{
			return progress.value;
		}
		set
		{
			progress.value = value;
		}
	}

	void Awake()
	{
		if (progress == null) 
			progress = GetComponent<UIProgressBar>();
	}

	void OnEnable()
	{
		ResetToBeginning();
	}
	protected override void OnUpdate(float factor, bool isFinished)
	{
		current = from * (1f - factor) + to * factor;
	}
}
