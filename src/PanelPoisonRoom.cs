/// <summary>
/// Building panel that hosts a PanelBuildingRoot with two content tabs, plus buttons for making
/// poison and applying poison. Each button first asks the character model for dispatchable
/// characters. If none are returned, it shows a localized floating message instead of opening the
/// MakePoison or Empoison panel.
/// </summary>
public class PanelPoisonRoom : PanelBase
{
    /// <summary>
    /// Parallel arrays: each index pairs a tab label with the transform name of that tab's content
    /// root.
    /// </summary>
    private readonly string[] ContentRootNames = new string[] { "介绍", "炼毒" };
    private readonly string[] ContentRootTransNames = new string[] { "SummaryRoot", "PoisonRoot" };
    private int BuildingID;
    public override void Init(params object[] args)
    {
        mContainer["MakePoisonBtn"].SetButtonOnClick(OnMakePoisonBtn);
        mContainer["EmpoisonBtn"].SetButtonOnClick(OnEmpoisonBtn);
    }
    public override void Show(params object[] args)
    {
        // args[0] must be the boxed int building ID.
        BuildingID = (int)args[0];
        var rootComponent = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        rootComponent.Init(this, BuildingID, ContentRootNames, ContentRootTransNames);
    }
    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
    }
    public override void UnInit()
    {
    }
    private void OnMakePoisonBtn()
    {
        // The pooled list is returned when the using block ends, before the next panel opens.
        using (ListPool<int>.Block(out var memberIDList))
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchableChrList(32, memberIDList);
            if (memberIDList.Count == 0)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("974"));
                return;
            }
        }
        // MakePoison is opened with the vault as its inventory type.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.MakePoison, new object[] { InventoryType.Vault });
    }
    private void OnEmpoisonBtn()
    {
        using(ListPool<int>.Block(out var memberIDList))
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchableChrList(-1, memberIDList);
            if (memberIDList.Count == 0)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("975"));
                return;
            }
        }
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Empoison, new object[] { true });
    }
}
