/// <summary>
/// Builds a fight record from one JSON object: a general parsed from that same object, plus integer
/// hurt and multi.
/// </summary>
public class FightRecordModel
{
    public GeneralModel genmodel;
    public int hurt;
    public int multi;
    public FightRecordModel(SimpleJson.JsonObject json) {
        genmodel = new GeneralModel(json);
        hurt = System.Convert.ToInt32(json["hurt"]);
        multi = System.Convert.ToInt32(json["multi"]);
    }
}
