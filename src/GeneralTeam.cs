using UnityEngine;

/// <summary>
/// Groups a leader with five member slots, which start null.
/// </summary>
public class GeneralTeam {
    public GeneralModel leader; 
    public GeneralModel[] members = new GeneralModel[5];

    public GeneralTeam() {
    }
}
