/// <summary>
/// Lists crop states in order; Count equals 5, the number of states before it.
/// </summary>
public enum CropState
{
	WaitSeeding,
	Seeding,
	Growing,
	Riped,
	StopGrowing,
	Count
}
