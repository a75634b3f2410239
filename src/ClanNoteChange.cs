/*
 * Edits the clan description. Start preloads Notes into the input before hooking change tracking,
 * so the preset text doesn't trigger a count. Close and OK share one click handler keyed on the
 * button object's name. OK sends the text unless it is over the limit, keeps the button disabled
 * while waiting and copies the saved text into MyClan on success.
 */
using UnityEngine;

public class ClanNoteChange : View
{
    private UIInput input;
    private UILabel tips;
    private GameObject OkBtn;

    public string Notes;
    private string  InputNote;
    private int putLenght;
	void Start () 
    {
        tips = Find<UILabel>("Container/back_title/tipsLabel");
        input = Find <UIInput>("Container/back_title/Input");


        if(!string.IsNullOrEmpty(Notes)){
            input.value = Notes;
        }
        EventDelegate.Add(input.onChange, InputChange);
        OkBtn = Find("Container/back_title/OkBtn").gameObject;
        UIEventListener.Get (Find("Container/back_title/CloseBtn").gameObject).onClick += BtnOnclick;
        UIEventListener.Get(OkBtn).onClick += BtnOnclick;
	
	}

    void InputChange()
    {
        InputNote = input.value;
        int CurLength = Util.GetLength(InputNote);

        // Half of the space left. With a limit of 60 and a length of 40 this gives 10. Integer
        // division truncates, so a length of 61 yields 0 and still counts as within the limit.
        putLenght = (input.characterLimit - CurLength)/2;

        if(putLenght>=0)
            tips.text = string.Format("[78523A]还可以输入 [ab3e3e]{0}[-]个字[-]",putLenght);
        else tips.text =  string.Format("[78523A]您已超出 [ab3e3e]{0}[-]个字[-]", putLenght);
    }

    void BtnOnclick(GameObject s)
    {
        switch (s.name)
        { 
            case "CloseBtn":
                Close();
                break;

            case "OkBtn":

                // putLenght changes only when the user types, so an unchanged preset note stays at
                // 0 and passes.
                if (putLenght < 0)
                {
                    MessageBox.alert(string.Format("您已超出 {0}个字,修改失败", putLenght));
                    Close();
                    return;
                }

                InputNote = input.value;
                // Disabled until the reply arrives to block a second send; it is re-enabled on
                // both outcomes.
                OkBtn.GetComponent<UIButton>().isEnabled = false;
                NetworkManager.request("player.clanHandler.edit", new SimpleJson.JsonObject { 
            
                { "clan_id",Player.instance().clan_id},
                { "desc",InputNote}
                }, (obj) =>
                {
                    if (this == null)
                    {
                        return;
                    }
                    if (obj.isOk())
                    {
                        var json = obj.getData();
                        MyClan.instance.note.text = InputNote;
                        OkBtn.GetComponent<UIButton>().isEnabled = true;
                        Close();
                    }
                    else
                    {
                        OkBtn.GetComponent<UIButton>().isEnabled = true;
                    }
                });
                break;
            default: break;
        }
    }
}
