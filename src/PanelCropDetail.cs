/*
 * Fills a crop detail panel for the one field passed as the first Show argument. With a crop
 * present it looks up the crop info and shows the name and status. It shows remaining growth time
 * only at status 2, then an event line and a list of products with their counts. With no crop it
 * shows a placeholder name and hides every section container. Init, Refresh, Hide and UnInit are
 * empty, so every Show rebuilds all shown text from the field.
 */
using System.Collections.Generic;
using System.Text;
using Custom;
using TMPro;
using UnityEngine;

public class PanelCropDetail : PanelBase
{
    /// <summary>
    /// Field from the latest Show call; only read during that call.
    /// </summary>
    private FieldData fieldData;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI ProgressText;
    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI EventText;
    public TextMeshProUGUI ProductText;

    public override void Init(params object[] args)
    {
    }

    public override void Show(params object[] args)
    {
        // args[0] must be a FieldData, because any other object becomes null through "as" and the
        // Crop access below then throws.
        fieldData = args[0] as FieldData;
        if (fieldData.Crop != null)
        {
            CropInfo cropInfo = FarmModel.Instance.GetCropInfo(fieldData.Crop.ModID, fieldData.Crop.CropType);
            NameText.text = cropInfo.GetName();
            StatusText.text = LocalizationManager.Instance.GetText(FarmModel.Instance.mGameData.CropStatusNameTable[fieldData.Crop.Status]);
            if (fieldData.Crop.Status == 2)
            {
                // Remaining growth is the unfinished grow time divided by the grow speed, rounded
                // up: a grow time of 100 with 40 done at speed 2 gives 30.
                int num = Mathf.CeilToInt((cropInfo.GrowTime - fieldData.Crop.GrowedTime) / FarmModel.Instance.GetGrowSpeed());
                // The rounded count is passed with TimeUnit.Minute as its unit and TimeUnit.Quater
                // as the second unit argument.
                string durationChineseDate = TimeModel.Instance.GetDurationChineseDate(num, TimeUnit.Minute, TimeUnit.Quater);
                ProgressText.text = LocalizationManager.Instance.FormatTextID(1998.ToString(), durationChineseDate);
                mContainer["Progress"].Active = true;
            }
            else
            {
                mContainer["Progress"].Active = false;
            }
            // The event line hides only when EventType is -1 and there is no seed shortage; a seed
            // shortage without an event shows a fixed text instead.
            if (fieldData.Crop.EventType == -1 && !fieldData.Crop.LackSeed)
            {
                EventText.gameObject.SetActive(false);
            }
            else
            {
                EventText.gameObject.SetActive(true);
                if (fieldData.Crop.EventType != -1)
                {
                    CropRandomEventInfo randomEventInfo = FarmModel.Instance.GetRandomEventInfo(fieldData.Crop.EventType);
                    // An event type with no info entry leaves the line visible but blank.
                    if (randomEventInfo != null)
                    {
                        EventText.text = LocalizationManager.Instance.GetText(randomEventInfo.NameID);
                    }
                    else
                    {
                        EventText.text = string.Empty;
                    }
                }
                else
                {
                    EventText.text = LocalizationManager.Instance.GetText(40345.ToString());
                }
            }
            // The Event container is always shown in this branch; the EventText object decides
            // visibility. The empty-field branch below hides the container itself.
            mContainer["Event"].Active = true;
            mContainer["Status"].Active = true;
            if (fieldData.Crop.Products != null && fieldData.Crop.Products.Count > 0)
            {
                // Pooled builder; it goes back to the pool only after ToString has copied its text
                // into ProductText.
                StringBuilder stringBuilder = Util.GetStringBuilder();
                using (Dictionary<string, int>.Enumerator enumerator = fieldData.Crop.Products.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<string, int> current = enumerator.Current;
                        // Separators are added only once text exists, so the first line never
                        // starts with a newline.
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append("\n");
                        }
                        ItemInfo info;
                        // Product keys with no item info add no name or count to the text.
                        if (ItemModel.Instance.TryGetItemInfo(current.Key, out info))
                        {
                            stringBuilder.AppendFormat("{0}({1})", info.GetText("Name"), current.Value.ToString());
                        }
                    }
                }
                ProductText.text = stringBuilder.ToString();
                Util.RecycleStringBuiler(stringBuilder);
                mContainer["Products"].Active = true;
            }
            else
            {
                mContainer["Products"].Active = false;
            }
        }
        else
        {
            // Empty field: placeholder name, and all four section containers hidden.
            NameText.text = LocalizationManager.Instance.GetText(ConstText.NoneText);
            mContainer["Progress"].Active = false;
            mContainer["Status"].Active = false;
            mContainer["Event"].Active = false;
            mContainer["Products"].Active = false;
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
