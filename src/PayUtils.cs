using UnityEngine;


/// <summary>
/// Pay utils. provides third pay platform transaction functions
/// </summary>
public class PayUtils
{
    public PayUtils()
    {

    }

    /// <summary>
    /// Setup alipay transaction
    /// </summary>
    /// <param name="billno">Items purchase list index</param>
    public static void Alipay(int billno)
    {
        // For example, billno 3 gives GateUrl + "alipay?billno=3", so GateUrl must end with a
        // slash.
        var url = string.Format("{0}alipay?billno={1}", GameApplication.GateUrl, billno);
        Debug.Log("url:" + url);
        // Works only on an Android player, where the URL is passed to the alipay method of the
        // Java WebBridge singleton.
        AndroidJavaClass webBridgeClass = new AndroidJavaClass("com.ilanvario.sanguozhi.WebBridge");
        AndroidJavaObject webBridgeObj = webBridgeClass.CallStatic<AndroidJavaObject>("getInstance");
        webBridgeObj.Call("alipay", url);
    }

}
