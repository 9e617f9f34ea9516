/// <summary>
/// Work state of a ZipThread: one job at a time, Idle when none runs.
/// </summary>
public enum ZipThreadStatus
{
	Idle,
	DoingZip,
	DoingUnzip,
}
