/*
 * Lists every special entry from the martial skill model as a button with name, description and
 * cooldown, passes the clicked entry's key to the callback given in Show, then closes. Rows are
 * reused by index.
 */
using System;
using UnityEngine;
using TMPro;

public class PanelSelectMartialSpecial : PanelBase
{
	public ItemList ItemList;

    private Action<int> Callback;

    public override void Init(params object[] args)
    {
		ItemList.Init();

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
	}

	public override void Show(params object[] args)
	{
        Callback = args[0] as Action<int>;
        InitItems();


    }

	public override void Refresh(params object[] args)
	{
    }

	public override void Hide()
	{
        Callback = null;
	}

    public override void UnInit()
    {
    }

    /// <summary>
    /// Reuses the row at index when one exists, otherwise creates a new one.
    /// </summary>
    private TransformContainer GetContainer(int index)
    {
        if (ItemList.Count > index)
        {
            return mContainer[ItemList.GetItem(index)];
        }

        return mContainer[ItemList.InstantiateItem(-1)];
    }

    private void InitItems()
    {
        var count = 0;
        foreach (var item in MartialSkillModel.Instance.SpecialGameData.DataMap)
        {
            var data = item.Value;
            var container = GetContainer(count++);
            container["Name"].TextMeshProUGUI.text = data.Name;
            container["Desc"].TextMeshProUGUI.text = data.GetDesc();

            // A positive cooldown uses the formatted text, zero uses a fixed text, and a negative
            // value hides the cooldown area.
            var cooldown = data.GetCooldown();
            if (cooldown > 0)
            {
                container["CDRoot"].Active = true;
                container["Cooldown"].TextMeshProUGUI.SetText(LocalizationManager.Instance.GetText(ConstText.MoveCDText), cooldown);
            }
            else if (cooldown == 0)
            {
                container["CDRoot"].Active = true;
                container["Cooldown"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText("883");
            }
            else
            {
                container["CDRoot"].Active = false;
            }

            container.SetButtonOnClick(() =>
            {
                // item is the foreach variable, captured per iteration, so each button reports its
                // own key.
                Callback(item.Key);
                UIManager.Instance.Close(this);
            });
        }
        // Called with the number of rows filled so rows left from an earlier Show can be trimmed.
        ItemList.TrimItem(count);
    }
}
