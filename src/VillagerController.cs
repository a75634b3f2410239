/*
 * Drives one villager sprite on the home map through a small Move, Work and Sleep state machine
 * that Update advances each frame. Move queues path points, and Update moves between them, turning
 * the sprite and choosing an animation prefix from the heading. At the last point, MoveEnd starts
 * work or, after BackToHome, destroys the object. Drawing depth is kept two above a building found
 * in homeController's list, so homeController must be assigned before Start runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;  // for NonSerialized 

public class VillagerController : MonoBehaviour
{
	public enum States
	{
		Idle,
		Move,
		Work,
		Sleep
	}

    [NonSerialized]
    public HomeController homeController;

	public enum Types
	{
		Farmer = 0,
		Villager1 = 1,
		Villager2 = 2,
		Villager3 = 3,
	}

	private UIWidget mWidget;
	private UISpriteAnimation mAnimtion;

	
	private Transform tranCached;
	private bool mStarted = false;
	
	private float m_speed = 1f;
	public float speed {
		get {
			return m_speed;
		}
		set {
			m_speed = value;
		}
	} 
	
	public int depth {
		get {
			if(mWidget != null) return mWidget.depth;
			return -1;
		}
		set {
			if(mWidget != null) {
				mWidget.depth = value;
			}
			
		}
	}

	/// <summary>
	/// The villager starts asleep, so VillagerManager sends it off on its first pass.
	/// </summary>
	private States mState = States.Sleep;
	private Types m_type;
	public Types type {
		get {
			return m_type;
		}
		set {
			m_type = value;
			// Setting type also resets speed: Farmer 2, Villager1 1, Villager2 1.1, Villager3 1.2.
			switch(m_type) {
			case Types.Farmer:
				m_speed = 2f;
				break;
			case Types.Villager1:
				m_speed = 1f;
				break;
			case Types.Villager2:
				m_speed = 1.1f;
				break;
			case Types.Villager3:
				m_speed = 1.2f;
				break;
			}
		}
	}
	
	
	public States state {
		get {
			return mState;
		}
		set {
			mState = value;
		}
	}
	
	private float mMoveTimer = 0f;
	
	private float mWorkTimer = 0f;
	public float workTimer {
		get {
			return mWorkTimer;
		}
	}
	
	private Queue<Vector3> mPath = null;
	private Vector3 mCurrPos;
	private Vector3 mNextPos;
	private bool mWork = false;
	private bool mSleep = false;
	private float mRate = 1f;
	
	
	[System.NonSerialized]
	public VillagerManager manager;
	
	void Awake() {
		mWidget = GetComponent<UIWidget>();
		mAnimtion = GetComponent<UISpriteAnimation>();
	}
	
	void Start() {
		mStarted = true;
		tranCached = transform;
		
		UpdateDepth();
		
		StartCoroutine(SetFarmerDepth());
	
	}
	
	
	IEnumerator SetFarmerDepth() {
		yield return new WaitForSeconds(2f);
		UpdateDepth();
	}
		
	
	void Update() {
		switch(mState) {
		case States.Move:
			// Being within 5 units of the target counts as arrival. The next point is then
			// dequeued, or the villager snaps to the final point and MoveEnd runs.
			if(Vector3.Distance(transform.localPosition, mNextPos) < 5f) { // 到达了该点
				if(mPath.Count > 0) {
					mNextPos = mPath.Dequeue();
					mCurrPos = transform.localPosition;
					mMoveTimer = 0;
					mRate = Vector3.Distance(mCurrPos, mNextPos) / 64;
				} else {
					transform.localPosition = mNextPos;
					MoveEnd();					
				}
			} else {
				// mRate makes speed a rate per 64 units. A 128-unit leg at speed 1 gives mRate 2,
				// so mMoveTimer reaches 1 and Lerp finishes the leg in about 2 seconds.
				mMoveTimer += Time.deltaTime * speed / mRate;
				transform.localPosition = Vector3.Lerp(mCurrPos, mNextPos, mMoveTimer);
				// The heading is the angle from the right axis, made negative when moving down,
				// giving -180 to 180 degrees.
				Vector3 local = mNextPos - transform.localPosition;
				float degree = Vector3.Angle(local, Vector3.right);
				if(local.y < 0) degree = -degree;
				SwitchDirection(degree);
			}
			UpdateDepth();
			break;
		case States.Work:
			mWorkTimer += Time.deltaTime;
			break;
		case States.Sleep:
			break;
		}
	}

	private void UpdateDepth() {
	 	 if(!mStarted) return;
         if(homeController == null) {
             throw new UnassignedReferenceException(
                 "homeController"); 
         }

         // Takes the first building whose widget centre, lowered by building.offset percent of its
         // height, lies above the villager in world space. The villager is drawn two depths above
         // that building and keeps its depth when none matches.
         List<Transform> list = homeController.BuildingTranformList;
         Transform tran = list.Find(t => {
            Building building = t.GetComponent<BuildingController>().dataSource;
            UIWidget widget = t.GetComponent<UIWidget>();
            Vector3 center = widget.localCenter;
            center.y -= widget.height * building.offset / 100f;
			return  t.TransformPoint(center).y > tranCached.position.y;
         });
         
         if(tran != null) {
             depth = tran.GetComponent<UIWidget>().depth + 2;
         }
	}
	
	private void ChangeState(States state) {
		mState = state;
	}
	
	
	// 根据角度改变方向
	private void SwitchDirection(float degree) {
		// The prefix is a per-type letter and underscore followed by a direction word. A Y
		// rotation of 180 mirrors the sprite for rightward headings.
		degree = Mathf.RoundToInt(degree);
		string dir_str = string.Empty;
		switch(m_type) {
		case Types.Farmer:
			dir_str = "w_";
			break;
		case Types.Villager1:
			dir_str = "f_";
			break;
		case Types.Villager2:
			dir_str = "s_";
			break;
		case Types.Villager3:
			dir_str = "g_";
			break;
		}
		if(degree > 80 && degree < 100) {
			if(type == Types.Farmer) {
				dir_str += "up";
			} else {
				dir_str += "xieshang";
			}
			transform.eulerAngles = Vector3.zero;
		} else if(degree > -100 && degree < -80) {
			if(type == Types.Farmer) {
				dir_str += "down";
			} else {
				dir_str += "xiexia";
			}
			transform.eulerAngles = Vector3.zero;
		} else if(degree > -10 && degree < 10) { // 向右向下走
			if(type == Types.Farmer) {
				dir_str += "left";
			} else if(degree > -10) {
				dir_str += "xiexia";
			} else {
				dir_str += "xieshang";
			}
			transform.eulerAngles = new Vector3(0, 180, 0);
		} else if(degree > 170 || degree < -170) { // 向左
			if(type == Types.Farmer) {
				dir_str += "left";
			} else if(degree > 170) {
				dir_str += "xieshang";
			} else {
				dir_str += "xiexia";
			}
			transform.eulerAngles = Vector3.zero;
		} else if(degree > 10 && degree < 80) { // 向着右上方走
			dir_str += "xieshang";
			transform.eulerAngles = new Vector3(0, 180, 0);
		} else if(degree > 100 && degree < 170) { // 向着左上方走
			dir_str += "xieshang";
			transform.eulerAngles = Vector3.zero;
		} else if(degree < -10 && degree > -80) { // 向着右下方走
			dir_str += "xiexia";
			transform.eulerAngles = new Vector3(0, 180, 0);
		} else if(degree < -100 && degree > -170) { // 向着左下方走
			dir_str += "xiexia";
			transform.eulerAngles = Vector3.zero;
		}
		mAnimtion.namePrefix = dir_str;
		
	}
	
	private void Move(List<Vector3> positions) {
		// A null or empty list leaves the state and path unchanged.
		if(positions == null || positions.Count == 0) {
			return;
		}
		mState = States.Move;
		mPath = new Queue<Vector3>();
		for(int i = 0; i < positions.Count; ++i) {
			Vector3 position = positions[i];
			mPath.Enqueue(position);
		}
		
		mNextPos = mPath.Dequeue();
		mCurrPos = transform.localPosition;
		mMoveTimer = 0;
		mRate = Vector3.Distance(mCurrPos, mNextPos) / 64;
	}
	
	// 到达了目的地
	private void MoveEnd() {
		// mWork is checked before mSleep. BackToHome clears mWork, so the return trip ends in
		// Sleep.
		if(mWork) {
			Work();
		} else if(mSleep) {
			Sleep();
		}
	}
	
	/// <summary>
	/// 开始执行工作
	/// </summary>
	private void Work () {
		mState = States.Work;
		// Once mWork is cleared, a later MoveEnd acts only if MoveToWork or BackToHome sets a flag
		// again. mWorkTimer restarts so VillagerManager can time the work.
		mWork = false;
		switch(m_type) {
		case Types.Farmer:
			mAnimtion.namePrefix = "w_work";
			break;
		case Types.Villager1:
			mAnimtion.namePrefix = "f_idel";
			break;
		case Types.Villager2:
			mAnimtion.namePrefix = "s_idel";
			break;
		case Types.Villager3:
			mAnimtion.namePrefix = "g_idel";
			break;
		}
		
		mWorkTimer = 0;
	}
	
	/// <summary>
	/// 执行完毕, 现在要回家睡觉
	/// </summary>
	private void Sleep () {
		mState = States.Sleep;
		mSleep = false;
		
		// Sleep ends the villager by destroying its game object.
		Destroy(gameObject);
	}
	
	/// <summary>
	/// 开始工作，从家走向某个位置
	/// </summary>
	public void MoveToWork (List<Vector3> positions) {
		mWork = true;
		Move(positions);
	}
	
	/// <summary>
	/// 工作结束，从工作的位置返回家里
	/// </summary>
	public void BackToHome(List<Vector3> positions) {
		mSleep = true;
		mWork = false;
		Move(positions);
	}
	
	/// <summary>
	/// Places the villager and starts work at once without moving. Before Start has run,
	/// UpdateDepth returns without doing anything.
	/// </summary>
	public void WorkAt(Vector3 position) {
		transform.localPosition = position;
		UpdateDepth();
		Work();
	}
}
