/*
 * One soldier figure inside a BattleArmy. UpdatePosition is called on it each frame to glide it
 * toward the point SetTarget gave, turn it along its motion and pick a run, adjust, idle or attack
 * animation from the army's current one. Init must come before UpdatePosition, because speed and
 * GlobalVector read the army. The Animator's "actionState" integer holds the current
 * PersonAnimator or PersonState value.
 */
using UnityEngine;
using System.Collections;


public class BattlePerson : MonoBehaviour
{
    public int Index;
    /// <summary>
    /// Setting State sets this to 1 for IsAppear and 3 for IsDying. Other states leave it
    /// unchanged.
    /// </summary>
    public float expire;

    private Quaternion initialRotation;
    private Quaternion m_currentRotation;
    private BattleArmy m_army;
    private PersonState m_state;
    public PersonAnimator m_animType;
    private Animator m_anim;
    private Vector3 m_currentPosition;
    private Vector3 m_target;
    private Transform myTransform;

    public float orignSpeed;

    void Awake()
    {
        myTransform = transform;
        m_state = PersonState.IsAdjust;
        initialRotation = myTransform.rotation;
        m_anim = gameObject.GetComponent<Animator>();
    }

    void OnEnable()
    {
        // When the object is enabled again, the Animator's state is brought back in line with
        // m_state. IsDying plays the Dead animation.
        if (m_anim != null && m_anim.GetInteger("actionState") != (int)m_state)
        {
            m_anim.enabled = true;
            m_anim.SetInteger("actionState", m_state == PersonState.IsDying ? (int)PersonAnimator.Dead : (int)m_state);
        }
    }

    public PersonState State
    {
        set
        {
            m_state = value;
            switch (m_state)
            {
                case PersonState.IsAppear:
                    expire = 1f;
                    break;
                case PersonState.IsDying:
                    expire = 3f;
                    break;
            }
        }
        get
        {
            return m_state;
        }
    }

    public float Distance(Vector3 worldPos)
    {
        return (worldPos - m_currentPosition).magnitude;
    }

    private bool CheckReverse(Vector3 dir)
    {
        if (GlobalVector.magnitude < 1e-10f || dir.magnitude < 1e-10f)
            return false;

        // A target is ignored when the direction to it differs from the army's target vector by
        // more than 150 degrees. If either vector is near zero, nothing counts as reversed.
        return Vector3.Angle(GlobalVector, dir) > 150f;
    }

    public void Init(BattleArmy army)
    {
        m_army = army;
        // The lerp and slerp factors are fixed here from speed, with whatever state applies at
        // that moment. Example: a spear soldier in IsWalk gets 0.25 and 0.5; other soldiers in
        // IsAdjust get 0.1 and 0.2.
        upSpeed = speed;
        upSpeed2 = upSpeed * 2f;
    }

    public void SetTarget(Vector3 pos, bool force = true)
    {
        if (CheckReverse(pos - m_currentPosition))
            return;

        m_target = pos;

        // By default (force true), and while inactive or appearing, the soldier jumps straight to
        // the target. Pass force false to let UpdatePosition glide it there.
        if (!active || m_state == PersonState.IsAppear || force)
        {
            m_currentPosition = pos;
            myTransform.position = pos;
        }
    }

    private Vector3 upLocalPosition;
    private Vector3 upCurrentPosition;
    private Vector3 upVector;
    private float upSpeed;
    private float upSpeed2;

    public void UpdatePosition()
    {
        upLocalPosition = myTransform.localPosition;
        upCurrentPosition = m_currentPosition;

        // Each call covers the fraction upSpeed of the gap that is left, so the soldier slows as
        // it nears the target and never quite reaches it.
        upVector = Vector3.Lerp(m_currentPosition, m_target, upSpeed);
        myTransform.position = upVector;
        m_currentPosition = myTransform.position;

        // Outside IsAppear, the local position saved before the move is added back on top.
        // m_currentPosition was taken before that, so it leaves this out.
        if (m_state != PersonState.IsAppear)
            myTransform.localPosition += upLocalPosition;

        upVector = m_currentPosition - upCurrentPosition;
        // A move whose squared length is above 1e-5 counts as running. The soldier turns toward
        // its motion, with initialRotation applied on top, and the turn is smoothed by upSpeed2.
        if (upVector.sqrMagnitude > 1e-5f)
        {
            Quaternion r = Quaternion.LookRotation(upVector, Vector3.up) * initialRotation;
            m_currentRotation = Quaternion.Slerp(m_currentRotation, r, upSpeed2);
            myTransform.rotation = m_currentRotation;
            Play(PersonAnimator.Run);
        }
        else
        {
            if (myTransform.localRotation != Quaternion.identity)
                myTransform.localRotation = Quaternion.identity;

            if (IsDead == false)
            {
                // A soldier that has stopped moves from Run to Adjust and copies the army's Idle
                // or Attack animation. For any other army animation, or when the soldier is dead,
                // it keeps its current one.
                if (m_army.m_curAnimator == PersonAnimator.Run)
                    Play(PersonAnimator.Adjust);
                else if (m_army.m_curAnimator == PersonAnimator.Idle
                  || m_army.m_curAnimator == PersonAnimator.Attack)
                    Play(m_army.m_curAnimator);
            }
        }
    }

    public bool IsDead
    {
        // IsAppear counts too, so a figure that is appearing gets no animation switch from
        // UpdatePosition while it stands still.
        get { return State == PersonState.IsAppear || State == PersonState.IsDying || State == PersonState.IsDead; }
    }

    public Vector3 currentPosition
    {
        get { return m_currentPosition; }
    }

    public Quaternion currentRotation
    {
        get { return m_currentRotation; }
    }

    public Animator Animator
    {
        get
        {
            return m_anim;
        }
    }

    public Vector3 GlobalVector
    {
        get
        {
            return new Vector3(m_army.targetVector.x, 0, m_army.targetVector.y);
        }
    }

    public float speed
    {
        get
        {
            // Spear soldiers walk faster than the rest, and attacking is faster than any other
            // state. UpdatePosition uses this value only through what Init stored.
            if (m_army.armyType == BattleArmy.ArmyType.Army_Type_Spear && m_state == PersonState.IsWalk)
                return 0.25f;
            else if(m_state == PersonState.IsAttack)
                return 0.15f;
            else
                return 0.1f;
        }
    }

    public void PlayIdle()
    {
        m_anim.SetInteger("actionState", 0);
    }

    public void Play(PersonAnimator animType)
    {
        // Once Dead is playing, only Appear can replace it. Asking for the animation that is
        // already playing does nothing, so it is not restarted.
        if (m_animType == PersonAnimator.Dead && animType != PersonAnimator.Appear) return;
        if (m_animType == animType) return;
        m_animType = animType;
        m_anim.SetInteger("actionState", (int)animType);
    }

    public void Set(PersonAnimator label, float delay = 0)
    {
        // A delay runs through a coroutine only while the object is active. Otherwise the
        // animation plays at once and the delay is dropped.
        if (delay > 0 && active)
            StartCoroutine(_Set(label, delay));
        else
            Play(label);
    }

    IEnumerator _Set(PersonAnimator label, float delay)
    {
        yield return new WaitForSeconds(delay);
        Play(label);
    }
}
