/*
 * Options menu whose Show picks a mode from which unique panel is open: a battle, a quest message,
 * or neither. The mode decides whether saving is allowed, which tooltip explains a disabled save,
 * whether Settings shows, and how Restart and Cancel unwind. Battle mode pauses time on Show and
 * restores it on cancel or exit. Restart asks a yes/no prompt, and on yes it either ends the game
 * directly or, on Master difficulty outside the overture in mode 2, opens an auto-save panel and
 * ends the game after a coroutine saves.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelOption : PanelBase
{
    //0=战斗中1=开场OT2=主页菜单
    private int Mode;

    public override void Init(params object[] args)
    {
        mContainer["BackBtn"].SetButtonOnClick(OnCancel);
        mContainer["SaveBtn"].SetButtonOnClick(OnSaveBtn);
        mContainer["LoadBtn"].SetButtonOnClick(OnLoadBtn);
        mContainer["SettingBtn"].SetButtonOnClick(OnSettingBtn);
        mContainer["RestartBtn"].SetButtonOnClick(OnRestartBtn);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // Battle is checked before QuestMessage, so when both are open the battle mode wins.
        if (UIManager.Instance.IsUniquePanelOpened(PanelEnum.Battle))
        {
            Mode = 0;
            // Time is frozen while the menu sits over a battle; OnCancel and EndGame set it
            // running again.
            Time.timeScale = 0;
            mContainer["SaveBtn"].Button.interactable = false;
            mContainer["SettingBtn"].Active = true;
            // Each case that disables saving attaches a tooltip with its own localized text, and
            // only the enabled case removes the tooltip through UnInit.
            mContainer["SaveBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, LocalizationManager.Instance.GetText("1911"));
        }
        else if (UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
        {
            Mode = 1;
            mContainer["SaveBtn"].Button.interactable = false;
            mContainer["SettingBtn"].Active = false;
            mContainer["SaveBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, LocalizationManager.Instance.GetText("1912"));
        }
        else
        {
            Mode = 2;
            mContainer["SettingBtn"].Active = true;
            // The overture is checked before difficulty, so an overture on Master shows the
            // overture text.
            if(GameTempValue.IsOverture)
            {
                mContainer["SaveBtn"].Button.interactable = false;
                mContainer["SaveBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, LocalizationManager.Instance.GetText("1913"));
            }
            else if (SchoolModel.Instance.mUserData.Difficulty == GameDifficulty.Master)
            {
                mContainer["SaveBtn"].Button.interactable = false;
                mContainer["SaveBtn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, LocalizationManager.Instance.GetText("1914"));
            }
            else
            {
                mContainer["SaveBtn"].Button.interactable = true;
                mContainer["SaveBtn"].ToolTip.UnInit();
            }
        }
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
    }

    private void OnSaveBtn()
    {
        // Save and load open in this panel's runtime layer, while Settings opens through
        // OpenUnique without a layer.
        UIManager.Instance.OpenUniqueInLayer(PanelEnum.SaveArchive, RuntimeLayer);
    }

    private void OnLoadBtn()
    {
        UIManager.Instance.OpenUniqueInLayer(PanelEnum.Archive, RuntimeLayer, ArchiveType.Load);
    }

    private void OnSettingBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.Setting);
    }

    private void OnRestartBtn()
    {
        var callback = new System.Action<bool>((confirm) =>
        {
            if (confirm)
            {
                // The save before quitting happens only on Master outside the overture, and only
                // from mode 2; on Master in battle or quest mode the game exits without saving.
                if (SchoolModel.Instance.mUserData.Difficulty == GameDifficulty.Master && !GameTempValue.IsOverture)
                {
                    if (Mode == 2)
                    {
                        UIManager.Instance.OpenUnique(PanelEnum.AutoSave);
                        StartCoroutine(AutoSave());
                    }
                    else
                    {
                        EndGame();
                    }
                }
                else
                {
                    EndGame();
                }
            }
        });
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Content = "是否退出当前游戏，返回主菜单？",
            Callback = callback,
            Buttons = PromptButton.YES | PromptButton.NO,
        });
    }

    private System.Collections.IEnumerator AutoSave()
    {
        // One frame passes between opening the AutoSave panel and starting the save, and the save
        // is awaited before the panel closes and the game ends.
        yield return null;
        yield return ArchiveModel.Instance.SaveAuto();

        UIManager.Instance.CloseUnique(PanelEnum.AutoSave);

        GlobalManager.Instance.EndGame();
    }

    private void EndGame()
    {
        if (Mode == 0)
        {
            // Show paused the battle; the title and a new game run at normal speed.
            Time.timeScale = 1;
            BattleManager.Instance.ForceToExit();
        }
        else if (Mode == 1)
        {
            // Quest mode closes the quest message before the game ends.
            UIManager.Instance.CloseUnique(PanelEnum.QuestMessage);
        }
        GlobalManager.Instance.EndGame();
    }

    public override void OnCancel()
    {
        if (Mode == 0)
        {
            // Resumes the battle at its play speed rather than at 1, undoing the pause set in
            // Show.
            Time.timeScale = BattleManager.Instance.PlaySpeed;
        }
        base.OnCancel();
    }
}
