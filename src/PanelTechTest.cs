/// <summary>
/// Shows read-only readouts of the fixed test values and flags taken from TechnologyModel. Show
/// fills both lists, and Update refills them whenever it runs, so the text follows changes in the
/// model. Each list gets one row per name in Consts, in array order.
/// </summary>
public class PanelTechTest : PanelBase
{
    private static class Consts
    {
        public const string ModuleId = "House";
        /// <summary>
        /// Each name is passed to GetValue or GetFlag, and the rows appear in this array order.
        /// </summary>
        public static string[] Values = new string[] { "TestValue0", "TestValue1" };
        public static string[] Flags = new string[] { "TestFlag0", "TestFlag1" };
    }

    private static class UIElement
    {
        public const string CloseBtn = "CloseBtn";
        public const string ValueList = "ValueList";
        public const string FlagList = "FlagList";

        public const string NameText = "NameText";
        public const string ValueText = "ValueText";
        public const string FlagText = "FlagText";
    }

    public override void Init(params object[] args)
    {
        mContainer[UIElement.CloseBtn].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });

        mContainer[UIElement.ValueList].ItemList.Init(null);
        mContainer[UIElement.FlagList].ItemList.Init(null);
    }

    public override void Show(params object[] args)
    {
        UpdateValueList();
        UpdateFlagList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    private void UpdateValueList()
    {
        // Clearing first means each refill replaces all rows instead of appending to them.
        ItemList itemList = mContainer[UIElement.ValueList].ItemList;
        itemList.Clear(true);
        foreach (string valueName in Consts.Values)
        {
            var container = new TransformContainer(itemList.InstantiateItem(-1, true));
            container[UIElement.NameText].Text.text = valueName;
            // The value is turned into text by concatenating it with an empty string, which uses
            // the current culture.
            container[UIElement.ValueText].Text.text = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue(valueName) + string.Empty;
        }
    }

    private void UpdateFlagList()
    {
        ItemList itemList = mContainer[UIElement.FlagList].ItemList;
        itemList.Clear(true);
        foreach (string flagName in Consts.Flags)
        {
            var container = new TransformContainer(itemList.InstantiateItem(-1, true));
            container[UIElement.NameText].Text.text = flagName;
            container[UIElement.FlagText].Text.text = SingletonMonoBehaviour<TechnologyModel>.Instance.GetFlag(flagName) + string.Empty;
        }
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Destroys and re-creates every row in both lists on each call, so each readout shows the
    /// model's state at that call.
    /// </summary>
    private void Update()
    {
        UpdateValueList();
        UpdateFlagList();
    }
}
