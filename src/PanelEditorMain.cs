/*
 * Builds the editor's main menu. Init fills two parallel lists, one display label and one
 * UnityAction per entry, and UpdateOperationList turns each pair at the same index into a button.
 * The two lists must therefore always grow together. Most actions open one editor panel through
 * UIManager, some passing placeholder arguments, and the mod, animation and formation entries also
 * close this menu. Back and cancel close this menu and the mod editor, return to the login panel
 * and switch to login music. The save button packs the game data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class PanelEditorMain : PanelBase
{
    /// <summary>
    /// Button labels, matched by index with mActionList; an entry added to one list without the
    /// other shifts every later button onto the wrong action.
    /// </summary>
    List<string> mOperationList = new List<string>();
    List<UnityAction> mActionList = new List<UnityAction>();

    private ItemList mEditorItemList;

    void Start()
    {

    }

    public override void Init(params object[] args)
    {
        // The item list is initialised before any entries are added, because UpdateOperationList
        // below instantiates rows into it.
        mEditorItemList = mContainer["EditorItemList"].ItemList;
        mEditorItemList.Init();

        // Entries appear as buttons in the order they are added here, so moving a pair of Add
        // calls reorders the menu.
        mOperationList.Add("角色");
        mActionList.Add(OnCharacterEditorBtnClick);
        mOperationList.Add("物品");
        mActionList.Add(OnItemEditorBtnClick);
        mOperationList.Add("环境物");
        mActionList.Add(OnEnvironmentObjEditorBtnClick);
        mOperationList.Add("地图实体");
        mActionList.Add(OnMapEntityEditorBtnClick);
        mOperationList.Add("角色属性");
        mActionList.Add(OnEditorChrPropertyBtn);
        mOperationList.Add("人物设定");
        mActionList.Add(OnCharacterSettingEditorBtnClick);
        mOperationList.Add("角色特性");
        mActionList.Add(OnCharacteristicEditorBtnClick);

        mOperationList.Add("装备随机属性");
        mActionList.Add(OnEditorRandomPropertyBtnClick);
      
        mOperationList.Add("地区");
        mActionList.Add(OnLocationEditorBtnClick);
        mOperationList.Add("地图");
        mActionList.Add(OnMapEditorBtnClick);
        mOperationList.Add("地图总览");
        mActionList.Add(OnMapOverviewEditorBtnClick);
        mOperationList.Add("马厩");
        mActionList.Add(OnEditorStableBtnClick);
        mOperationList.Add("马厩事件");
        // Some entries use inline lambdas instead of named handlers; they are stored the same way
        // and behave the same once clicked.
        mActionList.Add(() =>
        {
            UIManager.Instance.OpenUnique(PanelEnum.EditorStableEvent);
        });

        mOperationList.Add("实体交互");
        mActionList.Add(OnMapInteractionBtnClick);

        mOperationList.Add("武功");
        mActionList.Add(OnMartialSkillEditorBtnClick);
        mOperationList.Add("知识");
        mActionList.Add(OnKnowledgeEditorBtnClick);
        mOperationList.Add("状态效果");
        mActionList.Add(OnModifierEditorBtnClick);
        mOperationList.Add("毒性");
        mActionList.Add(OnPoisonEffectEditorBtnClick);

        mOperationList.Add("配方");
        mActionList.Add(OnEditorRecipeBtnClick);

        mOperationList.Add("作物");
        mActionList.Add(OnEditorCropBtnClick);

        mOperationList.Add("商店");
        mActionList.Add(OnShopEditorBtn);
        mOperationList.Add("兑换商店");
        mActionList.Add(OnPointStoreEditorBtn);
        mOperationList.Add("触发器");
        mActionList.Add(OnTriggerEditorBtnClick);
        mOperationList.Add("触发器配置");
        mActionList.Add(OnTriggerEditorConfigBtnClick);
        mOperationList.Add("公式");
        mActionList.Add(OnEditorFormularBtnClick);
        mOperationList.Add("任务");
        mActionList.Add(OnQuestEditorBtnClick);
        mOperationList.Add("随机任务");
        mActionList.Add(OnRandomQuestEditorBtn);

        mOperationList.Add("科技模块");
        mActionList.Add(OnTechModuleEditorClick);

        mOperationList.Add("科技树");
        mActionList.Add(OnTechTreeEditorClick);

        mOperationList.Add("阵营");
        mActionList.Add(OnEditorAllianceBtnClick);
        mOperationList.Add("伤势");
        mActionList.Add(OnEditorInjury);

        mOperationList.Add("森林");
        mActionList.Add(OnForestBtnClick);

        mOperationList.Add("悬赏");
        mActionList.Add(OnBountyBtnClick);


        mOperationList.Add("公共区域");
        mActionList.Add(OnCommonRegionBtnClick);

        mOperationList.Add("动画");
        mActionList.Add(OnAnimBtnClick);

        mOperationList.Add("本地化");
        mActionList.Add(OnLocalizationEditorBtnClick);

        mOperationList.Add("Mod");
        mActionList.Add(OnModEditorBtnClick);
        mOperationList.Add("帮助");
        mActionList.Add(() =>
        {
            UIManager.Instance.OpenUnique(PanelEnum.EditorHelp);
        });

        mOperationList.Add("捏脸测试");
        mActionList.Add(() =>
        {
            // Random.Range with int arguments excludes the upper bound, so the test panel receives
            // 0 or 1.
            UIManager.Instance.Open(PanelEnum.CharacterImageConfig, Random.Range(0, 2));
        });

        mOperationList.Add("战斗阵型");
        mActionList.Add(OnEditorFormationBtn);

        mOperationList.Add("地面效果");
        mActionList.Add(OnTerrainEffectEditorBtn);
        mOperationList.Add("武学感悟");
        mActionList.Add(() =>
        {
            UIManager.Instance.OpenUnique(PanelEnum.EditorMartialSpecial);
        });

        // Init both adds entries and builds the buttons, so calling it twice would duplicate every
        // entry.
        mContainer["BackBtn"].SetButtonOnClick(OnBackBtnClick);

        UpdateOperationList();

        mContainer["SaveBtn"].SetButtonOnClick(() =>
        {
            GlobalManager.Instance.PackGameData();
        });
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {

    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
   
    }

    private void UpdateOperationList()
    {
        // Existing rows are cleared first, so each call rebuilds exactly one button per label.
        mEditorItemList.Clear();
        for (int i = 0; i < mOperationList.Count; i++)
        {
            Transform itemTran = mEditorItemList.InstantiateItem();
            TransformContainer itemContainer = mContainer[itemTran];
            // Each button gets the action stored at the same index as its label.
            itemContainer.SetButtonOnClick(mActionList[i]);
            itemContainer["Text"].Text.text = mOperationList[i];
        }
    }

    public void OnCharacterEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCharacter);
    }

    public void OnItemEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorItem);
    }

    public void OnEditorRandomPropertyBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorRandomProperty);
    }

    public void OnEditorRecipeBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorRecipe);
    }

    public void OnEditorCropBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCrop);
    }

    public void OnLocalizationEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorLocalization);
    }

    public void OnMartialSkillEditorBtnClick()
    {
        // The cast boxes the zero as a ulong rather than an int; C# unboxing needs the exact type,
        // so a receiver that casts to ulong would fail on an int.
        UIManager.Instance.OpenUnique(PanelEnum.EditorMartialSkill, (ulong)0);
    }

    public void OnKnowledgeEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorKnowledge, (ulong)0);
    }
    

    public void OnLocationEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.LocationEditor);
    }
    
    public void OnMapEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.MapEditor);
    }
    
    public void OnMapOverviewEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorMapOverview);
    }
    
    public void OnEditorStableBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorStable);
    }
    
    public void OnMapEntityEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditMapEntity, (ulong)0);
    }

    public void OnShopEditorBtn() {
        UIManager.Instance.OpenUnique(PanelEnum.EditorShop);
    }
    
    public void OnPointStoreEditorBtn() {
        UIManager.Instance.OpenUnique(PanelEnum.EditorPointStore);
    }
    public void OnEnvironmentObjEditorBtnClick() {
        UIManager.Instance.OpenUnique(PanelEnum.EnvironmentObjEditor);
    }
    
    public void OnModifierEditorBtnClick()
    {
        // A two-element array of nulls is passed instead of real arguments.
        UIManager.Instance.Open(PanelEnum.EditorModifier, new object[2]);
    }
    
    public void OnPoisonEffectEditorBtnClick()
    {
        UIManager.Instance.Open(PanelEnum.EditorPoisonEffect, new object[2]);
    }
    
    public void OnBackBtnClick()
    {
        // This menu closes first, then the mod editor is closed, then the login panel opens with
        // its music.
        UIManager.Instance.Close(this);
        UIManager.Instance.CloseUnique(PanelEnum.ModEditor); // still open, hidden, when the anim or formation editor led here from it
        UIManager.Instance.OpenUnique(PanelEnum.Login);
        AudioManager.Instance.SetBackgroundMusicType(BackgroundMusicType.Login);
    }

    public override void OnCancel()
    {
        OnBackBtnClick();
    }

    public void OnCharacterSettingEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCharacterSetting);
    }

    public void OnCharacteristicEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCharacteristic);
    }

    public void OnTriggerEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, (ulong)0, null, null);
    }

    public void OnTriggerEditorConfigBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.FunctionConfig);
    }

    public void OnQuestEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorQuest);
    }

    public void OnMapInteractionBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditMapInteraction, (ulong)0);
    }

    public void OnRandomQuestEditorBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorRandomQuest);
    }

    public void OnEditorWeiqiBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorWeiqi);
    }

    public void OnTechModuleEditorClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.TechModuleEditor);
    }

    public void OnTechTreeEditorClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.TechEditor);
    }

    public void OnEditorAllianceBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorAlliance);
    }

    public void OnEditorFormularBtnClick()
    {
        UIManager.Instance.Open(PanelEnum.EditorFormularList, new object[2]);
    }

    public void OnEditorInjury()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorInjury);
    }

    public void OnEditorChrPropertyBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorChrProperty);
    }

    public void OnForestBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorForest);
    }

    public void OnBountyBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorBounty);
    }


    public void OnModEditorBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.ModEditor);
        // This menu is opened first and then closed, so the mod editor replaces it on screen; its
        // back action closes that editor.
        UIManager.Instance.Close(this);
    }

    public void OnAnimBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditableAnimEditor);
        // Like the mod editor, the animation editor replaces this menu instead of opening on top
        // of it.
        UIManager.Instance.Close(this);
    }

    void OnCommonRegionBtnClick()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorCommonRegion);
    }

    public void OnEditorFormationBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.EditorFormation);
        UIManager.Instance.Close(this);
    }

    void OnTerrainEffectEditorBtn()
    {
        // This entry uses Open rather than OpenUnique and passes no arguments.
        UIManager.Instance.Open(PanelEnum.TerrainEffectEditor);
    }
}
