/// <summary>
/// Links a patient character to its clinic building and treating doctor (-1 when none).
/// </summary>
public class ClinicPatientData
{
	public int ChrID;

	public int BuildingID;

	public int DoctorID;
}
