/// <summary>
/// Social activity states from Idle (0) to Drink (6), with Count at 7.
/// </summary>
public enum ChrSocialStatus {
    Idle,
    Travel,
    Eat,
    BuyFood,
    GoRestaurant,
    Work,
    Drink,
    Count
}
