/*
 * A confirmation dialog for one shop exchange. The caller sets note, bShow, idx and gmObj before
 * Start runs. Confirming sends "player.shopHandler.mshopExchange" with idx. On success it hides
 * gmObj, animates the "getDown" sibling and closes after 0.2 s; on failure it logs an error and
 * closes.
 */
using UnityEngine;
using System.Collections;
using SimpleJson;

public class SecretBuy:View 
{
    public GameObject gmObj;
    public bool bShow = false;
    public string note=string.Empty;
    public int idx;

    UILabel lbNote;
    GameObject tips;
    GameObject trueBtn;
    GameObject falseBtn;

	// Use this for initialization
	void Start () 
    {
        tips = Find("costTip").gameObject;
        lbNote = Find<UILabel>("Label");

        trueBtn = Find("Button_true").gameObject;
        falseBtn = Find("Button_close").gameObject ;

        // Assignment, not +=, replaces any handler already on these buttons.
        UIEventListener.Get(trueBtn).onClick = BuyObj;
        UIEventListener.Get(falseBtn).onClick=ClosePanel;
        ShowInfo();
	}

    void ShowInfo()
    {
        lbNote.text = note;
        tips.SetActive(bShow);
    }
    //确定兑换
    void BuyObj(GameObject s)
    {
        // The confirm button is never re-enabled, because the dialog closes on either result.
        s.GetComponent<UIButton>().isEnabled = false;
        string cmd = "player.shopHandler.mshopExchange";
        JsonObject data = new JsonObject();
        data.Add("idx",idx);
        NetworkManager.request(cmd,data,(obj)=>
                                         {
            if(this==null)
            {
                return;
            }
            if (obj.isOk())
            {
                gmObj.SetActive(false);
                // "getDown" must be a sibling of gmObj under the same row, as in the shop's item
                // prefab.
                var bj = gmObj.transform.parent.FindChild("getDown").gameObject;              
                MoveSpritePanel.GetDown(bj,0.2f,2.5f);
                StartCoroutine(ShowRefresh()); 
            }
            else
            {
                Debug.LogError("false");
                Close(AnimatorType.None);
            }
        });
    }
    void ClosePanel(GameObject s)
    {
        Close(AnimatorType.None);
    }

    IEnumerator ShowRefresh()
    {
        yield return new WaitForSeconds(0.2f);
        Close(AnimatorType.None);
    }
}
