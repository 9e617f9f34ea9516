/*
 * Drives the title screen: its buttons open the mod list, archive, settings, editor and other
 * panels, and a tab group mirrors the global load state. Show resets the progress bar, picks a
 * random tip and syncs the tab. While the global state is LoadData, Update rotates the tip every
 * four seconds and fills the bar from the global progress counters. The UpdateState listener added
 * in Init is removed in UnInit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;
using System.Collections.Generic;
using Custom;

public class PanelLogin : PanelBase
{
    private TabGroup mStateTabGroup;
    public TextMeshProUGUI Tips;
    public Image Image;


    /// <summary>
    /// Seconds counted since the last tip change; reset to 0 in Show and each time it reaches 4.
    /// </summary>
    private float ElapsedTime;
    private List<string> TipsList;
    public override void Init(params object[] args)
    {
        // UpdateTips shows empty text whenever this list is null.
        TipsList = JsonMapper.ToObject<List<string>>(FileUtil.GameDataDir + "Tips.json", true);
        mContainer["StartBtn"].SetButtonOnClick(OnStartBtnClick);
        mContainer["LoadBtn"].SetButtonOnClick(OnLoadBtnClock);
        mContainer["SettingBtn"].SetButtonOnClick(OnSettingBtn);
        mContainer["QuitBtn"].SetButtonOnClick(OnQuitBtn);
        mContainer["EditorBtn"].SetButtonOnClick(OnEditorBtnClick);
        mContainer["ModShopBtn"].SetButtonOnClick(OnModShopBtnClick);
        mContainer["UpdateLogBtn"].SetButtonOnClick(OnUpdateLogBtn);
        mContainer["QQBtn"].SetButtonOnClick(OnQQBtn);

        mStateTabGroup = mContainer["StateRoot"].TabGroup;

        EventDispatcher.AddListener("UpdateState", UpdateState);
    }

	public override void UnInit()
	{
        EventDispatcher.RemoveListener("UpdateState", UpdateState);
    }

    public override void Show(params object[] args)
	{
        ElapsedTime = 0;
        Image.fillAmount = 0;

        UpdateTips();
        GameTempValue.EditorMode = false;

        UpdateState();
        UIManager.Instance.SetDefaultCursor();
    }

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
	}

    public void OnStartBtnClick()
    {
        GameTempValue.Reset();

        // Handed to the mod list panel; when invoked with a list of mod IDs it starts loading
        // through ArchiveModel with those IDs.
        Action<List<ulong>> openARBook = modIDList =>
        {
            ArchiveModel.Instance.LoadOnStart(modIDList);
        };
        UIManager.Instance.OpenUnique(PanelEnum.ModList, openARBook);
    }

    public void OnLoadBtnClock()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Archive, ArchiveType.Load);
    }

    void OnSettingBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Setting);
    }

    void OnQuitBtn()
    {
        GlobalManager.Instance.RequestQuitConfirmation(false);
    }

    public void OnEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.ModEditor);
        UIManager.Instance.Close(this);
        // EditorMode is set true here and set back to false in Show, so returning to this panel
        // leaves editor mode.
        GameTempValue.EditorMode = true;
        AudioManager.Instance.StopAll(true);
        UIManager.Instance.SetSystemCursor();
    }

    void OnModShopBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.ModShop);
    }

    public void UpdateState()
    {
        // The tab is chosen by the enum value's ToString text, so tab names must match the
        // GlobalState member names.
        mStateTabGroup.Switch(GlobalManager.Instance.mGlobalState.ToString());
    }

    void OnUpdateLogBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Announcement);
    }
    void OnQQBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.QQGroup);
    }

    void Update()
    {
        if (GlobalManager.Instance.mGlobalState == GlobalState.LoadData)
        {
            // Time.deltaTime is in seconds, so each tip stays up for about four seconds of load
            // time before the next is picked.
            ElapsedTime += Time.deltaTime;

            if (ElapsedTime >= 4)
            {
                ElapsedTime = 0;
                UpdateTips();
            }

            // Guards the division below; e.g. CurProgress 30 of MaxProgress 120 fills 0.25, and
            // with a maximum of 0 the bar stays empty.
            if (GlobalManager.MaxProgress == 0)
            {
                Image.fillAmount = 0;
            }
            else
            {
                Image.fillAmount = GlobalManager.CurProgress * 1.0f / GlobalManager.MaxProgress;
            }
        }
    }

    private void UpdateTips()
    {
        if (TipsList != null)
        {
            Tips.text = TipsList.GetRandomValue();
        }
        else
        {
            Tips.text = string.Empty;
        }
    }
}
