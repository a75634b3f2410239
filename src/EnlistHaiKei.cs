/*
 * Forwards OpenPanel to the tavern shop singleton's ActiveTenGeneral.
 */
using UnityEngine;

public class EnlistHaiKei : MonoBehaviour 
{
	void Start () 
    {
	
	}

    void OpenPanel()
    {
        Shop_Jiuguan.instance.ActiveTenGeneral();
    }
}
