/// <summary>
/// A soldier's state. BattlePerson.OnEnable sets "actionState" to (int)state, so each state has the
/// value of its animation; IsDying has none of its own and is played as Dead.
/// </summary>
public enum PersonState
{
	IsAdjust	= PersonAnimator.Adjust,
	IsWalk		= PersonAnimator.Run,
	IsAttack	= PersonAnimator.Attack,
	IsAppear	= PersonAnimator.Appear,
	IsDead		= PersonAnimator.Dead,
	IsDying		= 100,
}
