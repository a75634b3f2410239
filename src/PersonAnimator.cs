/// <summary>
/// A soldier's animation; the value is the Animator's "actionState" parameter (BattlePerson.Play).
/// </summary>
public enum PersonAnimator
{
	Idle	= 0,
	Run		= 1,
	Attack	= 2,
	Adjust	= 3,
	Demage	= 4,
	Dead	= 5,
	Appear	= 6,
}
