/*
 * Fills a detail view for the wine field passed as args[0] to Show. When the field holds a wine,
 * its RecipeID leads to a recipe and then to item info, whose "Name" text is shown with the
 * harvest amount and a localized status name. A status of 2 also shows the remaining fermentation
 * time. An empty field shows the shared "none" text and hides the yield, progress and status rows.
 */
using UnityEngine;
using TMPro;

public class PanelWineDetail : PanelBase
{
    WineFieldData fieldData;

    public TextMeshProUGUI NameText;
    public TextMeshProUGUI YieldText;
    public TextMeshProUGUI ProgressText;
    public TextMeshProUGUI StatusText;

    public override void Init(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
        fieldData = args[0] as WineFieldData;
        // When no recipe matches, info?.ItemInfoID passes a null ID; when no item info is found,
        // wineInfo?.GetText leaves the name null.
        if (fieldData.Wine != null)
        {
            RecipeInfo info = SingletonMonoBehaviour<RecipeModel>.Instance.GetRecipeInfoByID(fieldData.Wine.RecipeID);
            ItemInfo wineInfo;
            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(info?.ItemInfoID, out wineInfo);

            NameText.text = wineInfo?.GetText("Name");
            YieldText.SetText("{0}", fieldData.Wine.Harvest);

            // Status indexes StatusNameTable in the workshop game data, and the entry found there
            // is the localization ID.
            StatusText.text = Singleton<LocalizationManager>.Instance.GetText(SingletonMonoBehaviour<WineWorkshopModel>.Instance.mGameData.StatusNameTable[fieldData.Wine.Status]);

            if (fieldData.Wine.Status == 2)
            {
                // The recipe's fermentation time minus the wine's accumulated time is divided by
                // the current speed and rounded up: 100 - 40 = 60 at speed 2 gives 30. The result
                // goes to GetDurationChineseDate with TimeUnit.Minute and TimeUnit.Quater.
                int duration = Mathf.CeilToInt((info.FermentationTime - fieldData.Wine.FermentationTime) / SingletonMonoBehaviour<WineWorkshopModel>.Instance.GetFermentationSpeed());
                string timeStr = SingletonMonoBehaviour<TimeModel>.Instance.GetDurationChineseDate(duration, TimeUnit.Minute, TimeUnit.Quater);
                ProgressText.text = timeStr;
                mContainer["Progress"].Active = true;
            }
            else
            {
                mContainer["Progress"].Active = false;
            }

            mContainer["Yield"].Active = true;
            mContainer["Status"].Active = true;
        }
        else
        {
            NameText.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
            mContainer["Yield"].Active = false;
            mContainer["Progress"].Active = false;
            mContainer["Status"].Active = false;
        }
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
}
