/*
 * Popup that shows ways to obtain an item. Each name in the inspector-set HowGet list activates
 * the matching child of Container/bg2 and wires it to one shared click handler. That handler
 * switches on the clicked button's name to close popups and open another view or controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class HowGetCoupon : PopupView {

   public List<string> HowGet;

    protected override string btn_close_path
    {
        get
        {
            return "Container/btnClose";
        }
    }
	// Use this for initialization
	void Start () {
        base.Start();

        Transform tran_grid = this.transform.FindChild("Container/bg2");
        UIGrid ugrid = tran_grid.GetComponent<UIGrid>();        

        // A name with no matching child is skipped, and children that are not named keep whatever
        // active state the prefab gives them.
        if (HowGet!=null)
        {
            Transform tran = null;
            HowGet.ForEach (s => {
                tran = tran_grid.FindChild(s);
                if (tran != null)
                {
                    tran.gameObject.SetActive(true);
                    EventDelegate.Add(tran.GetComponent<UIButton>().onClick,OnButtonClick);
                }
            });
        }
       
        // Repositioning comes after activation, so the grid lays out the buttons that were just
        // shown.
        ugrid.Reposition();
	}

    private void OnButtonClick()
   {
       // UIButton.current tells which of the buttons sharing this handler fired; a name outside
       // the four cases does nothing.
       UIButton clickBtn = UIButton.current;
       switch (clickBtn.name)
       {
           case "time_mission":
               {
                   PopupView.CloseAll();
                   chongji.Open();
               }
               break;
           case "first_pur":
               {
                   app.GoTo(ControllerId.Fb);
                   FbPanel.OpenFbreward = true;
               }
               break;
           case "pvp":
               { 
                    PopupView.CloseAll();
                   Util.CreateView<RankIndex>("");
               }
               break;
           case "lottery":
               { 
                   // The lottery case acts only when a JingCaiHuoDong instance exists; otherwise
                   // this popup stays open.
                   if (JingCaiHuoDong.instance != null)
                   {
                       JingCaiHuoDong.tableId = 9;
                       JingCaiHuoDong.instance.OtherCheck(9);
                       Close(View.AnimatorType.None);
                   }
               }
               break;
       }
   }
}
