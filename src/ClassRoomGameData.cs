/// <summary>
/// Configuration record holding a classroom ID and an array of potential costs.
/// </summary>
public class ClassRoomGameData : BaseGameData
{
	public int ID;
	public float[] CostPotential;
}
