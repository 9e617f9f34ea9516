/*
 * Lists every injury from InjuryModel as a button labelled with its name and ID. The clicked
 * injury's ID goes to the callback from args[0], and then the panel closes. Rows are cleared and
 * rebuilt on each Show, so each click handler captures its own injury ID directly.
 */
using System;

public class PanelSelectInjury : PanelBase
{
    public ItemList mInjuryItemList;
    private Action<string> mCallback;

    public override void Init(params object[] args)
    {
        mInjuryItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(() =>
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });
    }

    public override void Show(params object[] args)
    {
        mCallback = args[0] as Action<string>;
        UpdateInjuryList();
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

    public void UpdateInjuryList()
    {
        // Rebuilt from scratch on every call, so handlers are bound to fresh rows.
        mInjuryItemList.Clear(true);

        var injuryMap = SingletonMonoBehaviour<InjuryModel>.Instance.InjuryInfoMap;

        foreach (var injuryPair in injuryMap)
        {
            var injuryID = injuryPair.Key;
            var injuryInfo = injuryPair.Value;

            var item = mInjuryItemList.InstantiateItem(-1, true);
            var container = mContainer[item];

            container["Name"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", injuryInfo.GetName(), injuryInfo.ID);

            container.SetButtonOnClick(() => 
            { 
                // The callback is invoked without a null check, so Show must receive an
                // Action<string> in args[0].
                mCallback.Invoke(injuryID);
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            });
        }
    }
}
