/*
 * Marks a horse, spear or archer unit mesh and finds the BattleArmy that owns it by looking at the
 * transform two levels up.
 */
using UnityEngine;

public class BattleMesh : MonoBehaviour
{

    //mesh类别
    public enum BattleMeshType
    {
        Battle_Mesh_Horse,   //马
        Battle_Mesh_Spear,   //矛
        Battle_Mesh_Archor   //弓
    };

    [SerializeField]
    public BattleMeshType type; //类型
    
    /// <summary>
    /// Every mesh type takes the same path: it gets the grandparent object's BattleArmy. The result
    /// is null when the mesh has fewer than two ancestors or when the grandparent has no
    /// BattleArmy.
    /// </summary>
    public BattleArmy FindArmyByMesh()
    {
        GameObject targetObj = null;
        BattleArmy targetArmy = null;
        switch (type)
        {
            case (BattleMeshType.Battle_Mesh_Archor):
                if (gameObject.transform.parent != null && gameObject.transform.parent.parent != null)
                {
                    targetObj = gameObject.transform.parent.parent.gameObject;
                }
                if (targetObj != null)
                {
                    targetArmy = targetObj.GetComponent<BattleArmy>();
                }
                break;
            case (BattleMeshType.Battle_Mesh_Horse):
                if (gameObject.transform.parent != null && gameObject.transform.parent.parent != null)
                {
                    targetObj = gameObject.transform.parent.parent.gameObject;
                }
                if (targetObj != null)
                {
                    targetArmy = targetObj.GetComponent<BattleArmy>();
                }
                break;
            case (BattleMeshType.Battle_Mesh_Spear):
                if (gameObject.transform.parent != null && gameObject.transform.parent.parent != null)
                {
                    targetObj = gameObject.transform.parent.parent.gameObject;
                }
                if (targetObj != null)
                {
                    targetArmy = targetObj.GetComponent<BattleArmy>();
                }
                break;
        }

        return targetArmy;
    }

    void Start()
    {
        // Moves the capsule collider's centre to this object's origin. It needs a CapsuleCollider
        // on the same object.
        CapsuleCollider cc = GetComponent<CapsuleCollider>();
        cc.center = Vector3.zero;
    }
}
