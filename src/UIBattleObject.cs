/*
 * Base overlay that keeps a health display above a battle object. Awake gets a follow container
 * from BattleMain that tracks this transform through the battle camera. Start calls
 * initBattleObjectInfo, which subclasses override to create armyInfo inside uiContainer.
 * LateUpdate refreshes the bar and hides it at zero health, and enabling or disabling the object
 * shows or hides the display with it.
 */
using UnityEngine;

public class UIBattleObject : MonoBehaviour
{
	
	public BattleMain battleMain;
	protected BattleObject battleObject;

	
	
	private GameObject FollowContainer;
	public GameObject uiContainer;
	
	private UIFollowTarget followTarget;

	protected static Color normalBloodColor = new Color(98.0f / 255.0f, 232.0f / 255.0f, 0.0f / 255.0f);
	protected static Color enemyBloodColor = new Color (238.0f / 255.0f, 61.0f / 255.0f, 61.0f / 255.0f);
	
	protected ArmyInfo armyInfo;

	
	protected virtual void Awake ()
	{
		battleObject = GetComponent<BattleObject>();
		battleMain 	 = battleObject.battleMain;
		// Falls back to the BattleMain singleton when the battle object holds no reference.
		if(battleMain == null)
		{
			this.battleMain = BattleMain.instance;
		}
		initUIContainer();
	}
	
	protected virtual void Start ()
	{
		initBattleObjectInfo();
	}
	
	private void initUIContainer ()
	{
		FollowContainer = battleMain.createArmyFollowContainer(battleObject);
		followTarget 	= FollowContainer.GetComponent<UIFollowTarget>();
		followTarget.target = transform;
		followTarget.gameCamera = BattleController.GetInstance().gameCamera;
		FollowContainer.SetActive(true);
		followTarget.enabled = true;
		// Subclasses add their widgets under this Container child.
		uiContainer = FollowContainer.transform.FindChild("Container").gameObject;
	}
	
	protected virtual void OnEnable ()
	{
		if(followTarget != null)
		{
			followTarget.enabled = true;
		}
		// OnEnable runs before Start, so on the first enable armyInfo does not exist yet. Only
		// later enables show it again.
		ShowArmyInfo();
	}
	
	private void HideArmyInfo ()
	{
		if(armyInfo != null && armyInfo.gameObject.activeSelf)
		{
			armyInfo.gameObject.SetActive(false);
		}
	}
	private void ShowArmyInfo ()
	{
		if(armyInfo != null && !armyInfo.gameObject.activeSelf)
		{
			armyInfo.gameObject.SetActive(true);
		}
	}
	/// <summary>
	/// Only an active display is refreshed. Once it is hidden at zero health, it stays hidden until
	/// OnEnable shows it again.
	/// </summary>
	protected virtual void LateUpdate ()
	{
		if(armyInfo != null && armyInfo.gameObject.activeSelf)
		{
			updateBlood();
			if(battleObject.curHp <= 0)
			{
				HideArmyInfo();
			}
		}
		
	}
	
	protected virtual void OnDisable() 
	{
		if(followTarget != null)
		{
			followTarget.enabled = false;
		}
		HideArmyInfo();
	}
	
	protected virtual void OnDestroy(){
		if(FollowContainer != null)
		{
			Destroy(FollowContainer);
		}
	}
	
	protected virtual void initBattleObjectInfo () {
		
	}
	/// <summary>
	/// The fill is curHp over maxHp, so 300 of 1200 gives 0.25. armyInfo must exist before this
	/// runs.
	/// </summary>
	protected virtual void updateBlood () {
		armyInfo.setBlood ((float)battleObject.curHp / (float)battleObject.maxHp);
	}
}
