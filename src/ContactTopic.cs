/// <summary>
/// Contact topics from Weather (0) to Weapon (7), with Count at 8.
/// </summary>
public enum ContactTopic {
    Weather,
    Interest,
    Food,
    Work,
    Martial,
    Leader,
    OtherSchool,
    Weapon,
    Count
}
