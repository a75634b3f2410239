using UnityEngine;
using System;
using System.Collections;

public class ProgressController : MonoBehaviour {



    public delegate void OnCompleteListener();
    public OnCompleteListener completeListener;

    private GameObject front;
    private GameObject time;
    private UI2DSprite frontUi2DSprite;
    private Vector3 frontOriginalScale;

    private int totalSeconds;
    private DateTime endTime;
    private bool m_bIsPlus =  true;
    public bool isPlus
    {
        get { return m_bIsPlus; }
        set { m_bIsPlus = value ; }
    }




    /// <summary>
    /// cache the bar and label children
    /// </summary>
    void Awake() {
        front = (transform.FindChild("Front")).gameObject;
        time = (transform.FindChild("Label")).gameObject;
        frontUi2DSprite = front.GetComponent<UI2DSprite>();
        frontOriginalScale = frontUi2DSprite.transform.localScale;
    }

    void Update() {
    }

    void OnGUI() {

    }

    /// <summary>
    /// 利用Entity组件的单线程特性，使用一个coroutine更新进度条
    /// 要更新多个进度条，每个进度条对象都挂一个ProgressController组件即可
    /// </summary>
    private IEnumerator Scheduler() {
        float remainSeconds = 0;
        while ((remainSeconds = Util.timeDiff(DateTime.UtcNow, endTime)) > 0) {
            if (m_bIsPlus)
            {
                // Fill fraction of elapsed time; e.g. total 60, remaining 15 gives 0.75.
                SetPercent((totalSeconds - remainSeconds) / totalSeconds);
            }
            else
            {
                SetPercent((remainSeconds) / totalSeconds);
            }
            // set label text twice for refresh within one second 
            SetTimeLabel();
            // The coroutine wakes every half second, so the bar and label lag by at most that
            // much.
            yield return new WaitForSeconds(0.5f);
            SetTimeLabel();
        }

        // Fires once when the end time passes; it does not fire if the object is disabled first.
        if (completeListener != null) {
            completeListener();
        }
    }

    private void SetTexture(GameObject target, string spriteName) {
        if (target != null && spriteName != null) {
        }
    }

    /// <summary>
    /// 0 <= percent <= 1
    /// </summary>
    /// <param name="percent"></param>
    public void SetPercent(float percent) {
        // Only X scales, measured from the scale saved in Awake, so the bar shrinks or grows from
        // its pivot.
        percent = Mathf.Clamp(percent, 0, 1);
        frontUi2DSprite.transform.localScale = new Vector3(percent * frontOriginalScale.x, frontOriginalScale.y, frontOriginalScale.z);
    }

    public void SetTimeLabel() {
        UILabel label = time.GetComponent<UILabel>();
        label.text = Util.diffDate(endTime);
     }

    /// <summary>
    /// Start Progress Schedular
    /// </summary>
    /// <param name="totalSeconds">the original seconds count of the whole progress</param>
    /// <param name="remainSeconds">the remain seconds count of the whole progress</param>
    /// <param name="listener">called when the progress completes</param>
    /// <param name="isPlus">whether the bar fills up instead of emptying</param>
    public void StartScheduler(int totalSeconds, int remainSeconds, OnCompleteListener listener,bool isPlus) {
        this.totalSeconds = totalSeconds;
        this.completeListener = listener;
        // The extra second makes the countdown show the full remaining time before the first tick.
        endTime = DateTime.UtcNow.AddSeconds(remainSeconds + 1);
        m_bIsPlus = isPlus;
        // Each call stops an earlier coroutine before starting a new one, so only one loop runs.
        StopAllCoroutines();
        StartCoroutine(Scheduler());
    }
}
