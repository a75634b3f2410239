/*
 * Container that spawns BattleWinHead cards into its child Grid. The card prefab is loaded once
 * into a static field and shared by every instance. Each new card is placed one depth above this
 * widget, and the grid is asked to reposition. One overload takes an army and an optional picture,
 * the other takes only a general.
 */
using UnityEngine;

public class BattleWinHeads : MonoBehaviour {

	static GameObject _prefabHead;
	UIGrid mGrid;
	GameObject prefabHead{
		get{
			if(_prefabHead==null){
				_prefabHead = Resources.Load("prefab/fight/win_army_head") as GameObject;
			}
			return _prefabHead;
		}
	}

	/// <summary>
	/// Looked up lazily, so Add works even when it is called before Start.
	/// </summary>
	UIGrid uiGrid{
		get{
			if(mGrid==null){
				mGrid = transform.FindChild("Grid").GetComponent<UIGrid>();
			}
			return mGrid;
		}
	}

	void Start () {
		
	}
	public BattleWinHead Add(BattleArmy army,Texture2D tex){
		GameObject created = NGUITools.AddChild(uiGrid.gameObject, this.prefabHead);
		BattleWinHead head = created.GetComponent<BattleWinHead>();
		// The new card sits one depth above the container widget so it draws on top of it.
		created.GetComponent<UIWidget>().depth = GetComponent<UIWidget>().depth + 1;
		head.army =	army;
		head.pic = tex;
		uiGrid.repositionNow = true;
		return head;
	}
	public BattleWinHead Add(GeneralModel gen){
		GameObject created = NGUITools.AddChild(uiGrid.gameObject, this.prefabHead);
		BattleWinHead head = created.GetComponent<BattleWinHead>();
		created.GetComponent<UIWidget>().depth = GetComponent<UIWidget>().depth + 1;
		head.general =	gen;
		uiGrid.repositionNow = true;
		return head;
	}
	


}
