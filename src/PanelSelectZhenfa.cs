/*
 * Lists every entry of ZhenFaMap by name and passes the clicked entry's ID to the callback
 * received in Show, then closes. Rows are reused by index, and TrimItem is given the number used.
 */
using UnityEngine.Events;

public class PanelSelectZhenfa : PanelBase
{
    public ItemList ItemList;
    System.Action<string> Callback;

    public override void Init(params object[] args)
    {
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

        ItemList.Init();
    }

    public override void Show(params object[] args)
    {
        // Show expects the callback as args[0].
        Callback = args[0] as System.Action<string>;
        ShowList();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {

    }

    void ShowList()
    {
        int itemIndex = 0;

        foreach (var kv in BattleModel.Instance.mGameData.ZhenFaMap)
        {
            // A fresh local on each iteration, so each button captures its own entry.
            var zhenfa = kv.Value;
            var container = mContainer[ItemList.GetOrCreateItem(itemIndex++)];
            container["Name"].TextMeshProUGUI.text = zhenfa.Name;

            container.SetButtonOnClick(() =>
            {
                Callback(zhenfa.ID);
                UIManager.Instance.Close(this);
            });
        }

        ItemList.TrimItem(itemIndex);
    }
}
