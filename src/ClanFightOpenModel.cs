/*
 * Plain data holder with a count, a time, the boss's current HP and a name that starts as an empty
 * string.
 */
using UnityEngine;

public class ClanFightOpenModel 
{
    public int num;
    public int time;
    public int bossCurHp;
    public string name = string.Empty;
    public ClanFightOpenModel()
    {

    }



}
