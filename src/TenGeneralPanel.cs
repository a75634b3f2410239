using UnityEngine;
using SimpleJson;

public class TenGeneralPanel : View {

    // Use this for initialization
    void Start () {
	
	}
	
    protected override void Awake()
    {
        base.Awake();
    }

}
