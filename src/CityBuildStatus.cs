/// <summary>
/// City build status, either Building (0) or Finished (1); Count is 2.
/// </summary>
public enum CityBuildStatus {
    Building,
    Finished,
    Count
}
