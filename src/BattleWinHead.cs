/*
 * Head card for one general on the victory screen, animating the experience gained. Start reads
 * the general, which is set directly or through the army setter, then shows the given picture or
 * downloads one. If expAdded is positive, Start applies it and compares level and progress before
 * and after. ShowExp queues one full bar per level crossed plus the final fraction, and each call
 * to CheckAndShowNextProgress tweens the bar to the next queued value while OnProgressValueChange
 * raises the level label whenever the bar reaches full.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleWinHead : MonoBehaviour {
    private BattleArmy _army;
	/// <summary>
	/// Assigning a different army also replaces general with that army's generalModel.
	/// </summary>
	public BattleArmy army
	{
		get{
		return _army;
		}
		set{
			if(_army!=value){
				_army = value;
				general = _army.generalModel;
				updateNow = true;
			}
		}
	}
	 
	public GeneralModel general;
	
    public Texture2D pic;

    /// <summary>
    /// Read only in Start, so it must be set before Start runs.
    /// </summary>
    public int expAdded = 0;

    protected UIProgressBar ExpBar;

    protected GameObject levelUp;
	
	UILabel lbLevel;

    protected Queue<float> expQueue = new Queue<float>();
    UITexture genTexture;
    NetworkTexture networkTexture;
	/// <summary>
	/// Level shown on the label while the bar animates; it starts at the general's level and goes
	/// up once per full bar.
	/// </summary>
	int progLevel = 0;
	bool updateNow = true;


    void Start()
    {
		GeneralModel gen = general;
        ExpBar = transform.FindChild("progressBar/expBar").GetComponent<UIProgressBar>();
        levelUp = transform.FindChild("levelUp").gameObject;
            
        UISprite sprite = transform.FindChild("head_frame").GetComponent<UISprite>();
 
        sprite.spriteName = gen.border;
        genTexture = Util.Find<UITexture>(this.transform, "head_sprite");
        if (pic != null)
        {
            genTexture.mainTexture = pic;
        }
        else
        {
            StartCoroutine(LoadTexture());
        }
		transform.FindChild("name").GetComponent<UILabel> ().text = gen.name;
        lbLevel = transform.FindChild("level").GetComponent<UILabel>();
        lbLevel.text = string.Format("Lv.{0}",gen.level);
		progLevel = gen.level;

        float orgProgress = gen.levelUpProgress;
        int orgLevel = gen.level;
        ExpBar.value = orgProgress;
        if (expAdded > 0)
        {
            // addExp changes the general itself, so level and levelUpProgress are read again
            // afterwards to learn how far to animate.
            gen.addExp(expAdded);
            int currLevel = gen.level;
            float currProgress = gen.levelUpProgress;
            if (currLevel != orgLevel || orgProgress != currProgress)
            {
                ShowExp(orgLevel, currLevel, orgProgress, currProgress);
            }
        }
        EventDelegate.Add(ExpBar.onChange, OnProgressValueChange);
    }
    private IEnumerator LoadTexture()
    {
		// Without a general there is no URI to load, so the head keeps whatever texture it already
		// has.
		if(general==null){
			yield break;
		}

		networkTexture = new NetworkTexture(general.getPicUri(PicType.Small));
        yield return StartCoroutine(networkTexture.Execture());
        genTexture.mainTexture = networkTexture.texture;
    }
    private void OnProgressValueChange()
    {
        // Each time the bar reaches exactly 1 counts as one level; the label stops changing once
        // progLevel passes maxLevel.
        if (ExpBar.value == 1)
        {
			progLevel++;
			if (progLevel > general.maxLevel) {
				return;
			}
			lbLevel.text = string.Format ("Lv.{0}", progLevel);
        }
    }
    private void ShowExp(int orgLevel, int currLevel, float orgProgress, float currProgress) 
	{
        // Example: going from level 3 at 0.4 to level 5 at 0.2 queues 1, 1, 0.2, which is full
        // bars for levels 3 and 4 and then the fraction reached in level 5.
        for (int i = orgLevel; i <= currLevel; i++)
        {
            if (i < currLevel)
            {
                expQueue.Enqueue(1f);
            }
            else
            {
                expQueue.Enqueue(currProgress);
            }
        }
        ExpBar.value = orgProgress;
        CheckAndShowNextProgress();
    }

    public void CheckAndShowNextProgress()
    {
        if (expQueue.Count == 0)
        {
            return;
        }
        // A full bar at the start of a step means a level was just crossed, so the level-up marker
        // is shown.
        if (ExpBar.value == 1)
        {
            if (!levelUp.activeSelf)
            {
                levelUp.SetActive(true);
            }
        }
        float val = expQueue.Dequeue();
        TweenProgress tp = ExpBar.GetComponent<TweenProgress>();
        // After a full bar the tween restarts from 0 instead of 1, so the next level fills from
        // empty.
        tp.from = ExpBar.value == 1 ? 0 : ExpBar.value;
        tp.to = val;
        tp.duration = 0.5f;
        tp.ResetToBeginning();
        tp.Play();
    }
    private void OnDestroy()
    {
        if (networkTexture!=null){
        networkTexture.Dispose();
        networkTexture = null;
        }
    }
}
