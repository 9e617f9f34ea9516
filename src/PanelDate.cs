/*
 * Shows the current in-game clock. It highlights one of twelve hour-branch labels built in Init
 * and writes the date, time and weather line. It also shows an optional countdown text driven by
 * SchoolModel data and the current festival text. Init must run before Show, since Show recolors
 * items by index 0 to 11.
 */
using System;
using TMPro;
using UnityEngine;

public class PanelDate : PanelBase
{
    public ItemList TimeTableList;
    public TextMeshProUGUI TimeText;
    public TextMeshProUGUI FestivalText;
    public TextMeshProUGUI QifuText;

    public override void Init(params object[] args)
    {
        TimeTableList.Init();
        // Twelve labels, one per ConstText.DiZhi entry, so list item i always pairs with DiZhi[i].
        for (int i = 0; i < 12; i++)
        {
            TransformContainer transformContainer = mContainer[TimeTableList.InstantiateItem()];
            transformContainer.TextMeshProUGUI.text = LocalizationManager.Instance.GetText(ConstText.DiZhi[i]);
        }
    }

    public override void Show(params object[] args)
    {
        // mGameNow is scaled by ten million ticks per second, so it is read as seconds; Hours and
        // Minutes then give the time of day with whole days dropped.
        TimeSpan timeSpan = new TimeSpan(Convert.ToInt64(TimeModel.Instance.mUserData.mGameNow * 10000000.0));
        int hours = timeSpan.Hours;
        int minutes = timeSpan.Minutes;
        int num;
        if (hours == 24)
        {
            num = 0;
        }
        else
        {
            // Each label covers two hours starting on an odd hour: hours 23 and 0 both give 0,
            // hour 1 gives 1, and hour 22 gives 11.
            num = (hours + 1) % 24 / 2;
        }
        for (int i = 0; i < 12; i++)
        {
            if (i == num)
            {
                mContainer[TimeTableList.GetItem(i)].TextMeshProUGUI.color = Color.red;
            }
            else
            {
                mContainer[TimeTableList.GetItem(i)].TextMeshProUGUI.color = CustomColor.Silver;
            }
        }
        WeatherInfo curWeatherInfo = TimeModel.Instance.GetCurWeatherInfo();
        TimeText.SetText(LocalizationManager.Instance.Format("{0} {1}:{2:00} {3}", TimeModel.Instance.GetShortChineseDate(), hours, minutes, LocalizationManager.Instance.GetText(curWeatherInfo.NameID)));
        // Quarters left until Qifu_End_Time; zero or less hides the text.
        int num2 = SchoolModel.Instance.mUserData.Qifu_End_Time - TimeModel.Instance.TotalQuarters;
        if (num2 > 0)
        {
            QifuText.gameObject.SetActive(true);
            string empty = string.Empty;
            // A flag outside 1 to 4 leaves this label empty, while the text still shows.
            switch (SchoolModel.Instance.mUserData.Qifu_Flag)
            {
            case 1:
                empty = LocalizationManager.Instance.GetText(1433.ToString());
                break;
            case 2:
                empty = LocalizationManager.Instance.GetText(1434.ToString());
                break;
            case 3:
                empty = LocalizationManager.Instance.GetText(1435.ToString());
                break;
            case 4:
                empty = LocalizationManager.Instance.GetText(1436.ToString());
                break;
            }
            QifuText.SetText(LocalizationManager.Instance.FormatTextID(1432.ToString(), empty, num2.ToString()));
        }
        else
        {
            QifuText.gameObject.SetActive(false);
        }
        string currentFestivalText = FestivalModel.Instance.GetCurrentFestivalText();
        // An empty festival string hides the festival line.
        if (currentFestivalText.Length > 0)
        {
            FestivalText.gameObject.SetActive(true);
            FestivalText.SetText(currentFestivalText);
        }
        else
        {
            FestivalText.gameObject.SetActive(false);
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
