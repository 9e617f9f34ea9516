/// <summary>
/// Dispensary window, a production room whose screen is the handwork room's: a tab root with four tabs
/// plus the production, facility and history sub-panels.
/// </summary>
public class PanelDispensary : PanelHandworkRoom
{
}
