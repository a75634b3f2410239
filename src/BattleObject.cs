/*
 * Base class for units on the battle field: it holds id, side, position and hit points, and raises
 * the HP-change callback. Its static searches pick the nearest unit from a list, using only
 * squared distances. Which units count is decided by the virtual IsActive and IsAttackable, and
 * both return false here until a subclass overrides them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 战斗单位对象基类
/// </summary>
public class BattleObject : MonoBehaviour
{
    /// <summary>
    /// Result of the searches below. sqrDistance is the squared distance from the query point, not
    /// the distance.
    /// </summary>
    public class Nearest<Type> where Type : BattleObject
    {
        public Type obj;
        public float sqrDistance;
        public Nearest(Type obj, float sqrDistance)
        {
            this.obj = obj;
            this.sqrDistance = sqrDistance;
        }
    }

    public delegate void HpChangeDelegate(int onceHp, int baseInjury, int injuryRatio, BattleObject attacker, bool isBackAttack, bool isRestrain, bool isSkill=false);

    protected float m_sqrCollisionSize;
    /// <summary>
    /// Hit points use the anti-cheat library's obscured types. m_maxHp reads and writes mInitMaxHp
    /// through them.
    /// </summary>
    protected CodeStage.AntiCheat.ObscuredTypes.ObscuredInt mInitMaxHp;
    protected CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat mHp;
    protected CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_curHp;

    protected int m_maxHp
    {
        get
        {
            return mInitMaxHp;
        }
        set
        {
            mInitMaxHp = value;
        }
    }

    /// <summary>
    /// Shared by nextObjectId and Awake. Both add 1 before reading, so the first id they give out
    /// is 2.
    /// </summary>
    private static int incrementId = 1;
    public static int nextObjectId { get { return ++incrementId; } }

    /// <summary>
    /// 单位id-直接作为hieratch
    /// </summary>
    protected int m_objectId;
    /// <summary>
    /// 攻击距离
    /// </summary>
    protected float m_collisionSize = 8;
    /// <summary>
    /// 单位类型
    /// </summary>
    protected BattleObject.ObjectType m_objectType;
    
    /// <summary>
    /// 反击阵营
    /// </summary>
    protected BattleObject.ObjectSide m_side;
    /// <summary>
    /// 是否在场上
    /// </summary>
    protected bool m_isInField;

    protected Vector2 m_pos;

    /// <summary>
    /// 服务器的战斗信息数据
    /// </summary>
    public BattleMain battleMain;

    public HpChangeDelegate onHpChange;

    public ObjectType objectType
    {
        get
        {
            return m_objectType;
        }
    }
    public ObjectSide side
    {
        get
        {
            return m_side;
        }
        set
        {
            m_side = value;
        }
    }
    public float sqrCollisionSize
    {
        get
        {
            return m_sqrCollisionSize;
        }
    }
    public float collisionSize
    {
        get
        {
            return m_collisionSize;
        }
    }
    public bool isInField
    {
        get
        {
            return m_isInField;
        }
        set
        {
            m_isInField = value;
        }
    }
    public int id
    {
        get
        {
            return m_objectId;
        }
        set
        {
            m_objectId = value;
        }
    }
    public Vector2 pos
    {
        get
        {
            return m_pos;
        }
        set
        {
            m_pos = value;
        }
    }
    public int curHp
    {
        get
        {
            return m_curHp;
        }
        set
        {
            m_curHp = value;
        }
    }
    public int maxHp
    {
        get
        {
            return m_maxHp;
        }
        set
        {
            m_maxHp = value;
        }
    }
    /// <summary>
    /// Zero or negative HP counts as dead.
    /// </summary>
    public bool isAlive
    {
        get
        {
            return m_curHp > 0;
        }
    }
    public bool isArmy
    {
        get
        {
            return objectType == ObjectType.Object_Army;
        }
    }
    /// <summary>
    /// Subscribers hear about the change first. After that, a restrained hit whose attacker is on
    /// the player side adds 1 to the controller's restrainAttackCount. When isRestrain is true,
    /// attacker must not be null.
    /// </summary>
    protected void invokeHpChangeDelegate(int onceHp, int baseInjury, int injuryRatio, BattleObject attacker, bool isBackAttack, bool isRestrain, bool isSkill=false)
    {
        if (onHpChange != null)
        {
            onHpChange(onceHp, baseInjury, injuryRatio, attacker, isBackAttack, isRestrain, isSkill);
        }

        if (isRestrain && attacker.side == ObjectSide.Object_Side_Self)
        {
            BattleController.GetInstance().restrainAttackCount ++;
        }
    }

    /// <summary>
    /// Every instance gets the next shared id as it wakes. Subclasses that override Awake must call
    /// this one to keep that.
    /// </summary>
    protected virtual void Awake()
    {
        id = (++incrementId);
    }

    public static Nearest<Type> FindNearest<Type>(Vector2 pos, List<Type> targetObjects) where Type : BattleObject
    {
        Type nearestObject = null;
        float nearestDistance = float.MaxValue;

        foreach (Type obj in targetObjects)
        {
            if (!obj.IsActive())
            {
                continue;
            }

            // The comparison uses <=, so among units at the same distance the last one in the list
            // wins. Inactive units are skipped. An empty list, or one with no active units,
            // returns null.
            if ((nearestObject == null)
                || (Vector2.SqrMagnitude(pos - obj.pos) <= nearestDistance))
            {
                nearestObject = obj;
                nearestDistance = Vector2.SqrMagnitude(pos - obj.pos);
            }
        }

        if (nearestObject == null)
        {
            return null;
        }
        else
        {
            return new Nearest<Type>(nearestObject, nearestDistance);
        }
    }

    public static Nearest<Type> FindNearest<Type>(Vector2 pos, ObjectSide targetSide, List<Type> targetObjects) where Type : BattleObject
    {
        Type nearestObject = null;
        float nearestDistance = float.MaxValue;
        foreach (Type obj in targetObjects)
        {
            // Same as the search above, but it also drops units that are not on targetSide.
            if (obj.side != targetSide)
            {
                continue;
            }

            if (!obj.IsActive())
            {
                continue;
            }

            if ((nearestObject == null)
                || (Vector2.SqrMagnitude(pos - obj.pos) <= nearestDistance))
            {
                nearestObject = obj;
                nearestDistance = Vector2.SqrMagnitude(pos - obj.pos);
            }
        }

        if (nearestObject == null)
        {
            return null;
        }
        else
        {
            return new Nearest<Type>(nearestObject, nearestDistance);
        }
    }

    //
    // 從多個敵方單位中尋求符合攻擊條件且距離最近的目標
    //
    public static Nearest<Type> FindNearestAttackable<Type>(BattleObject obj, BattleObject.ObjectSide targetSide, List<Type> objects, BattleObject unitTargetObject = null) where Type : BattleObject
    {
        // Looks only at active units on targetSide that obj can attack, given the squared
        // distance. If the preferred unitTargetObject passes those checks, it is returned at once
        // and the scan stops, even when a nearer target exists.
        Type nearestObject = null;
        float nearestDistance = float.MaxValue;
        //obj.pos是自己的位置
        foreach (Type target in objects)
        {
            if (target.side != targetSide)
                continue;

            if (!target.IsActive())
            {
                continue;
            }

            float sqrActualDistance = Vector2.SqrMagnitude(obj.pos - target.pos);
            if (obj.IsAttackable(target, sqrActualDistance))
            {
                if (target == unitTargetObject)
                {
                    nearestObject = target;
                    nearestDistance = sqrActualDistance;
                    break;
                }
                else
                {
                    if ((nearestObject == null) || (sqrActualDistance <= nearestDistance))
                    {
                        nearestObject = target;
                        nearestDistance = sqrActualDistance;
                    }
                }
            }
        }

        if (nearestObject == null)
        {
            return null;
        }
        else
        {
            return new Nearest<Type>(nearestObject, nearestDistance);
        }
    }

    /// <summary>
    /// The base returns false, so a type that does not override it never shows up in any search.
    /// </summary>
    public virtual bool IsActive()
    {
        return false;
    }

    public virtual bool IsAttackable(BattleObject targetObj, float sqrDistance = 0)
    {
        return false;
    }

    /// <summary>
    /// A point collides when it is less than 1 unit from pos.
    /// </summary>
    public virtual bool IsCollision(Vector2 pos)
    {
        return Vector2.SqrMagnitude(pos - (Vector2)this.pos) < 1f;
    }

    /// <summary>
    /// Self maps to Enemy, and any other side maps to Self.
    /// </summary>
    public static ObjectSide OtherSide(ObjectSide side)
    {
        return side == ObjectSide.Object_Side_Self ? ObjectSide.Object_Side_Enemy : ObjectSide.Object_Side_Self;
    }

    public enum ObjectType
    {
        Object_Army,
        Object_Building,
        /// <summary>
        /// Object_Type_Army is another name for Object_Army and has the same value.
        /// </summary>
        Object_Type_Army = Object_Army,
    };
    //
    // 反击阵营
    //
    public enum ObjectSide
    {
        Object_Side_Self = 1,
        Object_Side_Enemy = 2,
    }
}
