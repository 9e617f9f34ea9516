/// <summary>
/// Contact kinds from Chitchat (0) to Compete (4), with Count at 5.
/// </summary>
public enum ChrContactType {
    Chitchat,
    DeepTalk,
    Rapportbuilt,
    Fight,
    Compete,
    Count
}
