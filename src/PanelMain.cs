/*
 * Runs the main in-game screen: it shows the school name, five resource counts, prestige and
 * moral, and its buttons open the game's other panels. Model changes arrive through event
 * listeners added in Init and removed in UnInit, and each redraws a single value. Building panels
 * opened through events are tracked in OpeningPanelID so that opening one closes the previous one,
 * and the main city and map actions check or clear that record. Show and Refresh reapply button
 * availability, which is off during the overture.
 */
using Custom;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

/// <summary>
/// 主界面Panel
/// </summary>
public class PanelMain : PanelBase
{
    public TextMeshProUGUI PrestigeText;
    public TextMeshProUGUI MoralText;
    /// <summary>
    /// Indexed by resource type minus one, so type 1 uses slot 0 and type 5 uses slot 4; both
    /// arrays need at least five entries for the loops over types 1 to 5.
    /// </summary>
    public TextMeshProUGUI[] ResourceTexts;
    public ToolTip[] ResourceToolTips;

    /// <summary>
    /// Panel ID of the building panel last opened by OpenBuildingUI, or -1 when none is tracked.
    /// </summary>
    private int OpeningPanelID;
    /// <summary>
    /// N0 groups thousands and shows no decimals, e.g. 1234567 becomes 1,234,567 under a culture
    /// that uses comma separators.
    /// </summary>
    private string ResourceFormt = "{0:N0}";

    public override void Init(params object[] args)
    {
        // 菜单
        mContainer["OptionBtn"].SetButtonOnClick(OnOptionBtn);
        mContainer["HelpBtn"].SetButtonOnClick(() => UIManager.Instance.OpenUnique(PanelEnum.Help));

        // 资源
        mContainer[UIElement.SchoolNameText].TextMeshProUGUI.text = SchoolModel.Instance.mUserData.SchoolName;
        mContainer["ResourceRoot/GameObject/SchoolBg/tooltip"].ToolTip
            .InitFixedPositionPanel(PanelEnum.PointsDetail);

        for (int i = 1; i < 6; i++)
        {
            ResourceToolTips[i - 1].InitFixedPositionPanel(PanelEnum.ResourceDetail, i);
        }

        // Passed as a function rather than a finished string, so the predicted moral is computed
        // each time it is invoked instead of once at Init.
        Func<string> func = () =>
        {
            int predictedMoral = SchoolModel.Instance.GetPredictedMoral();    
            return Singleton<LocalizationManager>.Instance.FormatTextID("631",predictedMoral);
        };

        mContainer["ResourceRoot/GameObject/Moral"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, func);

        // 角色背包
        mContainer["BackpackBtn"].SetButtonOnClick(OnBackpackBtn);

        // 学校
        mContainer["SchoolBtn"].SetButtonOnClick(OnSchoolBtn);

        // 学校地图按钮
        mContainer["SchoolMapBtn"].SetButtonOnClick(OnSchoolMapBtn);

        // 课表
        mContainer["ScheduleBtn"].SetButtonOnClick(OnScheduleBtnClick);

        //打开地图
        mContainer["MapBtn"].SetButtonOnClick(OnMapBtn);

        mContainer["MartialInventoryBtn"].SetButtonOnClick(OnMartialInventoryBtn);

        EventDispatcher.AddListener<int>("Main.UpdateResource", UpdateResource);
        EventDispatcher.AddListener("School.UpdatePrestige", UpdatePrestige);
        EventDispatcher.AddListener("School.UpdateMoral", UpdateMoral);
        EventDispatcher.AddListener<int>("Main.OpenBuildingUI", OpenBuildingUI);
        EventDispatcher.AddListener("Main.OpenMainCityUI", OpenMainCityUI);
        EventDispatcher.AddListener("Main.CloseOpenedBuildingUI", CloseOpenedBuildingUI);
        EventDispatcher.AddListener("Map.ShowMap", OnMapBtn);
    }

    public override void UnInit()
    {
        EventDispatcher.RemoveListener<int>("Main.UpdateResource", UpdateResource);
        EventDispatcher.RemoveListener("School.UpdatePrestige", UpdatePrestige);
        EventDispatcher.RemoveListener("School.UpdateMoral", UpdateMoral);
        EventDispatcher.RemoveListener<int>("Main.OpenBuildingUI", OpenBuildingUI);
        EventDispatcher.RemoveListener("Main.CloseOpenedBuildingUI", CloseOpenedBuildingUI);
        EventDispatcher.RemoveListener("Main.OpenMainCityUI", OpenMainCityUI);
        EventDispatcher.RemoveListener("Map.ShowMap", OnMapBtn);
    }

    public override void Show(params object[] args)
    {
        OpeningPanelID = -1;

        InitResourceText();
        UpdatePrestige();
        UpdateMoral();

        AudioManager.Instance.SetBackgroundMusicType(BackgroundMusicType.Game);

        UpdateControlElement();
    }

    public override void Refresh(params object[] args)
    {
        UpdateControlElement();
    }

    public override void Hide()
    {
    }

    private void InitResourceText()
    {
        for (int i = 1; i < 6; i++)
        {
            UpdateResource(i);
        }
    }

    private void UpdateResource(int resourceType)
    {
        // Money is read through GetMoney and written to slot type minus one without the range
        // check that the other types go through below.
        ResourceType type = (ResourceType)resourceType;

        if (type == ResourceType.Money)
        {
            var money = ItemModel.Instance.GetMoney();
            // The builder comes from a pool and goes back once its text has been copied out, so it
            // must not be touched after RecycleStringBuiler.
            StringBuilder stringBuilder = Util.GetStringBuilder();
            stringBuilder.AppendFormat(ResourceFormt, money);
            ResourceTexts[resourceType - 1].text = stringBuilder.ToString();
            Util.RecycleStringBuiler(stringBuilder);
            return;
        }

        // Types outside 1 to ResourceTexts.Length are ignored; e.g. type 0 would index -1.
        if (resourceType - 1 >= 0 && resourceType - 1 < ResourceTexts.Length)
        {
            StringBuilder stringBuilder = Util.GetStringBuilder();
            stringBuilder.AppendFormat(ResourceFormt, ItemModel.Instance.GetResourceCount(resourceType));
            ResourceTexts[resourceType - 1].text = stringBuilder.ToString();
            Util.RecycleStringBuiler(stringBuilder);
        }
    }

    private void UpdatePrestige()
    {
        PrestigeText.SetText("{0}", SchoolModel.Instance.mUserData.Prestige);
    }

    private void UpdateMoral()
    {
        MoralText.SetText("{0}", SchoolModel.Instance.Moral);
    }

    private void OnOptionBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Option);
    }

    private void OpenBuildingUI(int buildingID)
    {
        PanelBase panel;
        // A built building (BuildStatus 1) opens the panel type named in its building info; any
        // other status opens the construction panel with the building ID.
        var buildingData = BuildingModel.Instance.GetBuildingDataByID(buildingID);
        var info = BuildingModel.Instance.GetBuildingInfoByID(buildingData.InfoID);

        // With the small map open, a built building's panel gets a blocker and Layer -1; the
        // construction panel is opened the same way in both branches.
        if (!UIManager.Instance.IsUniquePanelOpened(PanelEnum.SmallMap))
        {
            // 打开同层建筑UI
            if (buildingData.BuildStatus == 1)
            {
                // 已建好
                panel = UIManager.Instance.OpenUnique(info.panelEnum, buildingID);
            }
            else
            {
                // 已绘制但未建好
                panel = UIManager.Instance.OpenUnique(PanelEnum.BuildingConstruction, buildingID);
            }
        }
        else
        {
            PanelDynamicSetting panelSetting = new PanelDynamicSetting
            {
                EnabledFlags = PanelSettingFlags.EnableBlocker,
                Layer = -1
            };

            // 打开不同层建筑UI
            if (buildingData.BuildStatus == 1)
            {
                // 已建好
                panel = UIManager.Instance.OpenUnique(info.panelEnum, panelSetting, buildingID);
            }
            else
            {
                // 已绘制但未建好
                panel = UIManager.Instance.OpenUnique(PanelEnum.BuildingConstruction, buildingID);
            }
        }

        // Only a different panel replaces the record: e.g. with panel 7 tracked, opening panel 9
        // closes 7 and tracks 9, while reopening 7 closes nothing.
        if (OpeningPanelID != panel.PanelID)
        {
            // 关闭先前的界面
            UIManager.Instance.Close(OpeningPanelID);
            OpeningPanelID = panel.PanelID;
        }
    }

    private void OpenMainCityUI()
    {
        var mainCityPanel = UIManager.Instance.GetUniquePanel(PanelEnum.MainCity);

        if (mainCityPanel == null || !mainCityPanel.isOpen)
        {
            // 主城UI关闭，则打开
            UIManager.Instance.OpenUnique(PanelEnum.MainCity);
        }
        else
        {
            // Depends on OpeningPanelID still naming a live panel; with a -1 record the main city
            // panel is closed directly.
            if (OpeningPanelID != -1 && UIManager.Instance.IsPanelOpened(OpeningPanelID))
            {
                // 主城UI开启，但还有界面开启，则重新渲染排序
                UIManager.Instance.OpenUnique(PanelEnum.MainCity);
            }
            else
            {
                // 主城界面开启，但没有其他界面开启，则关闭
                UIManager.Instance.Close(mainCityPanel);
            }
        }
    }

    private void CloseOpenedBuildingUI()
    {
        // Resetting to -1 afterwards makes the next OpenBuildingUI and OpenMainCityUI treat no
        // building panel as open.
        UIManager.Instance.Close(OpeningPanelID);
        OpeningPanelID = -1;
    }

    private void OnBackpackBtn()
    {
        // 用于恢复显示打开背包时掩藏的校园UI
        // 关闭时正常打开，说明不是在战斗前查看背包，之前的UI状态不该恢复
        GameTempValue.PressBackpackBtn = true;

        // Opens the character detail list over the player's characters, passing the leader ID and
        // UIAccess.Normal alongside.
        UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList,
            CharacterModel.Instance.mUserData.PlayerChrIDList, CharacterModel.Instance.mUserData.LeaderChrID, UIAccess.Normal, 5);
    }

    private void OnSchoolBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.MainCity);
    }

    private void OnSchoolMapBtn()
    {
        // Arguments go through the static SetArgs before the open call; here the home map ID is
        // given, whereas OnMapBtn passes null.
        PanelSmallMap.SetArgs(SmallMapMode.Show, MapModel.Instance.mGameData.HomeMapID, null, true);
        UIManager.Instance.OpenUnique(PanelEnum.SmallMap);
    }

    private void OnScheduleBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Schedule);
    }

    private void OnMartialInventoryBtn()
    {
        // The pooled list is returned when the block ends, after SetArgs and OpenUnique have run
        // with it.
        using (ListPool<string>.Block(out var miList))
        {
            foreach (var map in MartialSkillModel.Instance.mUserData.CollectedSkillMap)
            {
                miList.Add(map.Key);
            }
            PanelMartialList.SetArgs(miList);
            UIManager.Instance.OpenUnique(PanelEnum.MartialList);
        }
    }

    private void UpdateControlElement()
    {
        // The same five buttons are switched together; Refresh calls this again so a change in
        // IsOverture takes effect without reopening the panel.
        if (GameTempValue.IsOverture)
        {
            mContainer["SchoolBtn"].Button.interactable = false;
            mContainer["BackpackBtn"].Button.interactable = false;
            mContainer["ScheduleBtn"].Button.interactable = false;
            mContainer["MartialInventoryBtn"].Button.interactable = false;
            mContainer["SchoolMapBtn"].Button.interactable = false;
        }
        else
        {
            mContainer["SchoolBtn"].Button.interactable = true;
            mContainer["BackpackBtn"].Button.interactable = true;
            mContainer["ScheduleBtn"].Button.interactable = true;
            mContainer["MartialInventoryBtn"].Button.interactable = true;
            mContainer["SchoolMapBtn"].Button.interactable = true;
        }
    }

    private void OnMapBtn()
    {
        // The obstacle panel and any tracked building panel are closed and the record is cleared
        // before the small map opens.
        UIManager.Instance.CloseUnique(PanelEnum.Obstacle);
        CloseOpenedBuildingUI();
        PanelSmallMap.SetArgs(SmallMapMode.Show, null, null, true);

        UIManager.Instance.OpenUnique(PanelEnum.SmallMap);
    }

    /// <summary>
    /// Path strings used as keys into mContainer.
    /// </summary>
    private class UIElement
    {
        public const string SchoolNameText = "ResourceRoot/GameObject/SchoolBg/SchoolName";
        public const string OptionBtn = "OptionBtn";
    }
}
