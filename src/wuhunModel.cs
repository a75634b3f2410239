/*
 * Holds one soul item parsed from a JSON object, without a Model base, and derives its display
 * text. Each number is converted with Convert.ToInt32 only when its key exists, leaving 0
 * otherwise. The display properties recompute on every read from wuhun_type through private
 * switches that recognise three type keys; any other or missing type makes each of them return an
 * empty string.
 */
using System;
using Object = UnityEngine.Object;
using SimpleJson;

public class wuhunModel
{
    public int wuhun_cnt;
    public int wuhun_maxCnt;
    /// <summary>
    /// The only input to the display properties; stays null when "type" is missing, which a C#
    /// switch sends to the default branch.
    /// </summary>
    public string wuhun_type;
    public int wuhun_left_cnt;
    public int wuhun_left_time;
    //新UI
    public int wuhun_idx;
    public int wuhun_fp;
    /// <summary>
    /// Count wrapped in the type's colour tag with an "X" prefix; type "wuhunN" with count 12 gives
    /// "[186f09]X12[-]".
    /// </summary>
    public string wuhun_cntColor {
        get
        {
            return ChooseWuhunNumColor(wuhun_type, wuhun_cnt);
        }
    }

    public string wuhun_leftTime
    {
        get
        {
            // Converts the stored seconds to text on each read; the value is not counted down
            // here.
            return Util.TimeSpanToStr(wuhun_left_time);
        }
    }

    public string wuhun_name
    {
        get
        {
            return ChooseWuhunName(wuhun_type);
        }
    }

    public string wuhun_border
    {
        get
        {
            return ChooseWuhunBorder(wuhun_type);
        }
    }

    public string wuhun_pic
    {
        get
        {
            return ChooseWuhunPic(wuhun_type);
        }
    }

    public string wuhun_shuoming
    {
        get
        {
            return ChooseWuhunShuoming(wuhun_type);
        }
    }


    public wuhunModel(JsonObject json)
    {
        if (json.ContainsKey("cnt"))
        {
            wuhun_cnt = Convert.ToInt32(json["cnt"]);
        }
        if (json.ContainsKey("idx"))
        {
            wuhun_idx = Convert.ToInt32(json["idx"]);
        }
        if (json.ContainsKey("left_cnt"))
        {
            wuhun_left_cnt = Convert.ToInt32(json["left_cnt"]);
        }
        if (json.ContainsKey("max_cnt"))
        {
            wuhun_maxCnt = Convert.ToInt32(json["max_cnt"]);
        }
        if (json.ContainsKey("left_time"))
        {
            wuhun_left_time = Convert.ToInt32(json["left_time"]);
        }
        if (json.ContainsKey("type"))
        {
            wuhun_type = json["type"].ToString();
        }
        if (json.ContainsKey("fp"))
        {
            wuhun_fp = Convert.ToInt32(json["fp"]);
        }
    }


    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// The three tables below use the same three keys; a new soul type needs a case in each or its
    /// text falls back to empty.
    /// </summary>
    private string ChooseWuhunName(string type)
    {
        string destination = string.Empty;
        // Key and case must match exactly; "WuhunR" would fall through to empty.
        switch (type)
        {
            case "wuhunR":
                destination = "[0070cf]蓝色武魂[-]";
                break;
            case "wuhunN":
                destination = "[186f09]绿色武魂[-]";
                break;
            case "wuhunS":
                destination = "[ab1dca]紫色武魂[-]";
                break;
            default:
                break;
        }

        return destination;
    }

    private string ChooseWuhunNumColor(string type, int num)
    {
        string destination = string.Empty;
        switch (type)
        {
            case "wuhunR":
                // The count is formatted inside the same colour tag used for the name above.
                destination = string.Format("[0070cf]X{0}[-]", num);
                break;
            case "wuhunN":
                destination = string.Format("[186f09]X{0}[-]", num);
                break;
            case "wuhunS":
                destination = string.Format("[ab1dca]X{0}[-]", num);
                break;
            default:
                break;
        }
        return destination;
    }

    private string ChooseWuhunBorder(string type)
    {
        string destination = string.Empty;
        switch (type)
        {
            case "wuhunR":
                destination = "outbox_head_blue";
                break;
            case "wuhunN":
                destination = "outbox_head_green";
                break;
            case "wuhunS":
                destination = "outbox_head_purple";
                break;
            default:
                break;
        }
        return destination;
    }

    private string ChooseWuhunPic(string type)
    {
        string destination = string.Empty;
        switch (type)
        {
            case "wuhunR":
                destination = "icon_wuhun_blue";
                break;
            case "wuhunN":
                destination = "icon_wuhun_green";
                break;
            case "wuhunS":
                destination = "icon_wuhun_purple";
                break;
            default:
                break;
        }
        return destination;
    }

    private string ChooseWuhunShuoming(string type)
    {
        string destination = string.Empty;
        switch (type)
        {
            case "wuhunR":
                destination = "中级进阶材料,用于给中级武将进阶";
                break;
            case "wuhunN":
                destination = "初级进阶材料,用于给初级武将进阶";
                break;
            case "wuhunS":
                destination = "高级进阶材料,用于给高级武将进阶";
                break;
            default:
                break;
        }
        return destination;
    }
}
