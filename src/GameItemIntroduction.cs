/*
 * A name and description pair that GameItemTools looks up by item type.
 */
using UnityEngine;

public class GameItemIntroduction : Model {

	public GameItemIntroduction(){}

    public string name { get; set; }
    public string desc { get; set; }
}
