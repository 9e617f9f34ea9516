/// <summary>
/// The entry of one trainee in a training room, keyed by character ID in
/// TrainingRoomData.TrainingChrMap. The martial art being trained is kept on the character and the
/// progress in its WorkData, so the entry holds nothing more.
/// </summary>
public class TrainingData
{
}
