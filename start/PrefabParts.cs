// The parts of screen prefabs that code indexes in serialized arrays and lists. A screen's prefab is
// otherwise the engine stand-in's blank placeholder (its parts grow on lookup); these arrays have the
// length the prefab gives them, so they are filled here with blank slots, as the prefab's structure. The
// native asset collection (an asset listing the built-in sprites and music) gets the one sprite screens name
// and one music list per music type.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class PrefabParts
{
    public static void Register()
    {
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        // PanelMain.Init: one text and tooltip per resource type 1..5.
        var main = Part<PanelMain>("PanelMain");
        main.ResourceTexts = new TextMeshProUGUI[5];
        main.ResourceToolTips = new ToolTip[5];
        for (int i = 0; i < 5; i++)
        {
            main.ResourceTexts[i] = Slot<TextMeshProUGUI>(main, "Resource" + (i + 1));
            main.ResourceToolTips[i] = main.ResourceTexts[i].gameObject.AddComponent<ToolTip>();
        }
        // PanelMapOverview.GetSprite: 25 region icons.
        Part<PanelMapOverview>("PanelMapOverview").Sprites = Enumerable.Range(0, 25).Select(i => Resources.Load<Sprite>("MapOverviewIcon" + i)).ToArray();
        // The character detail: one property holder per ChrPropertyCategory.
        var detailPanel = Part<PanelCharacterDetailWithList>("PanelCharacterDetailWithList");
        var detail = detailPanel.CharacterDetailUI;
        for (int i = 0; i < 6; i++)
            detail.PropertyItemTransformList.Add(Slot<RectTransform>(detail, "PropertyCategory" + i));
        // Its tabs are one toggle group, held by their list (the tab turned on turns the open one off).
        detail.TabToggleItemList.m_template.GetComponent<Toggle>().group = detail.TabToggleItemList.gameObject.AddComponent<ToggleGroup>();
        // Its setting shows the record on top (Show stops time without it, and only a battle's Hide
        // restores time).
        var setting = typeof(PanelBase).GetField("m_DefaultSetting", flags);
        var detailSetting = (PanelDynamicSetting)setting.GetValue(detailPanel);
        detailSetting.EnabledFlags |= PanelSettingFlags.ShowRecord;
        setting.SetValue(detailPanel, detailSetting);
        // Its item tab: the vault and backpack toggles are one group, the vault's on (UpdateUI turns the
        // backpack's on without notifying when the tab is to show it).
        var props = Part<CharacterUIPropPanel>("CharacterUIPropPanel");
        var stores = props.gameObject.AddComponent<ToggleGroup>();
        props.InventoryToggle.isOn = true;
        props.InventoryToggle.group = stores;
        props.BackpackToggle.group = stores;
        // Its backpack's load and limit stand in BackpackLoad, which it shows for the backpack only.
        var backpackLoad = Slot<RectTransform>(props, "BackpackLoad");
        Slot<TextMeshProUGUI>(backpackLoad, "CurrentLoad");
        Slot<TextMeshProUGUI>(backpackLoad, "MaxLoad");
        // Its diet page: a food slot (its pool's template, hidden) has its name and clear button in its NormalRoot, which it hides for an empty slot.
        var foodTemplate = Field<Transform>(Field<ObjectPool>(Part<CharacterUIDietPanel>("CharacterUIDietPanel"), "SettingPool"), "Template");
        foodTemplate.gameObject.SetActive(false);
        var foodSlot = Slot<RectTransform>(foodTemplate, "NormalRoot");
        Slot<TextMeshProUGUI>(foodSlot, "Name");
        Slot<Button>(foodSlot, "ClearBtn");
        // The travel preparation: its two panel toggles (backpack, default items), one toggle with a
        // tooltip per travel group.
        var travel = Part<PanelTravelPrepare>("PanelTravelPrepare");
        typeof(PanelTravelPrepare).GetField("m_PanelToggles", flags)
            .SetValue(travel, new[] { Slot<Toggle>(travel, "BackpackToggle"), Slot<Toggle>(travel, "DefaultItemToggle") });
        for (int i = 0; i < 3; i++)
        {
            var group = Slot<CustomToggle>(travel, "GroupToggle" + i);
            group.gameObject.AddComponent<ToolTip>();
            travel.GroupToggles.Add(group);
        }
        // Its backpack's and default items' lists and type filters stand in their panels, which its two panel toggles show one at a time.
        foreach (var (panel, parts) in new[] { ("m_BackpackPanel", new[] { "m_BackpackList", "BackpackTypeList" }), ("m_DefaultItemPanel", new[] { "m_DefaultItemList", "m_ItemTypeList" }) })
            foreach (var part in parts)
                Field<Component>(travel, part).transform.SetParent(Field<GameObject>(travel, panel).transform, false);
        // PanelTips: one icon per tip importance.
        Part<PanelTips>("PanelTips").Icons = new[] { Resources.Load<Sprite>("TipIcon0") };
        // PanelSchedule: UpdateChrItem/OnItemInstantiate index the character row's job cells, one per
        // schedule type of the game data (19); the row list (DynamicItemList.SetPageSize) divides its
        // page by the row height, so the page and the row have a size.
        var schedule = Part<PanelSchedule>("PanelSchedule").mChrItemList;
        var row = (RectTransform)typeof(DynamicItemList).GetField("m_template", flags).GetValue(schedule);
        row.sizeDelta = new Vector2(800, 40);
        row.Find("ScheduleItemList").GetComponent<ItemList>().InstantiateItemList(19);
        ((ScrollRect)typeof(DynamicItemList).GetField("m_ScrollRect", flags).GetValue(schedule)).viewport.sizeDelta = new Vector2(800, 600);
        typeof(DynamicItemList).GetField("mPadding", flags).SetValue(schedule, new RectOffset());
        // Its training, meditation and reading dropdowns: the index is the daily quota in 时辰 (ScheduleModel.CheckSchedule
        // gives it index × 120 game minutes), none up to the day's twelve.
        foreach (var quota in new[] { "TrainTimeDropdown", "ZazenTimeDropdown", "ReadTimeDropdown" })
            row.Find(quota).GetComponent<TMP_Dropdown>().AddOptions(new System.Collections.Generic.List<string> { "无", "一时辰", "二时辰", "三时辰",
                "四时辰", "五时辰", "六时辰", "七时辰", "八时辰", "九时辰", "十时辰", "十一时辰", "十二时辰" });
        // PanelSelectBuilding: its building list (DynamicItemList.SetPageSize) shows the rows its page holds, so the page
        // (tall enough for the shipped buildings) and the row have a size.
        var buildings = (DynamicItemList)typeof(PanelSelectBuilding).GetField("m_BuildingList", flags).GetValue(Part<PanelSelectBuilding>("PanelSelectBuilding"));
        ((RectTransform)typeof(DynamicItemList).GetField("m_template", flags).GetValue(buildings)).sizeDelta = new Vector2(200, 30);
        ((ScrollRect)typeof(DynamicItemList).GetField("m_ScrollRect", flags).GetValue(buildings)).viewport.sizeDelta = new Vector2(200, 800);
        // CharacterUIEquipPanel.InitEquipList: one slot icon per EquipmentPosition.
        Part<CharacterUIEquipPanel>("CharacterUIEquipPanel").EquipIcons.AddRange(Enumerable.Range(0, (int)EquipmentPosition.Count).Select(i => Resources.Load<Sprite>("EquipIcon" + i)));
        // PanelForge.Show: three part sliders, each with its percentage, value and max value text.
        var forge = Part<PanelForge>("PanelForge");
        forge.PartSliders = Enumerable.Range(0, 3).Select(i => Slot<Slider>(forge, "PartSlider" + i)).ToArray();
        forge.PercentageTexts = Enumerable.Range(0, 3).Select(i => Slot<TextMeshProUGUI>(forge, "Percentage" + i)).ToArray();
        forge.ForgeValueTexts = Enumerable.Range(0, 3).Select(i => Slot<TextMeshProUGUI>(forge, "ForgeValue" + i)).ToArray();
        forge.MaxForgeValueTexts = Enumerable.Range(0, 3).Select(i => Slot<TextMeshProUGUI>(forge, "MaxForgeValue" + i)).ToArray();
        // Each part's "+N" gain text (PanelForge.UpdatePart) and its critical-hit label (UpdateCriticalLabel).
        forge.AddPartValueTexts = Enumerable.Range(0, 3).Select(i => Slot<TextMeshProUGUI>(forge, "AddPartValue" + i)).ToArray();
        forge.CritGOs = Enumerable.Range(0, 3).Select(i => Slot<RectTransform>(forge, "Crit" + i).gameObject).ToArray();
        // Its naming form (EditRoot: the made weapon, its name and description fields and the finish button), which the forge
        // shows once a weapon is made and whose state its cancel and confirm keys ask, starts hidden.
        var editRoot = Slot<RectTransform>(forge, "EditRoot");
        editRoot.gameObject.SetActive(false);
        forge.EditWeaponText.transform.SetParent(editRoot, false);
        Slot<InputField>(editRoot, "WeaponNameInputField");
        Slot<InputField>(editRoot, "WeaponDescInputField");
        Slot<Button>(editRoot, "FinishEditBtn");
        // Its quick-forge quality stands in the quick-forge tooltip, which the forge hides while the smith has no run to repeat.
        forge.QuickForgeQualityText.transform.SetParent(Slot<ToolTip>(forge, "QuickForgeTooltip").transform, false);
        // PanelEditorKnowledge.Init: three field tooltips.
        var knowledge = Part<PanelEditorKnowledge>("PanelEditorKnowledge");
        knowledge.Tooltips = Enumerable.Range(0, 3).Select(i => Slot<ToolTip>(knowledge, "Tooltip" + i)).ToArray();
        // PanelMartialList: rows alternate between two colours.
        Part<PanelMartialList>("PanelMartialList").ItemColors = new[] { Color.white, new Color(0.9f, 0.9f, 0.9f) };
        // Its art's detail (whose parts it finds by name in InfoRoot) stands in InfoRoot, and so does a character's martial list's (its
        // detail found by name) in root/bg/InfoRoot: each hides that root until an art is clicked.
        var martialList = Part<PanelMartialList>("PanelMartialList");
        martialList.MartialDetailUI.transform.SetParent(martialList.transform.Find("InfoRoot"), false);
        var chrMartialList = Part<PanelCharacterMartialList>("PanelCharacterMartialList");
        Real(chrMartialList.MartialDetailUI.transform, typeof(MartialDetailUI), chrMartialList.transform.Find("root/bg/InfoRoot"));
        chrMartialList.MartialDetailUI = chrMartialList.transform.Find("root/bg/InfoRoot/MartialDetailUI").GetComponent<MartialDetailUI>();
        // The martial lists of a character and of a picker: rows alternate between two colours.
        Part<PanelSelectMartialList>("PanelSelectMartialList").ItemColors = new[] { Color.white, new Color(0.9f, 0.9f, 0.9f) };
        typeof(PanelCharacterMartialList).GetField("m_ItemColors", flags).SetValue(Part<PanelCharacterMartialList>("PanelCharacterMartialList"),
            new[] { Color.white, new Color(0.9f, 0.9f, 0.9f) });
        // The character detail's social page: its relation rows alternate between two colours.
        typeof(PanelSocialDetail).GetField("m_ItemColors", flags).SetValue(Part<CharacterUIContactPanel>("CharacterUIContactPanel").mPanelSocialDetail,
            new[] { Color.white, new Color(0.9f, 0.9f, 0.9f) });
        // The rumours a well-informed source tells (PanelRandomQuest): rows alternate between two colours.
        Part<PanelRandomQuest>("PanelRandomQuest").ItemColors = new[] { Color.white, new Color(0.9f, 0.9f, 0.9f) };
        // The character detail's equipment page: one icon per equipment position; its martial page: one per
        // technique category (8).
        Part<CharacterUIEquipPanel>("CharacterUIEquipPanel").EquipIcons = Enumerable.Range(0, (int)EquipmentPosition.Count).Select(i => Resources.Load<Sprite>("EquipIcon" + i)).ToList();
        Part<CharacterUIMartialPanel>("CharacterUIMartialPanel").MartialIcons = Enumerable.Range(0, 8).Select(i => Resources.Load<Sprite>("MartialIcon" + i)).ToList();
        // Its training page: the knowledge and martial buttons' name, level and experience are parts of their normal
        // face, which the page hides while nothing is picked (each button finds them by name below).
        foreach (var button in new[] { "KnowledgeTrainRoot/KnowledgeBtn", "AutoTrainningRoot/MartialBtn", "PracticeRoot/MartialBtn" })
            foreach (var text in new[] { "Name", "Level", "Exp" })
                Slot<TextMeshProUGUI>(Part<CharacterUITrainPanel>("CharacterUITrainPanel").transform.Find(button + "/normal"), text);
        // PanelSetting: the volume sliders run 0..100 (Show and OnSoundChanged/OnMusicChanged), the auto-save
        // interval in whole minutes; the four and eight direction toggles are one group.
        var settingPanel = Part<PanelSetting>("PanelSetting");
        foreach (var slider in new[] { settingPanel.SoundSlider, settingPanel.MusicSlider })
            Range(slider, 0, 100);
        Range(settingPanel.transform.Find("SavaIntervalSlider").GetComponent<Slider>(), 1, 60);
        Group(settingPanel.transform.Find("root/Content/HotkeyRoot/Direction"), "FourToggle", "EightToggle");
        // Its hot key rows stand in HotkeyRoot, the volumes, auto-save, screen mode and resolution in CommonRoot (the tabs its toggle
        // shows one at a time), the save interval in the auto-save group (see-through, taking no clicks, while auto-save is off).
        var common = settingPanel.transform.Find("root/Content/CommonRoot");
        settingPanel.mKeyItemlsit.transform.SetParent(settingPanel.transform.Find("root/Content/HotkeyRoot"), false);
        foreach (var part in new Component[] { settingPanel.SoundSlider, settingPanel.MusicSlider, settingPanel.SoundText, settingPanel.MusicText, settingPanel.AutoSaveCanvasGroup })
            part.transform.SetParent(common, false);
        foreach (var (part, type, parent) in new[] { ("AutoSaveToggle", typeof(Toggle), common), ("FullscreenDropdown", typeof(TMP_Dropdown), common), ("Resolution", typeof(TMP_Dropdown), common),
            ("ResetResolutionBtn", typeof(Button), common), ("SavaIntervalSlider", typeof(Slider), settingPanel.AutoSaveCanvasGroup.transform), ("IntervalLabel", typeof(TextMeshProUGUI), settingPanel.AutoSaveCanvasGroup.transform) })
            Real(settingPanel.transform.Find(part), type, parent);
        // PanelMap: the pause and speed toggles are one group (PanelMap.OnPauseToggleValueChanged).
        Group(Part<PanelMap>("PanelMap").transform.Find("root/Image/ControlRoot"), "PauseToggle", "X1Toggle", "X2Toggle", "X6Toggle");
        // Its map actions (演奏) stand in root/ActionRoot, which it hides during the overture, and those toggles hold its time group, which it makes
        // dead then.
        var map = Part<PanelMap>("PanelMap");
        map.ActionList.transform.SetParent(map.transform.Find("root/ActionRoot"), false);
        map.TimeCanvasGroup = map.transform.Find("root/Image/ControlRoot").gameObject.AddComponent<CanvasGroup>();
        // PanelArchive: the picked slot's details (ArchiveSlotRoot, found by name and as bg/ArchiveSlotRoot, hidden for an empty slot) hold
        // their texts and the load, mod and delete buttons.
        var archivePanel = Part<PanelArchive>("PanelArchive").transform;
        RealParts(archivePanel, archivePanel.Find("bg"), "bg/ArchiveSlotRoot:SchoolNameText:LeaderNameText:DateTimeText:SystemTimeText:VersionText:Content/buttons/DeleteBtn");
        RealParts(archivePanel, archivePanel.Find("bg/ArchiveSlotRoot/Content/buttons"), "LoadBtn ModBtn");
        // PanelSaveArchive: a slot (its list's template) has its edit and delete buttons in its NormalRoot, which it hides for an empty slot.
        var saveSlot = Slot<RectTransform>(Part<PanelSaveArchive>("PanelSaveArchive").SlotItemList.m_template, "NormalRoot");
        Slot<Button>(saveSlot, "EditBtn");
        Slot<Button>(saveSlot, "DeleteBtn");
        // PanelPlayMusic: its instrument and score lists stand in the roots it opens them in by their buttons (hidden till then) and hides once one is picked.
        var playMusic = Part<PanelPlayMusic>("PanelPlayMusic");
        playMusic.InstrumentList.transform.SetParent(playMusic.InstrumentListRoot.transform, false);
        playMusic.ScoreList.transform.SetParent(playMusic.ScoreListRoot.transform, false);
        playMusic.InstrumentListRoot.SetActive(false);
        playMusic.ScoreListRoot.SetActive(false);
        // PanelGamble: the stake slider counts steps of 50 from the smallest stake, 1.
        Range(Part<PanelGamble>("PanelGamble").AmountSlider, 1, 20);
        // PanelEditableAnimEditor: its AnimPlayer is taken from the pool when it opens (InitAnimPlayerView); the
        // prefab holds none.
        var animEditor = Part<PanelEditableAnimEditor>("PanelEditableAnimEditor");
        Object.DestroyImmediate(animEditor.AnimPlayer.gameObject);
        animEditor.AnimPlayer = null;
        // Its tool panel's part and tool dropdowns list these (InitToolPanel): the parts in attachment order (0 the
        // picture, 1-3 the upper, middle and lower hurt slots, 4 the hit effect's, 5 the ground effect's), the handles
        // move, rotate, scale.
        animEditor.AnimParts = new() { "图片", "上受击点", "中受击点", "下受击点", "命中特效点", "环境特效点" };
        animEditor.Tools = new() { "移动", "旋转", "缩放" };
        // PanelSmallMap.AddMapMark: one mark sprite per SmallMapMarkType.
        typeof(PanelSmallMap).GetField("m_MarkSprites", flags).SetValue(Part<PanelSmallMap>("PanelSmallMap"),
            Enumerable.Range(0, System.Enum.GetValues(typeof(SmallMapMarkType)).Length).Select(i => Resources.Load<Sprite>("MapMark" + i)).ToArray());
        // Its line lists: one per line direction (vertical, horizontal and the two diagonals), each an
        // item list with a line template.
        var smallMap = Part<PanelSmallMap>("PanelSmallMap");
        smallMap.LineLists = Enumerable.Range(0, 4).Select(i =>
        {
            var lines = Slot<ItemList>(smallMap, "LineList" + i);
            lines.m_template = Slot<RectTransform>(lines, "Line");
            return lines;
        }).ToArray();
        // Its map (scroll view, regions, lines and marks) stands in SmallMap, the overview's locations in MapOverview and the map's name in
        // TitleRoot: it shows the map's or the overview's as the overview opens or closes.
        foreach (var part in new Component[] { smallMap.mScrollRect, smallMap.RegionList, smallMap.MapMarkList, Field<ItemList>(smallMap, "m_CustomMarkList") }.Concat(smallMap.LineLists))
            part.transform.SetParent(smallMap.transform.Find("SmallMap"), false);
        smallMap.mLocationList.transform.SetParent(smallMap.transform.Find("MapOverview"), false);
        Real(smallMap.transform.Find("SmalMapTitleText"), typeof(TextMeshProUGUI), smallMap.transform.Find("TitleRoot"));
        // The editors and pickers with a catalog tree: their catalog data fills the catalog tree beside it.
        foreach (var editor in new[] { typeof(PanelTriggerEditor), typeof(PanelEditorCharacter), typeof(PanelEditorQuest), typeof(PanelEditorModifier),
            typeof(PanelEditorMartialSkill), typeof(PanelEditorRecipe), typeof(PanelEditorCrop), typeof(PanelEnvironmentObjEditor),
            typeof(PanelEditMapInteraction), typeof(PanelTerrainEffectEditor), typeof(PanelSelectCharacterInfo),
            typeof(PanelSelectMapInteraction), typeof(PanelSelectModifier), typeof(PanelSelectQuest), typeof(PanelEditorFormularList), typeof(PanelEditMapEntity) })
            FillsTree(Resources.Load<GameObject>(editor.Name + GameStart.Consts.Suffix).GetComponent(editor), "TreeViewData", "CatalogTree");
        FillsTree(Part<PanelSelectMapEntity>("PanelSelectMapEntity"), "TreeViewEntityData", "CatalogTree");
        // The screens' trees (TreeView; the knowledge, poison, random property and help editors' catalogs): the node their pool copies,
        // under the nodes root whose toggle group holds the nodes' content toggles (TreeView.SelectNode leaves switching the others off to it).
        foreach (var tree in InScreens<TreeView>())
            NodeTemplate(tree);
        // The trigger editor's event, condition and action trees (found by name) hold their functions' nodes alike.
        // Their content toggles are one group, TriggerContent's, where the editor finds the selected node (its Delete key).
        foreach (var tree in new[] { "EventTree", "ConditionTree", "ActionTree" })
            NodeTemplate(Part<PanelTriggerEditor>("PanelTriggerEditor").transform.Find(tree).GetComponent<TreeView>(),
                Path<CustomToggleGroup>(Part<PanelTriggerEditor>("PanelTriggerEditor"), "TriggerContent"));
        // The martial skill editor's move trees alike (turning a skill type on or off adds or removes its roots).
        foreach (var tree in new[] { "NormalMovesTree", "ActiveMovesTree", "PassiveMovesTree" })
            NodeTemplate(Part<PanelEditorMartialSkill>("PanelEditorMartialSkill").transform.Find(tree).GetComponent<TreeView>());
        // PanelCreateSchool: the character rows are one toggle group, held by their list (SwitchCharacterSelection).
        var chrRows = Part<PanelCreateSchool>("PanelCreateSchool").CharacterList;
        chrRows.m_template.GetComponent<Toggle>().group = chrRows.gameObject.AddComponent<ToggleGroup>();
        FillsTree(Part<PanelEditorRandomQuest>("PanelEditorRandomQuest"), "m_TreeViewData", "m_CatalogTree");
        FillsTree(Part<PanelSelectRecipe>("PanelSelectRecipe"), "m_TreeViewData", "m_RecipeTreeView");
        // PanelEditorAttackEffect/PanelEditorDefenceEffect.ShowContent: the two choke texts (GetChokeText(1), (2)).
        var attackEffect = Part<PanelEditorAttackEffect>("PanelEditorAttackEffect");
        attackEffect.ChokeTexts = Enumerable.Range(0, 2).Select(i => Slot<TextMeshProUGUI>(attackEffect, "ChokeText" + i)).ToArray();
        var defenceEffect = Part<PanelEditorDefenceEffect>("PanelEditorDefenceEffect");
        defenceEffect.ChokeTexts = Enumerable.Range(0, 2).Select(i => Slot<TextMeshProUGUI>(defenceEffect, "ChokeText" + i)).ToArray();
        // PanelEditorCharacter.Init: the weapon, armor and jewelry quality dropdowns (each with its caption).
        var editorCharacter = Part<PanelEditorCharacter>("PanelEditorCharacter");
        editorCharacter.EquipQualityDropdowns = Enumerable.Range(0, 3).Select(i => Path<Dropdown>(editorCharacter, "EquipQuality" + i)).ToArray();
        // PanelMapPopMenu.Show: its background, and the mirrored one when the menu opens on the other side.
        typeof(PanelMapPopMenu).GetField("m_Backgrounds", flags).SetValue(Part<PanelMapPopMenu>("PanelMapPopMenu"),
            new[] { Resources.Load<Sprite>("MapPopMenuBg0"), Resources.Load<Sprite>("MapPopMenuBg1") });
        // PanelEditorTimePeriod.Show: the unit dropdown holds one option per TimeUnit (indexed by the unit).
        Part<PanelEditorTimePeriod>("PanelEditorTimePeriod").transform.Find("TotalUnitDropdown").GetComponent<Dropdown>()
            .AddOptions(new System.Collections.Generic.List<string> { "秒", "分", "刻", "时", "日" });
        // PanelEditorTime.ShowTime: beside the days its Init fills, the month, hour and quarter dropdowns hold one option per value
        // (0: the current one; the hours by the twelve branches, 0 standing for hour 24; a branch's eight quarters).
        foreach (var (name, options) in new[] { ("Months", "0 春季 夏季 秋季 冬季"), ("Hours", "0 子 丑 寅 卯 辰 巳 午 未 申 酉 戌 亥"), ("Quarters", "初刻 一刻 二刻 三刻 四刻 五刻 六刻 七刻") })
            Part<PanelEditorTime>("PanelEditorTime").transform.Find(name + "/Dropdown").GetComponent<Dropdown>().AddOptions(options.Split(' ').ToList());
        // PanelEditorCommonRegion.UpdateCurRegionInfo: the type dropdown holds one option per CommonRegionType (indexed by the type).
        Part<PanelEditorCommonRegion>("PanelEditorCommonRegion").transform.Find("RegionInfoRoot/TypeDropdown").GetComponent<Dropdown>()
            .AddOptions(new System.Collections.Generic.List<string> { "森林", "矿场", "店铺", "马厩", "青楼", "医馆" });
        // PanelEditorForest.UpdateCurObjectInfo: the work type dropdown holds one option per ForestWorkType (indexed by the type).
        Part<PanelEditorForest>("PanelEditorForest").transform.Find("WorkTypeDropdown").GetComponent<Dropdown>()
            .AddOptions(new System.Collections.Generic.List<string> { "伐木", "狩猎", "采集" });
        // Its work name dropdown holds one option per GameData's forest WorkNameIDs (indexed as that list).
        Part<PanelEditorForest>("PanelEditorForest").transform.Find("WorkNameDropdown").GetComponent<Dropdown>()
            .AddOptions(new System.Collections.Generic.List<string> { "伐木", "采药", "狩猎" });
        // PanelEditorQuest.UpdateStageInfo: the stage's trigger dropdown holds one option per QuestTriggerType (indexed by the type).
        Part<PanelEditorQuest>("PanelEditorQuest").TriggerDropdown.AddOptions(new System.Collections.Generic.List<string> { "实体", "位置", "地图", "战斗", "时间" });
        // Its stage's content tabs (ContentTabGroup, switched by ContentTab's index; its path, by the objective tab's add button, is
        // ContentRoot/InfoRoot/StageInfoRoot/TextItem/StageContentRoot) hold the messages, the rewards (favor, alliance, items), options,
        // objectives, entity talk and reset stages, each list with its add button; the messages show first.
        var questEditor = Part<PanelEditorQuest>("PanelEditorQuest");
        var questTabs = questEditor.ContentTabGroup.transform;
        questTabs.name = "StageContentRoot";
        questTabs.SetParent(questEditor.transform.Find("ContentRoot/InfoRoot/StageInfoRoot/TextItem"), false);
        questEditor.transform.Find("MessageToggle").GetComponent<Toggle>().isOn = true;
        foreach (var (tab, parts) in new[] { ("MessageRoot", "MessageList AddMessageBtn"), ("RewardRoot", "FavorList AddFavorBtn AllianceList AddAllianceBtn RewardItemList AddItemBtn"),
            ("OptionRoot", "OptionList AddOptionBtn"), ("ObjectiveRoot", "ObjectiveList AddBtn"), ("TalkMsgRoot", "EntityTalkList AddEntityTalkBtn"), ("ResetStagesRoot", "ResetStageList AddResetStageBtn") })
        {
            var questTab = Slot<RectTransform>(questTabs, tab);
            questTab.gameObject.SetActive(tab == "MessageRoot");
            foreach (var part in parts.Split(' '))
                if (part.EndsWith("Btn"))
                    Real(questEditor.transform.Find(part), typeof(Button), questTab);
                else
                    Field<Component>(questEditor, part).transform.SetParent(questTab, false);
        }
        // PanelTerrainEffectEditor.OnFxTypeDropdownValueChanged: the effect type dropdown holds the native FX (0) and the FX data (1).
        Part<PanelTerrainEffectEditor>("PanelTerrainEffectEditor").FxTypeDropdown.AddOptions(new System.Collections.Generic.List<string> { "原生特效", "特效数据" });
        // PanelEditorRandomQuest: the entity's gender dropdown holds one option per GenderFlag (0 male, 1 female, 2 either; indexed by the flag).
        ((TMP_Dropdown)typeof(PanelEditorRandomQuest).GetField("m_EntityGenderDropdown", flags).GetValue(Part<PanelEditorRandomQuest>("PanelEditorRandomQuest")))
            .AddOptions(new System.Collections.Generic.List<string> { "男", "女", "任意" });
        // Its info tabs (InfoRoot/ExtraInfoRoot/InfoTabGroup, whose TabGroup shows one by name; 物品 first) each hold their rows' list with its
        // add (and copy) button, the picked row's info (found by name, with the parts it finds below it, after a colon) and the weight list with
        // its buttons; the map region's info shows one tab a region type (switched by its index) and, for every type, the trace toggle.
        var randomQuestPanel = Part<PanelEditorRandomQuest>("PanelEditorRandomQuest").transform;
        var infoTabs = randomQuestPanel.Find("InfoRoot/ExtraInfoRoot/InfoTabGroup");
        foreach (var (tab, parts) in new[] { ("ItemRoot", "m_RandomItemList AddRandomItemBtn RandomItemInfoRoot m_ItemWeightItemList AddItemWeightBtn CopyItemWeightBtn PasteItemWeightBtn ClearItemWeightBtn"),
            ("AllianceRoot", "m_RandomAllianceList AddAllianceBtn AllianceInfoRoot:IndexText m_AllianceWeightItemList AddAllianceWeightBtn CopyAllianceWeightBtn PasteAllianceWeightBtn ClearAllianceWeightBtn"),
            ("EntityRoot", "m_RandomEntityList AddEntityBtn CopyEntityBtn EntityInfoRoot:EntityPropertyRoot:GenderRoot:AllianceRoot:InfoRoot:DataRoot:ContextArgIdx:EntityPosition " +
                "m_EntityWeightItemList AddEntityWeightBtn CopyEntityWeightBtn PasteEntityWeightBtn ClearEntityWeightBtn"),
            ("MapRegionRoot", "m_MapRegionItemList AddQuestMapRegionBtn CopyQuestMapRegionBtn MapRegionInfoRoot m_MapRegionWeightItemList AddMapRegionWeightBtn CopyMapRegionWeightBtn PasteMapRegionWeightBtn ClearMapRegionWeightBtn"),
            ("TriggerRoot", "m_TriggerItemList AddTriggerBtn") })
        {
            RealParts(infoTabs, infoTabs, tab + ":IndexText");
            var infoTab = infoTabs.Find(tab);
            infoTab.gameObject.SetActive(tab == "ItemRoot");
            foreach (var part in parts.Split(' '))
                if (part.StartsWith("m_"))
                    Field<Component>(randomQuestPanel.GetComponent<PanelEditorRandomQuest>(), part).transform.SetParent(infoTab, false);
                else if (part == "MapRegionInfoRoot")
                {
                    var regionTabs = Tabs(randomQuestPanel, part, infoTab, "Entity", "Random", "DungeonRegion", "RandomCity").GetComponent<TabGroup>();
                    regionTabs.Tabs = regionTabs.transform.Cast<Transform>().ToArray();
                    Field<Component>(randomQuestPanel.GetComponent<PanelEditorRandomQuest>(), "m_MapRegionTraceToggle").transform.SetParent(regionTabs.transform, false);
                }
                else
                    RealParts(randomQuestPanel, infoTab, part);
        }
        RealParts(randomQuestPanel, infoTabs.Find("EntityRoot/EntityInfoRoot"), "ActiveAttackToggle"); // shown only with an entity picked
        Real(infoTabs, typeof(TabGroup), infoTabs.parent);
        // The effect editors: the value, stack and duration dropdowns hold one option per VariableValueType, the condition dropdowns
        // probability (0) or trigger (1), the cooldown dropdowns one per EffectCooldownType (each indexed by its value).
        var effectEditors = new Component[] { attackEffect, defenceEffect, Part<PanelEditorPerformEffect>("PanelEditorPerformEffect"), Part<PanelEditorPerformModifier>("PanelEditorPerformModifier") };
        foreach (var effectEditor in effectEditors)
            foreach (var (name, options) in new[] { ("ValueDropdown", "数值 公式"), ("StackDropdown", "数值 公式"), ("DurationDropdown", "数值 公式"), ("ConditionDropdown", "概率 触发器"), ("CooldownDropdown", "无冷却 按回合冷却 按行动冷却") })
                (effectEditor.GetType().GetField(name)?.GetValue(effectEditor) as TMP_Dropdown)?.AddOptions(options.Split(' ').ToList());
        // Their value, stack and condition (the modifier's duration) tab groups, switched by those dropdowns' index, stand in the root their
        // button is found in: 数值 holds the input, 公式 the formula button and the formula's name; 概率 the probability, 触发器 the trigger button and its name.
        foreach (var effectEditor in effectEditors)
            foreach (var tab in new[] { "ValueEditTabGroup ValueRoot ValueInput ValueText FormularID 数值 公式", "ValueEditTabGroup RoundRoot DurationInput DurationText FormularID 数值 公式",
                "StackEditTabGroup ModifierStackRoot StackInput StackText FormularID 数值 公式", "ConditionTabGroup ConditionRoot ProbabilityInput ConditionText ConditionTriggerBtn 概率 触发器" }.Select(t => t.Split(' ')))
                if (effectEditor.GetType().GetField(tab[2]) != null)
                {
                    var tabs = Field<TabGroup>(effectEditor, tab[0]).transform;
                    tabs.SetParent(effectEditor.transform.Find(tab[1]), false);
                    Field<Component>(effectEditor, tab[2]).transform.SetParent(Slot<RectTransform>(tabs, tab[5]), false);
                    Field<Component>(effectEditor, tab[3]).transform.SetParent(Slot<RectTransform>(tabs, tab[6]), false);
                    Real(tabs.parent.Find(tab[4]), typeof(Button), tabs.Find(tab[6]));
                }
        // PanelEditorEffectOverTime: its value root (root/Content/Value/ValueRoot, as its paths name it; a TabGroup switched by the type
        // dropdown's index, one option per VariableValueType) holds the value input (数值, its InputField) and the formula button with the formula's name (公式).
        var overTimeEditor = Part<PanelEditorEffectOverTime>("PanelEditorEffectOverTime");
        overTimeEditor.TypeDropdown.AddOptions(new System.Collections.Generic.List<string> { "数值", "公式" });
        var overTimeValue = overTimeEditor.transform.Find("root/Content/Value/ValueRoot");
        overTimeEditor.ValueInput.name = "InputField";
        overTimeEditor.ValueInput.transform.SetParent(overTimeValue, false);
        overTimeValue.Find("FormularIDBtn/FormularIDText");
        Real(overTimeValue, typeof(TabGroup), overTimeValue.parent);
        // The property rows of the item, modifier and character setting editors: the effect dropdown holds one option per
        // PropertyEffectType, the value dropdown one per VariableValueType (CharacterPropertyEdit.InitPropertyItem; indexed by the type).
        foreach (var edit in new[] { Part<PanelEditorItem>("PanelEditorItem").PropertyEditComponent, Part<PanelEditorModifier>("PanelEditorModifier").PropertyEditComponent,
            Part<PanelEditorCharacterSetting>("PanelEditorCharacterSetting").PropertyEditComponent })
        {
            Template<Dropdown>(edit.PropertyItemList, "EffectDropdown").AddOptions(new System.Collections.Generic.List<string> { "附加", "恢复" });
            Template<Dropdown>(edit.PropertyItemList, "TypeDropdown").AddOptions(new System.Collections.Generic.List<string> { "数值", "公式" });
        }
        // The trigger picker (PanelSelectTrigger): its trigger data fills its catalog tree.
        FillsTree(Part<PanelSelectTrigger>("PanelSelectTrigger"), "TreeViewData", "CatalogTree");
        // PanelEditorItem: its tabs are the children of root/ItemInfoRoot (whose TabGroup shows one by name); the property rows
        // and equipment effects stand in 属性, the building properties in 装饰, the four poison effects in 毒素, the triggers in 触发器.
        var itemPanel = Part<PanelEditorItem>("PanelEditorItem").transform;
        var itemTabs = Tabs(itemPanel, "ItemInfoRoot", itemPanel.Find("root"), "BasicInfoTab", "PropertyInfoTab", "DecorationTab", "PoisonEffectTab", "TriggerTab");
        foreach (var (tab, part) in new[] { ("PropertyInfoTab", "PropertyEditComponent"), ("PoisonEffectTab", "PoisonEffectList"), ("TriggerTab", "TriggerList") })
            itemPanel.Find(part).SetParent(itemTabs.Find(tab), false);
        RealParts(itemPanel, itemTabs.Find("PropertyInfoTab"), "PropertyList HitEffectList AddHitEffectBtn DefenceEffectList AddDefenceEffectBtn");
        RealParts(itemPanel, itemTabs.Find("DecorationTab"), "BuildingPropertyItemList");
        Real(itemPanel.Find("AddTriggerBtn"), typeof(Dropdown), itemTabs.Find("TriggerTab"));
        // Its 基本 tab (BasicInfoTab/InfoRoot, as its paths name it) holds the rest, with the sections it shows by sub type or use: each part
        // found by name is made real there with its component (by its name's end), and the parts it finds below it (after a colon).
        var basicInfo = itemTabs.Find("BasicInfoTab/InfoRoot");
        var itemFields = Part<PanelEditorItem>("PanelEditorItem");
        foreach (var part in new Component[] { itemFields.mItemUnitDropdown, itemFields.PoisonToggle, itemFields.TreatPoisonCountInput, itemFields.TreatPoisonValueInput, itemFields.TreatPoisonCritInput })
            part.transform.SetParent(basicInfo, false);
        foreach (var (section, parts) in new[] { ("", "NameLocalizationIDBtn:Text DescLocalizationIDBtn:Text EquipEffectTextBtn:Text ReadableContentBtn:Text InfoIDEditBtn InfoIDText " +
            "PriceInputField GradeInputField MaxStackInputField SubTypeDropdown ResourceTypeDropdown ColorBtn FlagList GenderFlagList ProjectileRoot MaleCloth FemaleCloth " +
            "DisguiseSpriteRoot ContainMartialRoot ContainKnowledgeRoot:Name ContainRecipeRoot PaperRoot UseRoot"), ("ProjectileRoot", "ProjectileBtn ClearProjectileBtn ProjectileNameText"),
            ("MaleCloth", "MaleClothSpriteBtn:SpName ClearMaleClothSpriteBtn"), ("FemaleCloth", "FemaleClothSpriteBtn:SpName ClearFemaleClothSpriteBtn"),
            ("DisguiseSpriteRoot", "DisguiseBtn:DisguiseText ClearDisguiseBtn"), ("ContainMartialRoot", "EditMartialBtn:Name ClearMartialBtn"), ("ContainRecipeRoot", "RecipeBtn:Name ClearRecipeBtn"),
            ("PaperRoot", "PaperMartialTypeDropdown PaperMaxLevelInputField PaperExpInputField"),
            ("UseRoot", "EffectiveUseDesc:Text PotentialInputField ZhenqiInputField InjuryList AddInjuryBtn CriticalValueInput AddModifierBtn") })
            RealParts(itemPanel, basicInfo.Find(section), parts);
        itemFields.mModifierItemList.transform.SetParent(basicInfo.Find("UseRoot"), false);
        foreach (var cloth in new[] { "MaleCloth/MaleClothSpriteBtn", "FemaleCloth/FemaleClothSpriteBtn" })
            basicInfo.Find(cloth).gameObject.AddComponent<ToolTip>();
        // PanelEditorModifier: its EffectRoot (BasicToggle and TriggerToggle switch it) holds the property rows, effects over time and hit and
        // defence effects in CommonEffectRoot, the triggers in TriggerRoot.
        var modifierPanel = Part<PanelEditorModifier>("PanelEditorModifier").transform;
        var modifierTabs = Tabs(modifierPanel, "EffectRoot", modifierPanel, "CommonEffectRoot", "TriggerRoot");
        foreach (var part in new[] { "PropertyEditComponent", "EffectList", "mAttackEffectList", "mDefenceEffectList" })
            modifierPanel.Find(part).SetParent(modifierTabs.Find("CommonEffectRoot"), false);
        RealParts(modifierPanel, modifierTabs.Find("CommonEffectRoot"), "AddEffectBtn AddHitEffectBtn AddDefenceEffectBtn");
        modifierPanel.Find("TriggerList").SetParent(modifierTabs.Find("TriggerRoot"), false);
        Real(modifierPanel.Find("AddTriggerBtn"), typeof(Dropdown), modifierTabs.Find("TriggerRoot"));
        // PanelEditorRandomProperty: its TabGroup is root/BaiscInfoRoot (as its paths name it), one tab a property type (UpdateInfo switches by
        // the type's name), each holding the rows and choices its Update method of that type fills; beside them, for every type, the item-type toggles
        // and the picked property's ID, group, grades and name button.
        var randomPanel = Part<PanelEditorRandomProperty>("PanelEditorRandomProperty");
        randomPanel.TabGroup = Tabs(randomPanel.transform, "root/BaiscInfoRoot", randomPanel.transform.Find("root"), "Simple", "Martial", "AttackEffect", "DefenceEffect", "Special").GetComponent<TabGroup>();
        foreach (var (tab, part) in new[] { ("Simple", "PropertyList"), ("Simple", "PropertyDropdown"), ("Simple", "FactorToggle"), ("Martial", "MartialList"),
            ("AttackEffect", "AttackEffectList"), ("DefenceEffect", "DefenceEffectList"), ("Special", "SpecialList") })
            randomPanel.transform.Find(part).SetParent(randomPanel.TabGroup.transform.Find(tab), false);
        randomPanel.TabGroup.Tabs = randomPanel.TabGroup.transform.Cast<Transform>().ToArray();
        foreach (var part in new[] { "AvailableTypeList", "IDInput", "GroupInput", "MinGradeInput", "MaxGradeInput" })
            randomPanel.transform.Find(part).SetParent(randomPanel.TabGroup.transform, false);
        RealParts(randomPanel.transform, randomPanel.TabGroup.transform, "NameIDBtn:Text");
        randomPanel.transform.Find("MartialButton/Text");
        Real(randomPanel.transform.Find("MartialButton"), typeof(Button), randomPanel.TabGroup.transform.Find("Martial"));
        // PanelEditMapEntity: its ContentRoot shows one tab a content toggle (ContentRootTransNames, 基础设置 first), each holding its list and
        // add button; the 询问列表 its inquiries, answers and question, the 背包物品 its copy and paste buttons, the 时间表 its appear and disappear texts.
        var entityPanel = Part<PanelEditMapEntity>("PanelEditMapEntity").transform;
        var entityTabs = Tabs(entityPanel, "ContentRoot", entityPanel, Field<string[]>(entityPanel.GetComponent<PanelEditMapEntity>(), "ContentRootTransNames"));
        foreach (var (tab, parts) in new[] { ("AttributesRoot", "AttributesList"), ("MapInteractionRoot", "MapInteractionList AddActionBtn"), ("InquiryRoot", "AddInquiryBtn AddAnswerBtn QuestionTextBtn"),
            ("BackpackRoot", "BackpackList AddItemBtn PasteListBtn CopyBackpackBtn PasteBackpackBtn"), ("TimeTableRoot", "TimeTableList AddTimeTableBtn AppearDescRoot:EditBtn:ClearBtn DisappearDescRoot:EditBtn:ClearBtn") }
            .Concat(new[] { "AttackText", "Greeting", "ConditionalGreeting", "Dialogue", "ConditionalTalk", "SchoolTalk", "RandomTalk" }.Select(t => (t + "Root", t + "List Add" + t + "Btn"))))
            RealParts(entityPanel, entityTabs.Find(tab), parts);
        foreach (var desc in new[] { "AppearDesc", "DisappearDesc" })
            Real(entityPanel.Find(desc), typeof(InputField), entityTabs.Find("TimeTableRoot"));
        foreach (var part in new[] { "m_InquiryItemList", "m_AnswerItemList", "m_QuestionText", "m_InquiryVisibilityBtn", "m_InquiryActionBtn" })
            entityPanel.Find(part).SetParent(entityTabs.Find("InquiryRoot"), false);
        // PanelEditorCharacter: its ContentRoot/ContentTabGroup shows one tab a content toggle (ContentRootTransNames, 基础-战斗 first with the
        // property rows and equipment): the skills in 武功 (MartialRoot), the knowledge in 知識, the settings in 背景 (ChrSettingRoot), the
        // preset's options in 模板数据 (PresetRoot), the image choices in 形象 (ChrImageRoot, its toggles in ImageToggleGroup).
        var chrPanel = Part<PanelEditorCharacter>("PanelEditorCharacter").transform;
        var chrTabs = Tabs(chrPanel, "ContentRoot/ContentTabGroup", chrPanel.Find("ContentRoot"), Field<string[]>(chrPanel.GetComponent<PanelEditorCharacter>(), "ContentRootTransNames"));
        Real(chrPanel.Find("ContentToggleGroup"), typeof(ItemList), chrPanel.Find("ContentRoot")); // its tab toggles stand in ContentRoot, which shows only with a character picked
        chrPanel.Find("ContentRoot").gameObject.SetActive(false);
        foreach (var (tab, parts) in new[] { ("MartialRoot", "MartialSkillItemList EquipMartialSkillItemList AddBasicSkillBtn AddPrimarySkillBtn SetAllMartialLevelBtn SetAllMaxMartialLevelBtn " +
            "CopySkillBtn PasteSkillBtn AddSkillBtn AllMartialLevelInputField AllMartialMaxLevelInputField"), ("KnowledgeRoot", "KnowledgeItemList SetAllKnowledgeLevelBtn CopyKnowledgeBtn " +
            "PasteKnowledgeBtn AddKnowledgeBtn AllKnowledgeLevelInputField"), ("ChrSettingRoot", "FamilySetting:SelectBtn:Name ExperienceSetting:SelectBtn:Name"), ("PresetRoot", "EditBlock " +
            "PresetNatureRoot:EditRoot PropertyRoot:EditRoot PresetGenderRoot:EditRoot PresetAgeRoot:EditRoot ExpRoot:EditRoot MoralRoot:EditRoot ClothRoot:EditRoot WeaponRoot:EditRoot " +
            "ArmorRoot:EditRoot SpecialRoot:EditRoot AddClothBtn AddWeaponBtn AddArmorBtn AddSpecialBtn"), ("ChrImageRoot/ImageToggleGroup", "EditImageBtnRoot"), ("ChrImageRoot", "EditCustomImageBtnRoot") })
            RealParts(chrPanel, chrTabs.Find(tab), parts);
        RealParts(chrPanel, chrPanel.Find("EditImageBtnRoot"), "EditImageBtn");
        RealParts(chrPanel, chrPanel.Find("EditCustomImageBtnRoot"), "EditCustomImageBtn");
        Real(chrPanel.Find("EquipRoot"), typeof(ItemList), chrTabs.Find("BattleRoot"));
        foreach (var (tab, parts) in new[] { ("BattleRoot", "mInitialPropertyList"), ("MartialRoot", "MartialLevelToolTip"), ("KnowledgeRoot", "KnowledgeLevelToolTip"),
            ("ChrSettingRoot", "EnableSettingToggle RandomChrSettingToggle"), ("PresetRoot", "PresetToggle NatureToggle PropertyToggle GenderToggle AgeToggle ExpToggle MoralToggle ClothToggle " +
            "WeaponToggle ArmorToggle SpecialToggle NatureList GenderList ClothGenderList ClothList WeaponList ArmorList SpecialList EquipQuality0 EquipQuality1 EquipQuality2"),
            ("ChrImageRoot/ImageToggleGroup", "ShadowToggle RandomImageToggle EditImageToggle CustomImageToggle") })
            foreach (var part in parts.Split(' '))
                chrPanel.Find(part).SetParent(chrTabs.Find(tab), false);
        // SearchableDropdown.Show opens its list object (Dropdown) only while that is hidden, and Hide hides it: in every
        // screen's prefab each searchable dropdown's list object starts hidden.
        foreach (var dropdown in InScreens<SearchableDropdown>())
            dropdown.Dropdown.SetActive(false);
        // PanelMapEditor.UpdateExit: one exit list per direction (0-7, as its EditBtn0-7).
        var mapEditor = Part<PanelMapEditor>("PanelMapEditor");
        mapEditor.RegionItemLists = Enumerable.Range(0, 8).Select(i => Path<ItemList>(mapEditor, "RegionItemList" + i)).ToArray();
        // PanelStablePrepare: one moral toggle per moral type the stay takes (0 inherit, 1, 2; PanelStable.InitWorkerItem).
        var stablePrepare = Part<PanelStablePrepare>("PanelStablePrepare");
        var morals = (System.Collections.Generic.List<Toggle>)typeof(PanelStablePrepare).GetField("m_MoralToggles", flags).GetValue(stablePrepare);
        morals.AddRange(Enumerable.Range(0, 3).Select(i => Slot<Toggle>(stablePrepare, "MoralToggle" + i)));
        // EditableAssetsManager.Init: the native asset collection lists the built-in sprites by long name; the one
        // listed here is the blank picture PanelPlasticSurgery.InitCustomTex picks with no gallery picture (its art,
        // as all art here, loads as a blank placeholder).
        var nativeAssets = ScriptableObject.CreateInstance<NativeAssetCollection>();
        nativeAssets.Sprites.Add(new AnimSprite { Name = "emptypng.png" });
        // CharacterImageManager.Init sorts the native sprites named "{part}_{gender}_{n}" into the face parts' lists: three
        // blank placeholders a part and gender, so that a random face (PanelPlasticSurgery's RandomBtn) differs.
        for (var part = (CharacterImagePartType)0; part < CharacterImagePartType.Count; part++)
            for (int gender = 0; gender < CharacterImageManager.GenderCount; gender++)
                for (int n = 0; n < 3; n++)
                    nativeAssets.Sprites.Add(new AnimSprite { Name = $"{part}_{gender}_{n}.png" });
        // AudioManager.GetBGMList: one background-music list per BackgroundMusicType, each naming one listed clip.
        nativeAssets.BGMLists = System.Enum.GetNames(typeof(BackgroundMusicType)).Select(type =>
        {
            nativeAssets.Audios.Add(new AnimAudio { Name = "bgm_" + type.ToLowerInvariant() });
            return new System.Collections.Generic.List<string> { "bgm_" + type.ToLowerInvariant() };
        }).ToArray();
        Engine.RegisterAsset("NativeAssetCollection.asset", nativeAssets);
        // PanelSchoolShop.UpdateShopInfo and PanelSchoolTheatre.UpdateInfo: their info texts (8 and 15).
        var schoolShop = Part<PanelSchoolShop>("PanelSchoolShop");
        schoolShop.InfoTexts = Enumerable.Range(0, 8).Select(i => Slot<TextMeshProUGUI>(schoolShop, "InfoText" + i)).ToArray();
        // Its runner's name stands in the runner's block, which it hides while none runs the shop.
        schoolShop.InfoTexts[0].transform.SetParent(schoolShop.transform.Find("PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item/content"), false);
        // PanelSmithy: its forge, enchase, repair and mixed-forge buttons and the mixed forge's warning stand in its 锻造 tab.
        var smithy = Part<PanelSmithy>("PanelSmithy").transform;
        var forgeTab = smithy.Find("PanelBuildingRoot/SmithyRoot");
        foreach (var button in new[] { "SocketBtn", "ForgeBtn", "RepairBtn", "MixedForgeBtn" })
            Slot<Button>(forgeTab, button);
        Slot<TextMeshProUGUI>(forgeTab, "specialforge_warning");
        // PanelHouse: its owner and the buttons that set or clear him stand in its 信息 tab.
        var houseInfo = Part<PanelHouse>("PanelHouse").transform.Find("PanelBuildingRoot/MainRoot");
        Slot<TextMeshProUGUI>(houseInfo, "OwnerNameText");
        Slot<Button>(houseInfo, "SetOwnerBtn");
        Slot<Button>(houseInfo, "CancelOwnerBtn");
        var theatre = Part<PanelSchoolTheatre>("PanelSchoolTheatre");
        theatre.InfoTexts = Enumerable.Range(0, 15).Select(i => Slot<TextMeshProUGUI>(theatre, "InfoText" + i)).ToArray();
        // Its manager's and lead performer's names stand in their blocks (Item, Item2), which it hides while none is sent.
        for (int i = 0; i < 2; i++)
            theatre.InfoTexts[i].transform.SetParent(theatre.transform.Find("PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item" + (i == 0 ? "" : "2") + "/content"), false);
        // The production rooms' PanelProduce lists (DynamicItemList.SetPageSize reads their scroll view's viewport).
        foreach (var room in new[] { "PanelKitchen", "PanelTailorRoom", "PanelHandworkRoom", "PanelWorkshop", "PanelDispensary" })
        {
            var produce = Resources.Load<GameObject>(room + GameStart.Consts.Suffix).transform.Find("PanelProduce").GetComponent<PanelProduce>();
            FillsTree(produce, "m_TreeViewData", "m_RecipeTreeView"); // its recipe data fills its recipe tree,
            var recipeRow = ((TreeViewCustom)typeof(PanelProduce).GetField("m_RecipeTreeView", flags).GetValue(produce)).DefaultItem;
            recipeRow.Icon = Slot<Image>(recipeRow, "Icon"); // whose row (too deep in the room's prefab to be filled) has its parts
            recipeRow.TextAdapter = Slot<UIWidgets.TextAdapter>(recipeRow, "Text");
            recipeRow.WarningIcon = Slot<Image>(recipeRow, "WarningIcon");
            recipeRow.Tooltip = Slot<ToolTip>(recipeRow, "Tooltip");
            foreach (var list in new[] { "m_ProducingList", "m_ProductList" })
            {
                var scroll = (ScrollRect)typeof(DynamicItemList).GetField("m_ScrollRect", flags).GetValue(typeof(PanelProduce).GetField(list, flags).GetValue(produce));
                scroll.viewport = Slot<RectTransform>(scroll, "Viewport");
            }
            // The plan row's type dropdown holds one option per ProducePlanType (indexed by the type).
            var planRow = (Transform)typeof(DynamicItemList).GetField("m_template", flags).GetValue(typeof(PanelProduce).GetField("m_ProductList", flags).GetValue(produce));
            planRow.Find("PlanTypeDropdown").GetComponent<TMP_Dropdown>().AddOptions(new System.Collections.Generic.List<string> { "定量", "保持库存", "重复" });
        }
        // The kitchen's, tailor's, handwork, workshop and dispensary rooms: their recipe lists and worker count stand in their 烹饪/制作 tab, their
        // decoration lists and records are their 设施 and 记录 tabs (PanelBuildingRoot finds a tab by name below it, the room its parts
        // by name below the room, where a part is real or one of the room's own).
        foreach (var (room, make) in new[] { ("PanelKitchen", "ChefRoot"), ("PanelTailorRoom", "MainRoot"), ("PanelHandworkRoom", "MainRoot"), ("PanelWorkshop", "MainRoot"), ("PanelDispensary", "MainRoot") })
        {
            var root = Resources.Load<GameObject>(room + GameStart.Consts.Suffix).transform;
            foreach (var (_, tab, part, type) in DecorationAndRecord("").Prepend(("", make, "PanelProduce", typeof(PanelProduce))))
                Real(root.Find(part), type, root.Find("PanelBuildingRoot/" + tab));
            Slot<TextMeshProUGUI>(root.Find("PanelBuildingRoot/" + make), "WorkerAmountText");
            Slot<TextMeshProUGUI>(root.Find("PanelBuildingRoot/PanelDecoration"), "NoneText");
        }
        // The shop's frame (which it holds in a field) is the PanelBuildingRoot its paths name.
        Object.DestroyImmediate(schoolShop.BuildingRoot.gameObject);
        schoolShop.BuildingRoot = schoolShop.transform.Find("PanelBuildingRoot").GetComponent<PanelBuildingRoot>();
        // The other rooms' parts stand in the tab that shows them: a part the room holds in a field (named after it) moves there; one it finds
        // by name is made real there (where a path names it, at that path) with the component its name tells (…Btn, …Toggle, …Text as TextMeshProUGUI, …List),
        // or none, with the parts it finds below it (after a colon each); one that only its paths name grows there. A work tab the paths put
        // at bg/ContentRoot (wine workshop, farm, penalty room, shop, theatre, the main hall's enrolment) is made real there.
        foreach (var (room, tab, parts) in new[] { ("PanelWineWorkshop", "bg/ContentRoot/MainRoot", "buttonroot mFieldList mChrList"),
            ("PanelFarm", "bg/ContentRoot/MainRoot", "buttonroot FieldList ChrList"), ("PanelPenaltyRoom", "bg/ContentRoot/MainRoot", "DispatchBtn ChrItemList"),
            ("PanelSchoolShop", "bg/ContentRoot/MainRoot", "ShopInfoRoot mGoodsItemList DispatchBtn RecallBtn"),
            ("PanelSchoolTheatre", "bg/ContentRoot/MainRoot", "ShopInfoRoot mGoodsItemList DispatchProcuressBtn DispatchCourtesanBtn RecallProcuressBtn RecallCourtesanBtn ShopInfoRoot/BottomRoot/AddManPowerBtn ShopInfoRoot/BottomRoot/RemoveManPowerBtn"),
            ("PanelClassRoom", "MainRoot", "m_ChrList m_ScheduleList m_ScrollingMark WriteToggle ReadToggle AddSummaryBtn AddRecordBtn"),
            ("PanelQuietroom", "MainRoot", "ZhenqiText OwnerNameText"), ("PanelPoisonRoom", "PoisonRoot", "MakePoisonBtn EmpoisonBtn"),
            ("PanelEscortAgency", "SelectableOrderRoot", "OrderItemList CharacterItemList MaintenanceCostText TotalManPowerText FreeManPowerText TotalMoneyText PurchaseBtn FireBtn AddEscortChrBtn OnToggle OffToggle NoneText"),
            ("PanelTrainingRoom", "TrainingRoot", "ChrList SkillList TrainBtn PracticeBtn LearnBtn"), ("PanelClinic", "PatientRoot", "mPatientItemList mInjuryItemList"),
            ("PanelClinic", "MedicineRoot", "MedicineSettingRoot: InjuryPool MedicinePool"), ("PanelStope", "AreaRoot", "m_AllAreaList"), ("PanelForest", "AreaRoot", "m_AreaItemList"),
            ("PanelStope", "MainRoot", "WorkerInfoList AreaItemList OreList Reserve:Text ProspectSpeed:Text ProspectorCount:Text MinerCount:Text ChangeAllAreaBtn AutoOnToggle AutoOffToggle AutoOreOperationList"),
            ("PanelForest", "MainRoot", "WorkerInfoList WorkDataRoot:WorkType:Status:Progress FoodList BackpackList ChangeAllAreaBtn AutoOnToggle AutoOffToggle AutoFoodText AutoFoodDownBtn AutoFoodUPBtn"),
            ("PanelStable", "MainRoot", "mStableItemList StableAmountText"),
            ("PanelStable", "TravelRoot", "mWorkerInfoList WorkDataRoot:Chr:Status:AreaText:Wallet:Progress mFoodItemList mBackpackItemList ScheduleBtn AddManPowerBtn ManPowerText MoneyBtn MoneyText LowToggle HighToggle"),
            ("PanelMainHall", "bg/ContentRoot/EnrollRoot", "EnrollDetailRoot EnrollList SkillList mEnrollList mSkillList mChrSettingList mPropertyList mCharacteristicList mEnrollTitleText mBasicDescText EnrollBtn RejectBtn OnToggle OffToggle"),
            ("PanelMainHall", "FamilyRoot", "FamilyList mFamilyList mRelationList mFamilyDescText mSelfRelationText mReduceRelationText mDemandText LeaderText MoralText OwnFavorText LeaderPosButtonTrans AllianceShopBtn AllianceGiftBtn"),
            ("PanelMainHall", "ResearchRoot/ResearchInfoRoot/SelectedRoot", "ResearchProgressImage"), ("PanelMainHall", "ResearchRoot", "mResearchChrItemList ResearchInfoRoot/UnSelectRoot/SelectResearchBtn ResearchInfoRoot/SelectedRoot/ChangeResearchBtn ResearchInfoRoot/SelectedRoot/ResearchNameText ResearchInfoRoot/SelectedRoot/ResearchDescText") })
        {
            var root = Resources.Load<GameObject>(room + GameStart.Consts.Suffix).transform;
            var building = root.Find("PanelBuildingRoot");
            var panel = root.GetComponent<PanelBase>();
            bool held(string name) => panel.GetType().GetField(name, flags | System.Reflection.BindingFlags.Public) is { } f && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
            foreach (var part in parts.Split(' ').Where(p => Named(p, typeof(TextMeshProUGUI)) == null && !held(p) && !p.Contains(':')))
                building.Find(tab + "/" + part);
            if (tab.Contains('/'))
                Real(building.Find(tab), null, building.Find(tab).parent);
            foreach (var part in parts.Split(' '))
                if (held(part))
                    root.Find(part).SetParent(building.Find(tab), false);
                else if (part.Contains(':'))
                    RealParts(root, building.Find(tab), part, typeof(TextMeshProUGUI));
                else if (Named(part, typeof(TextMeshProUGUI)) is { } type)
                    Real(root.Find(part.Split('/').Last()), type, building.Find(tab + "/" + part.Substring(0, part.LastIndexOf('/') + 1)));
        }
        // The shop's and theatre's info texts (but those in a runner's block) stand in their 店铺 tab.
        foreach (var shopLike in new PanelBase[] { schoolShop, theatre })
            foreach (var text in Field<TextMeshProUGUI[]>(shopLike, "InfoTexts").Where(t => t.transform.parent == shopLike.transform))
                text.transform.SetParent(shopLike.transform.Find("PanelBuildingRoot/bg/ContentRoot/MainRoot"), false);
        // Their parts found by names that tell no component.
        foreach (var (room, tab, parts, type) in new[] { ("PanelForest", "MainRoot", "MaxBackpack", typeof(TextMeshProUGUI)),
            ("PanelStable", "MainRoot", "ExpendToday ExpendYesterday IncomeToday IncomeYesterday ProfitToday ProfitYesterday", typeof(TextMeshProUGUI)),
            ("PanelMainHall", "bg/ContentRoot/EnrollRoot", "ChrSettings", typeof(ItemList)), ("PanelMainHall", "FamilyRoot", "RelationRoot", typeof(ItemList)),
            ("PanelMainHall", "FamilyRoot", "mark", typeof(ToolTip)), ("PanelMainHall", "ResearchRoot", "PanelBuildingRoot/ResearchRoot/ResearchInfoRoot", typeof(TabGroup)) })
            foreach (var part in parts.Split(' '))
                Real(Part<PanelBase>(room).transform.Find(part), type, Part<PanelBase>(room).transform.Find("PanelBuildingRoot/" + tab));
        // The other rooms' 设施 and 记录 tabs are their decoration lists and records, as the production rooms' above (the stable, shop and
        // theatre hold their records in a field; the quiet room and the house, with no 设施 tab, have their decorations in their 信息 tab).
        foreach (var room in new[] { "PanelWineWorkshop", "PanelFarm", "PanelClinic", "PanelClassRoom", "PanelTrainingRoom", "PanelStope", "PanelForest", "PanelPenaltyRoom", "PanelStable", "PanelSchoolShop", "PanelSchoolTheatre", "PanelQuietroom", "PanelHouse" })
        {
            var root = Resources.Load<GameObject>(room + GameStart.Consts.Suffix).transform;
            var building = root.Find("PanelBuildingRoot");
            var tabs = Field<string[]>(root.GetComponent<PanelBase>(), "ContentRootTransNames").Append(room is "PanelQuietroom" or "PanelHouse" ? "PanelDecoration" : "");
            var decorations = room is "PanelQuietroom" or "PanelHouse" ? "MainRoot/" : "";
            var held = root.GetComponent<PanelBase>().GetType().GetField("mBuildingRecord")?.GetValue(root.GetComponent<PanelBase>()) as Component;
            foreach (var (owner, tab, part, type) in DecorationAndRecord(decorations))
                if (tabs.Contains(owner) && !(held && part == "PanelBuildingRecord"))
                    Real(root.Find(part), type, building.Find(tab));
            if (held)
                held.transform.SetParent(building.Find("PanelBuildingRecord"), false);
            if (tabs.Contains("PanelDecoration"))
                Slot<TextMeshProUGUI>(building.Find(decorations + "PanelDecoration"), "NoneText");
        }
        // PanelMainHall: the applicant's details (EnrollInfoRoot, which the hall finds by name and hides while none
        // applies) stand in its enrolment tab and hold his portrait in their scroll view (whose content bears that name too).
        var enrollDetail = Part<PanelMainHall>("PanelMainHall").transform.Find("PanelBuildingRoot/bg/ContentRoot/EnrollRoot/EnrollDetailRoot");
        enrollDetail.Find("EnrrolScrollView").SetParent(Slot<RectTransform>(enrollDetail, "EnrollInfoRoot").transform, false);
        // His name, description, rank, rows and the answer buttons stand in those details too.
        var hall = Part<PanelMainHall>("PanelMainHall");
        foreach (var part in new Component[] { hall.mEnrollTitleText, hall.mBasicDescText, hall.mPropertyList, hall.mCharacteristicList })
            part.transform.SetParent(enrollDetail.Find("EnrollInfoRoot"), false);
        foreach (var (part, type) in new[] { ("SkillList", typeof(ItemList)), ("ChrSettings", typeof(ItemList)), ("Rank", typeof(TextMeshProUGUI)), ("EnrollBtn", typeof(Button)), ("RejectBtn", typeof(Button)) })
            Real(hall.transform.Find(part), type, enrollDetail.Find("EnrollInfoRoot"));
        // The character detail's pages hide themselves by the CanvasGroup on their root (see-through, taking no clicks), not by one beside their parts.
        foreach (var page in InScreens<CharacterUISubPanel>().Where(p => p.CanvasGroup.transform != p.transform))
        {
            Object.DestroyImmediate(page.CanvasGroup.gameObject);
            page.CanvasGroup = page.GetComponent<CanvasGroup>() ?? page.gameObject.AddComponent<CanvasGroup>();
        }
        // CharacterUIBasicPanel: its action buttons stand in ButtonRoot, which it hides (see-through, taking no clicks) for all but the school's disciples.
        var actions = Slot<CanvasGroup>(Part<CharacterUIBasicPanel>("CharacterUIBasicPanel").transform.Find("BasicInfoRoot"), "ButtonRoot");
        foreach (var button in new[] { "DismissalBtn", "ChangeNameBtn", "ChangeGroupBtn" })
            Slot<Button>(actions, button);
        // PanelEntityDetail: the portrait's frame (CharacterInfo, which the screen finds by name and hides for things) is
        // a part of its info.
        var entityDetail = Part<PanelEntityDetail>("PanelEntityDetail");
        Slot<RectTransform>(entityDetail.transform.Find("InfoRoot"), "CharacterInfo");
        // Its favor and hatred (which it hides by FavorAndHatredRoot for all but characters) stand in that root.
        entityDetail.FavorDegreeText.transform.SetParent(Slot<RectTransform>(entityDetail, "FavorAndHatredRoot"), false);
        entityDetail.HatredText.transform.SetParent(entityDetail.FavorDegreeText.transform.parent, false);
        // Its tabs (ContentTabGroup, switched by name): the description, age, state, rank and equipment stand in BasicInfoRoot, the
        // experiences in ExperienceRoot, hidden till its tab is picked (the screen turns on 基本, which is on already).
        Real(entityDetail.transform.Find("ContentTabGroup"), typeof(TabGroup), entityDetail.transform);
        var (basicTab, experienceTab) = (Slot<RectTransform>(entityDetail.transform.Find("ContentTabGroup"), "BasicInfoRoot"), Slot<RectTransform>(entityDetail.transform.Find("ContentTabGroup"), "ExperienceRoot"));
        foreach (var part in new Component[] { entityDetail.RankText, entityDetail.mEquipList })
            part.transform.SetParent(basicTab, false);
        foreach (var part in new[] { "Introduction", "Age", "Satus" })
            Real(entityDetail.transform.Find(part), typeof(TextMeshProUGUI), basicTab);
        // The equipment's title stands in its list, which the screen hides for a thing or one with no equipment.
        Real(entityDetail.transform.Find("EquipList"), typeof(TextMeshProUGUI), entityDetail.mEquipList.transform);
        entityDetail.mExperienceScrollRect.transform.SetParent(experienceTab, false);
        entityDetail.mExperiencetemList.transform.SetParent(experienceTab, false);
        experienceTab.gameObject.SetActive(false);
        // PanelResourceDetail: the upper limit (which the screen hides by its row for every resource but money) stands in a
        // row of its own, and the school's wealth in WealthGO (hidden alike).
        var resourceDetail = Part<PanelResourceDetail>("PanelResourceDetail");
        resourceDetail.UpperLimitText.transform.SetParent(Slot<RectTransform>(resourceDetail, "UpperLimitRow"), false);
        resourceDetail.WealthText.transform.SetParent(resourceDetail.WealthGO.transform, false);
        // PanelBuildingDetail: the research a building waits for (which the detail hides by TechRoot for one that waits for
        // none) stands in that root.
        var buildingDetail = Part<PanelBuildingDetail>("PanelBuildingDetail");
        buildingDetail.TechText.transform.SetParent(Slot<RectTransform>(buildingDetail, "TechRoot"), false);
        // PanelWineDetail: a vat's yield, time left to ferment and status stand in their rows, which the detail hides.
        var wineDetail = Part<PanelWineDetail>("PanelWineDetail");
        foreach (var (text, name) in new[] { (wineDetail.YieldText, "Yield"), (wineDetail.ProgressText, "Progress"), (wineDetail.StatusText, "Status") })
            text.transform.SetParent(Slot<RectTransform>(wineDetail, name), false);
        // The knowledge detail of the knowledge picker and of PanelKnowledgeInfo: its prerequisite and book (which it hides
        // by their rows while they are empty) stand in rows of their own.
        foreach (var knowledgeDetail in new[] { Part<PanelSelectKnowledge>("PanelSelectKnowledge").KnowledgeDetailUI, Part<PanelKnowledgeInfo>("PanelKnowledgeInfo").KnowledgeDetailUI })
        {
            knowledgeDetail.PrerequisiteText.transform.SetParent(Slot<RectTransform>(knowledgeDetail, "PrerequisiteRow"), false);
            knowledgeDetail.BookText.transform.SetParent(Slot<RectTransform>(knowledgeDetail, "BookRow"), false);
        }
        // The item details of PanelItemDetail and PanelItemCompare: the heading over the extra lines (which they hide by
        // ExtraRoot while there are none) stands in ExtraRoot.
        var compare = Part<PanelItemCompare>("PanelItemCompare");
        foreach (var itemDetail in new[] { Field<ItemDetailUI>(Part<PanelItemDetail>("PanelItemDetail"), "m_DetailUI"), Field<ItemDetailUI>(compare, "m_CurrentUI"), Field<ItemDetailUI>(compare, "m_CompareUI") })
            itemDetail.ExtraTypeName.transform.SetParent(itemDetail.ExtraRoot, false);
        // PanelBattleOver: its title and rows (which its switch button and the auto-hide setting hide by ResultRoot) stand in
        // the result's part.
        var battleOver = Part<PanelBattleOver>("PanelBattleOver");
        var result = Slot<RectTransform>(battleOver, "ResultRoot");
        battleOver.TitleText.transform.SetParent(result, false);
        battleOver.MsgList.transform.SetParent(result, false);
        // Its switch button, wired by name, is the one whose label it sets by path (root/Buttons/SwitchBtn/Text).
        Slot<TextMeshProUGUI>(Slot<Button>(battleOver.transform.Find("root/Buttons"), "SwitchBtn"), "Text");
        // PanelQuestMessage: the speaker's name stands in its name bar, which a narrated line hides.
        var questMessage = Part<PanelQuestMessage>("PanelQuestMessage");
        questMessage.EntityName.transform.SetParent(questMessage.EntityNameGO.transform, false);
        // PanelDialog: each speaker's name stands in his portrait's part, which a line without him hides.
        var dialog = Part<PanelDialog>("PanelDialog");
        dialog.LeftNameText.transform.SetParent(dialog.transform.Find("root/LeftCharacterImageRoot"), false);
        dialog.RightNameText.transform.SetParent(dialog.transform.Find("root/RightCharacterImageRoot"), false);
        // PanelTrainingRoom: the picked skill's name, level, tips and experience stand in its detail (CurMaritalInfo), which a new pick of trainee hides.
        var skillInfo = Slot<RectTransform>(Part<PanelTrainingRoom>("PanelTrainingRoom").transform.Find("PanelBuildingRoot/TrainingRoot"), "CurMaritalInfo");
        Slot<TextMeshProUGUI>(skillInfo, "CurMartialNameText");
        Slot<TextMeshProUGUI>(skillInfo, "CurMartialLevelText");
        Slot<TextMeshProUGUI>(Slot<RectTransform>(skillInfo, "TipsRoot"), "Tips");
        Slot<TextMeshProUGUI>(Slot<RectTransform>(skillInfo, "Exp"), "CurMartialExpText");
        // PanelTechTree: the research's cost rows stand in CostRoot, which it hides for a research under way or done.
        var techTree = Part<PanelTechTree>("PanelTechTree");
        techTree.mCostItemList.transform.SetParent(Slot<RectTransform>(techTree, "CostRoot"), false);
        // Its rows' tabs are their backgrounds, an unlocked research's the default; the research's name beside them shows in every state.
        var researchRow = Template<TabGroup>(Path<ItemList>(techTree, "ResearchItemList"));
        researchRow.Tabs = new[] { "UnlockedBG", "LockedBG", "CompletedBG", "DevelopingBG" }.Select(researchRow.transform.Find).ToArray();
        // PanelTrade: the backpack's load and its limit stand in LoadRoot, which a trade from the vault hides.
        var trade = Part<PanelTrade>("PanelTrade");
        trade.mLoadText.transform.SetParent(Slot<RectTransform>(trade, "LoadRoot"), false);
        Slot<TextMeshProUGUI>(trade.mLoadText.transform.parent, "MaxLoad");
        // Its cancel button, wired by name, is the one whose label (退出交易/重置交易) it sets by path.
        Slot<TextMeshProUGUI>(Slot<Button>(trade.transform.Find("root/bg/ItemRoot/ExchangeRoot/buttons"), "CancelTradeBtn"), "Text");
        // PanelBattle: its command bar (root/BottomUI/CommandRoot, which it shows on a player's turn) holds the common actions
        // and among them the attack button, which the attack's hot key (A) reaches by that path, and the moves with their pages.
        var battlePanel = Part<PanelBattle>("PanelBattle");
        var command = Slot<RectTransform>(Slot<RectTransform>(battlePanel.transform.Find("root"), "BottomUI"), "CommandRoot");
        foreach (var part in new Component[] { battlePanel.CommonActionList, battlePanel.MoveItemList, battlePanel.PageText, Slot<Button>(command, "PreBtn"), Slot<Button>(command, "NextBtn") })
            part.transform.SetParent(command, false);
        Slot<Button>(battlePanel.CommonActionList, "AttackAction");
        // Its pause backdrop (PauseBg), which it shows only while the battle is paused, starts hidden.
        Slot<RectTransform>(battlePanel, "PauseBg").gameObject.SetActive(false);
        // Its record (the scroll view and its lines) stands in RecordRoot, which its fold toggle hides (see-through, taking no clicks).
        var record = Slot<CanvasGroup>(battlePanel, "RecordRoot");
        battlePanel.MsgScrollRect.transform.SetParent(record.transform, false);
        battlePanel.RecordItemList.transform.SetParent(record.transform, false);
        Choices();
        // Each dynamic list's scroll view scrolls its rows: its content is the list's row holder, pinned to the viewport's
        // top left (DynamicItemList.GetStartIndexByPos reads the scrolled distance from the holder's anchored position).
        foreach (var list in InScreens<DynamicItemList>())
        {
            var scroll = Field<ScrollRect>(list, "m_ScrollRect");
            var rows = (RectTransform)Field<Transform>(list, "m_content_root");
            rows.SetParent(scroll.viewport ? scroll.viewport : (RectTransform)scroll.transform, false);
            rows.anchorMin = rows.anchorMax = rows.pivot = new Vector2(0, 1);
            scroll.content = rows;
        }
        // The screens that take the cancel and confirm keys (their OnCancel or OnConfirm, which UIManager.ProcessKeyDown
        // gives the top popup) are popups. So are those whose own code hands their OnCancel (PanelBase's closes the
        // screen) to a control, as their close button, blocker or editor: the cancel keys close them as that control does.
        // And these, which a popup opens (editor menu, mod editor, item menu, options, small map, battle prepare, an editor's field)
        // and which their close button closes alone: else the popup beneath takes the cancel keys and the screen stays.
        var openedByPopups = new[] { "PanelEditorRandomProperty", "PanelEditorForest", "PanelEditorHelp", "PanelEditorBounty", "PanelEditorChrProperty",
            "PanelEditorCommonRegion", "PanelEditorInjury", "PanelEditorStable", "PanelEditorWeiqi", "PanelTechEditor", "PanelTechModuleEditor", "PanelBook",
            "PanelArchive", "PanelMapPopMenu", "PanelSelectMedicine", "PanelSelectInjury", "PanelSelectTrailPreset", "PanelEditorAccumulatePoint" };
        foreach (var type in typeof(PanelBase).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(PanelBase)) && !t.IsAbstract && !t.ContainsGenericParameters
            && (t.GetMethod("OnCancel").DeclaringType != typeof(PanelBase) || t.GetMethod("OnConfirm").DeclaringType != typeof(PanelBase) || HandsOnCancel(t)
            || openedByPopups.Contains(t.Name))))
            ((PanelBase)Resources.Load<GameObject>(type.Name + GameStart.Consts.Suffix).GetComponent(type)).panelType = PanelType.Popup;
    }

    /// <summary>
    /// Whether a method of the screen's class or of a base below PanelBase (or of their lambdas' classes) takes
    /// OnCancel as a delegate: its IL loads the method's pointer (ldftn FE 06, ldvirtftn FE 07) by a token that names OnCancel.
    /// </summary>
    static bool HandsOnCancel(System.Type type)
    {
        if (type == typeof(PanelBase))
            return false;
        var own = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
        var all = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
        return HandsOnCancel(type.BaseType) || own.GetNestedTypes(System.Reflection.BindingFlags.NonPublic).Append(own).SelectMany(t => t.GetMethods(all))
            .Any(m => m.GetMethodBody()?.GetILAsByteArray() is { } il && Enumerable.Range(0, System.Math.Max(0, il.Length - 5))
                .Any(i => il[i] == 0xFE && (il[i + 1] == 6 || il[i + 1] == 7) && Resolves(m.Module, System.BitConverter.ToInt32(il, i + 2)) == "OnCancel"));
    }

    static string Resolves(System.Reflection.Module module, int token)
    {
        try { return module.ResolveMethod(token)?.Name; }
        catch (System.Exception) { return null; }
    }

    /// <summary>
    /// The toggles that pick one choice among several (their handlers act only on the toggle turned on) are
    /// one toggle group each, as their prefabs held them: the turned-on one turns the chosen one off.
    /// </summary>
    static void Choices()
    {
        // The record's filters: all, normal and one per record type.
        var record = Part<PanelRecord>("PanelRecord");
        Choice(Rows(record.ToggleList), Path<Toggle>(record, "AllToggle"), Path<Toggle>(record, "NormalToggle"));
        // The character detail's pages: item, equipment and diet type filters, channels and acupoints, the
        // martial loadouts (held by their root, as CharacterUIMartialPanel reads it), the contacts' filters.
        Rows(Part<CharacterUIPropPanel>("CharacterUIPropPanel").ItemTypeToggleList);
        Rows(Field<ItemList>(Part<CharacterUIDietPanel>("CharacterUIDietPanel"), "ItemTypeToggleList"));
        Rows(Part<CharacterUIEquipPanel>("CharacterUIEquipPanel").EquipTypeToggleList);
        var channels = Part<CharacterUIChannelPanel>("CharacterUIChannelPanel");
        Rows(channels.ChannelItemList);
        Rows(channels.AcupointItemList);
        var loadouts = Part<CharacterUIMartialPanel>("CharacterUIMartialPanel");
        Template<Toggle>(loadouts.MartialPresetList).group = Path<ToggleGroup>(loadouts, "GroupRoot");
        var social = Part<CharacterUIContactPanel>("CharacterUIContactPanel").mPanelSocialDetail;
        Choice(social.AllToggle, social.RelativeToggle, social.FellowToggle, social.OtherToggle, social.HatredToggle, social.DeadRelativeToggle);
        // Item and equipment type filters, two where a screen lists two stores.
        var backpackPrepare = Part<PanelBackpackPrepare>("PanelBackpackPrepare");
        Rows(backpackPrepare.VaultTypeList);
        Rows(backpackPrepare.BackpackTypeList);
        var defaultItems = Part<PanelDefaultTravelItems>("PanelDefaultTravelItems");
        Rows(Field<ItemList>(defaultItems, "m_DefaultToggleList"));
        Rows(Field<ItemList>(defaultItems, "m_InventoryToggleList"));
        var putIn = Part<PanelPutInItem>("PanelPutInItem");
        Rows(putIn.BackpackTypeList);
        Rows(putIn.EntityBackpackTypeList);
        var trade = Part<PanelTrade>("PanelTrade");
        Rows(trade.mSelfTogglesList);
        Rows(trade.mShopTogglesList);
        var mixedForge = Part<PanelMixedForge>("PanelMixedForge");
        Rows(Field<ItemList>(mixedForge, "m_MainEquipTypeToggles"));
        Rows(Field<ItemList>(mixedForge, "m_SecondEquipTypeToggles"));
        Rows(Part<PanelInventory>("PanelInventory").mTogglesList);
        Rows(Part<PanelSelectBackpack>("PanelSelectBackpack").mTogglesList);
        Rows(Part<PanelEmpoison>("PanelEmpoison").ToggleList);
        Rows(Part<PanelEnchase>("PanelEnchase").EquipTypeToggleList);
        Rows(Part<PanelSelectEquip>("PanelSelectEquip").EquipTypeToggleList);
        Rows(Part<PanelSelectWeaponInBattle>("PanelSelectWeaponInBattle").EquipTypeToggleList);
        var travel = Part<PanelTravelPrepare>("PanelTravelPrepare");
        Rows(travel.BackpackTypeList);
        Rows(Field<ItemList>(travel, "m_ItemTypeList"));
        // ... its two panels and its travel groups.
        Choice(Field<Toggle[]>(travel, "m_PanelToggles"));
        var travelGroups = travel.GroupToggles[0].transform.parent.gameObject.AddComponent<CustomToggleGroup>();
        foreach (var group in travel.GroupToggles)
            group.group = travelGroups;
        // Martial art types.
        Rows(Path<ItemList>(Part<PanelMartialList>("PanelMartialList"), "TypeToggles"));
        Rows(Path<ItemList>(Part<PanelCharacterMartialList>("PanelCharacterMartialList"), "TypeToggles"));
        Rows(Part<PanelSelectMartialList>("PanelSelectMartialList").TypeList);
        Rows(Part<PanelSelectMartialSkill>("PanelSelectMartialSkill").TypeItemList);
        Rows(Part<PanelSelectMove>("PanelSelectMove").TypeItemList);
        // The one character, area, slot or entry a screen works on.
        Rows(Part<PanelClinic>("PanelClinic").mPatientItemList);
        Rows(Part<PanelStable>("PanelStable").mWorkerInfoList);
        Rows(Path<ItemList>(Part<PanelTrainingRoom>("PanelTrainingRoom"), "ChrList"));
        Rows(Part<PanelPlayMusic>("PanelPlayMusic").ChrList);
        Rows(Part<PanelPoisoning>("PanelPoisoning").ChrList);
        Rows(Field<ItemList>(Part<PanelSelectStolenItem>("PanelSelectStolenItem"), "m_ChrList"));
        Rows(Part<PanelMakePoison>("PanelMakePoison").EffectTypeList);
        Rows(Part<PanelSelectBattleCell>("PanelSelectBattleCell").CellList);
        Rows(Part<PanelSelectChrSetting>("PanelSelectChrSetting").mItemList);
        Rows(Path<ItemList>(Part<PanelSelectMapEntity>("PanelSelectMapEntity"), "CatalogToggleGroup"));
        Rows(Path<ItemList>(Part<PanelSelectTrailPreset>("PanelSelectTrailPreset"), "PresetItemList"), "Toggle");
        Rows(Path<ItemList>(Part<PanelSelectEffect>("PanelSelectEffect"), "EffectItemList"), "Toggle");
        Rows(Part<PanelSelectFormation>("PanelSelectFormation").FormationList);
        var archive = Part<PanelArchive>("PanelArchive");
        Rows(Path<ItemList>(archive, "ArchiveList"), "Toggle");
        Rows(archive.SlotItemList);
        Rows(Path<ItemList>(Part<PanelModList>("PanelModList"), "ModItemList"), "Toggle");
        Rows(Path<ItemList>(Part<PanelModShop>("PanelModShop"), "ModItemList"), "Toggle");
        var mainHall = Part<PanelMainHall>("PanelMainHall");
        CustomRows(Path<ItemList>(mainHall, "EnrollList"));
        CustomRows(Path<ItemList>(mainHall, "FamilyList"));
        Choice(Path<Toggle>(mainHall, "OnToggle"), Path<Toggle>(mainHall, "OffToggle")); // enrolment on or off
        var stope = Part<PanelStope>("PanelStope");
        Rows(Path<ItemList>(stope, "AreaItemList"));
        var stablePrepare = Part<PanelStablePrepare>("PanelStablePrepare");
        Rows(stablePrepare.AreaItemList);
        Choice(Field<System.Collections.Generic.List<Toggle>>(stablePrepare, "m_MoralToggles").ToArray());
        // The help's entries, whichever topic lists them.
        var help = Part<PanelHelp>("PanelHelp");
        Template<Toggle>(Template<ItemList>(help.CatalogList)).group = Slot<ToggleGroup>(help, "EntryGroup");
        // Tabs and two- or three-way switches.
        // Every building screen's tab row (its PanelBuildingRoot, grown above; the garden's, which no part above names, grown here).
        Part<PanelGarden>("PanelGarden").transform.Find("PanelBuildingRoot");
        foreach (var building in InScreens<Transform>().Where(t => t.name == "PanelBuildingRoot"))
            Rows(Field<ItemList>(building.GetComponent<PanelBuildingRoot>(), "m_TabItemList"));
        var entityDetail = Part<PanelEntityDetail>("PanelEntityDetail");
        Choice(Path<Toggle>(entityDetail, "BasicInfoToggle"), Path<Toggle>(entityDetail, "SocialToggle"));
        var classRoom = Part<PanelClassRoom>("PanelClassRoom");
        Choice(Path<Toggle>(classRoom, "WriteToggle"), Path<Toggle>(classRoom, "ReadToggle"));
        var forest = Part<PanelForest>("PanelForest");
        Choice(Path<Toggle>(forest, "AutoOnToggle"), Path<Toggle>(forest, "AutoOffToggle"));
        Choice(Path<Toggle>(stope, "AutoOnToggle"), Path<Toggle>(stope, "AutoOffToggle"));
        var createSchool = Part<PanelCreateSchool>("PanelCreateSchool");
        Rows(createSchool.NatureList);
        Rows(createSchool.LevelList);
        Choice(createSchool.MaleToggle, createSchool.FemaleToggle);
        // The editors: their lists of entries, catalogs, types and tabs.
        var mapEntity = Part<PanelEditMapEntity>("PanelEditMapEntity");
        Rows(Path<ItemList>(mapEntity, "ContentToggleGroup"));
        Rows(Path<ItemList>(mapEntity, "CatalogToggleGroup"));
        // Its item pools and the crop editor's product groups: the pool type dropdown holds 道具池 (0, each item rolled) and 掉落道具池 (1, one item drops).
        foreach (var pools in new[] { Path<ItemList>(mapEntity, "BackpackList"), Part<PanelEditorCrop>("PanelEditorCrop").ProductList })
            Template<Dropdown>(pools, "Dropdown").AddOptions(new System.Collections.Generic.List<string> { "道具池", "掉落道具池" });
        var mapInteraction = Part<PanelEditMapInteraction>("PanelEditMapInteraction");
        Choice(Enumerable.Range(1, 3).Select(i => Path<Toggle>(mapInteraction, "InfoRoot/SelectCharacterRoot/SelectToggle" + i)).ToArray());
        var alliance = Part<PanelEditorAlliance>("PanelEditorAlliance");
        CustomRows(Path<ItemList>(alliance, "AllianceList"));
        CustomRows(Path<ItemList>(alliance, "InfoList"));
        CustomRows(Part<PanelEditorAllianceEntityInfo>("PanelEditorAllianceEntityInfo").mPresetItemList);
        CustomRows(Part<PanelEditorAllianceGoods>("PanelEditorAllianceGoods").mItemList);
        Rows(Part<PanelEditorAttackEffect>("PanelEditorAttackEffect").TriggerTypeList);
        Rows(Part<PanelEditorDefenceEffect>("PanelEditorDefenceEffect").TriggerTypeList);
        Rows(Part<PanelEditorPerformEffect>("PanelEditorPerformEffect").TriggerTypeList);
        Rows(Part<PanelEditorPerformModifier>("PanelEditorPerformModifier").TriggerTypeList);
        Rows(Path<ItemList>(Part<PanelEditorBounty>("PanelEditorBounty"), "BountyItemList"));
        var character = Part<PanelEditorCharacter>("PanelEditorCharacter");
        Rows(Path<ItemList>(character, "ContentToggleGroup"));
        character.ShadowToggle.isOn = true; // the image choices show one chosen before a character is (the group would turn one on at its start)
        Choice(character.ShadowToggle, character.RandomImageToggle, character.CustomImageToggle, character.EditImageToggle);
        var chrSetting = Part<PanelEditorCharacterSetting>("PanelEditorCharacterSetting");
        Choice(Path<Toggle>(chrSetting, "AllToggle"), Path<Toggle>(chrSetting, "MaleToggle"), Path<Toggle>(chrSetting, "FemaleToggle"));
        Rows(chrSetting.mTypeToggleList);
        Rows(Part<PanelEditorCharacteristic>("PanelEditorCharacteristic").mCharacteristicList);
        var commonRegion = Part<PanelEditorCommonRegion>("PanelEditorCommonRegion");
        Rows(Path<ItemList>(commonRegion, "RegionItemList"));
        Rows(Path<ItemList>(commonRegion, "ShopItemList"));
        var overTime = Part<PanelEditorEffectOverTime>("PanelEditorEffectOverTime");
        Choice(overTime.TurnStartToggle, overTime.TurnEndToggle);
        Choice(overTime.HPToggle, overTime.MPToggle);
        var forestEditor = Part<PanelEditorForest>("PanelEditorForest");
        Rows(Path<ItemList>(forestEditor, "ForestAreaItemList"), "Toggle");
        Rows(Path<ItemList>(forestEditor, "ForestObjectItemList"), "Toggle");
        var formation = Part<PanelEditorFormation>("PanelEditorFormation");
        formation.TogglePlayer.isOn = true; // the player's side, as a formation without data shows
        Choice(formation.ToggleEnemy, formation.TogglePlayer);
        var functionArg = Part<PanelEditorFunctionArg>("PanelEditorFunctionArg");
        // Its value's, variable's and function's parts stand in ValueCanvas, VariableCanvas and FunctionCanvas, dimmed (taking no clicks) but the one picked;
        // each canvas and its toggle stand in its root (root/InfoRoot/…Root, the variable's holding its argument's button), shown where the argument takes that kind.
        functionArg.transform.Find("root/InfoRoot/VariableRoot/VariableContentRoot/EditArgBtn");
        foreach (var (kind, canvas, parts) in new[] { ("Value", functionArg.ValueCanvas, "ValueText EditValueBtn"), ("Variable", functionArg.VariableCanvas, "VariableDropdown VariableText VariableTargetText EditVariableBtn"),
            ("Function", functionArg.FunctionCanvas, "CatalogDropdown SearchInput mDescText mItemList") })
        {
            var root = functionArg.transform.Find("root/InfoRoot/" + kind + "Root");
            foreach (var part in parts.Split(' '))
                functionArg.transform.Find(part).SetParent(canvas.transform, false);
            canvas.transform.SetParent(root, false);
            RealParts(functionArg.transform, root, kind + "Toggle");
            Real(root, null, root.parent);
        }
        Path<Toggle>(functionArg, "ValueToggle").group = Slot<ToggleGroup>(functionArg.transform.Find("root/InfoRoot"), "ChoiceGroup"); // their group stands beside the roots
        Choice(Path<Toggle>(functionArg, "ValueToggle"), Path<Toggle>(functionArg, "VariableToggle"), Path<Toggle>(functionArg, "FunctionToggle"));
        var boolEditor = Part<PanelEditorBoolean>("PanelEditorBoolean");
        boolEditor.TrueToggle.group = boolEditor.FalseToggle.group = boolEditor.mToggleGroup; // 是 and 不是 are one choice, the group that Show sets
        var itemEditor = Part<PanelEditorItem>("PanelEditorItem");
        Rows(Path<ItemList>(itemEditor, "TypeItemList"), "Toggle");
        Choice(new[] { "BasicTabToggle", "PropertyTabToggle", "DecorationTabToggle", "PoisonEffectTabToggle", "TriggerTabToggle" }.Select(n => Path<Toggle>(itemEditor, n)).ToArray());
        var modifier = Part<PanelEditorModifier>("PanelEditorModifier");
        Choice(Path<Toggle>(modifier, "BasicToggle"), Path<Toggle>(modifier, "TriggerToggle"));
        Group(modifier.transform.Find("BaiscInfoRoot/Viewport/Content/TextureRoot/ToggleRoot"), "DefaultIconToggle", "CustomIconToggle");
        CustomRows(Path<ItemList>(Part<PanelEditorModifierGroup>("PanelEditorModifierGroup"), "ItemList"));
        CustomRows(Path<ItemList>(Part<PanelEditorNormalItem>("PanelEditorNormalItem"), "ItemList"));
        CustomRows(Path<ItemList>(Part<PanelEditorRandomItemList>("PanelEditorRandomItemList"), "ItemList"));
        var quest = Part<PanelEditorQuest>("PanelEditorQuest");
        Rows(quest.StageList);
        Choice(new[] { "MessageToggle", "RewardToggle", "OptionToggle", "ObjectiveToggle", "TalkMsgToggle", "ResetStagesToggle" }.Select(n => Path<Toggle>(quest, n)).ToArray());
        var randomQuest = Part<PanelEditorRandomQuest>("PanelEditorRandomQuest");
        Field<Toggle>(randomQuest, "m_ItemTabToggle").isOn = true; // the first tab shows
        Choice(new[] { "m_ItemTabToggle", "m_AllianceTabToggle", "m_EntityTabToggle", "m_MapRegionTabToggle", "m_TriggerTabToggle" }.Select(n => Field<Toggle>(randomQuest, n)).ToArray());
        Choice(Path<Toggle>(randomQuest, "DungeonRoomRandomToggle"), Path<Toggle>(randomQuest, "DungeonRoomIdxToggle"));
        Rows(Path<ItemList>(randomQuest, "StageItemList"), "Toggle");
        // Its quest's info (InfoRoot) stands in m_InfoCanvas, its stages (their list, add and copy buttons, the picked stage's info) in
        // m_StageCanvas: it fades both while a folder is picked.
        foreach (var (canvas, parts) in new[] { ("m_InfoCanvas", "InfoRoot"), ("m_StageCanvas", "StageItemList AddStageItemBtn CopyStageItemBtn StageInfoRoot") })
            foreach (var part in parts.Split(' '))
                randomQuest.transform.Find(part).SetParent(Field<CanvasGroup>(randomQuest, canvas).transform, false);
        Rows(Part<PanelEditorRegionEntity>("PanelEditorRegionEntity").CatalogToggleItemList);
        CustomRows(Path<ItemList>(Part<PanelEditorShop>("PanelEditorShop"), "InfoList"));
        CustomRows(Part<PanelEditorStable>("PanelEditorStable").StableList);
        var weiqi = Part<PanelEditorWeiqi>("PanelEditorWeiqi");
        Rows(Path<ItemList>(weiqi, "KifuItemList"), "Toggle");
        Choice(Path<Toggle>(weiqi, "BlackToggle"), Path<Toggle>(weiqi, "WhiteToggle"), Path<Toggle>(weiqi, "EmptyToggle"));
        var mapEditor = Part<PanelMapEditor>("PanelMapEditor");
        Choice(Path<Toggle>(mapEditor, "CurEntityListToggle"), Path<Toggle>(mapEditor, "AllEntityListToggle"));
        Rows(mapEditor.CatalogToggleItemList);
        Rows(Path<ItemList>(Part<PanelLocationPosEditor>("PanelLocationPosEditor"), "LocationRoot"));
        Rows(Path<ItemList>(Part<PanelEditorMartialSkill>("PanelEditorMartialSkill"), "ContentRoot/MaritalInfoRoot/BasicInfoRoot/Viewport/Content/AnimRoot/SkillTypeList"));
        var triggerEditor = Part<PanelTriggerEditor>("PanelTriggerEditor");
        Choice(triggerEditor.FilterNameToggle, triggerEditor.FilterFunctionToggle);
        // Its bulk edit (the folder's trigger list and its Bulk toggles) stands in m_BulkEditRootCanvas, which it fades as it shows a trigger.
        foreach (var part in new Component[] { triggerEditor.BulkEditItemList, triggerEditor.BulkEnableToggle, triggerEditor.BulkAutoDisableToggle, triggerEditor.BulkIgnoreToggle })
            part.transform.SetParent(Field<CanvasGroup>(triggerEditor, "m_BulkEditRootCanvas").transform, false);
    }

    /// <summary>The field of that name (a serialized private one too).</summary>
    static T Field<T>(Component owner, string name) =>
        (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(owner);

    /// <summary>The part at the path under the owner, as the screen's container finds it by name.</summary>
    static T Path<T>(Component owner, string path) where T : Component => Path<T>(owner.transform, path);

    static T Path<T>(Transform owner, string path) where T : Component => owner.Find(path).GetComponent<T>();

    /// <summary>The row template of an item list (ItemList or DynamicItemList), or its part at the path, with its toggle.</summary>
    static T Template<T>(Component list, string path = null) where T : Component
    {
        var template = (Transform)list.GetType().GetField("m_template", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(list);
        return (path == null ? template : template.Find(path)).GetComponent<T>();
    }

    /// <summary>The list's rows (their toggle, or the one at the path in the row) are one group, held by the list; its toggle comes back.</summary>
    static Toggle Rows(Component list, string path = null)
    {
        var toggle = Template<Toggle>(list, path);
        toggle.group = list.GetComponent<ToggleGroup>() ?? list.gameObject.AddComponent<ToggleGroup>();
        return toggle;
    }

    static void CustomRows(Component list, string path = null) =>
        Template<CustomToggle>(list, path).group = list.GetComponent<CustomToggleGroup>() ?? list.gameObject.AddComponent<CustomToggleGroup>();

    /// <summary>The toggles are one group: the first one's, or else one held beside them.</summary>
    static void Choice(params Toggle[] toggles)
    {
        var group = toggles[0].group ?? Slot<ToggleGroup>(toggles[0].transform.parent, "ChoiceGroup");
        foreach (var toggle in toggles)
            toggle.group = group;
    }

    /// <summary>The screen's tree data (a TreeViewCustomData or TreeViewTriggerData field) fills the screen's tree.</summary>
    static void FillsTree(Component panel, string data, string tree)
    {
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        object treeData = panel.GetType().GetField(data, flags).GetValue(panel);
        treeData.GetType().GetField("TreeView", flags).SetValue(treeData, panel.GetType().GetField(tree, flags).GetValue(panel));
    }

    static void Range(Slider slider, float min, float max)
    {
        slider.minValue = min;
        slider.maxValue = max;
        slider.wholeNumbers = true;
    }

    /// <summary>The named toggles under the parent are one toggle group, held by the parent.</summary>
    static void Group(Transform parent, params string[] toggles)
    {
        var group = parent.gameObject.AddComponent<ToggleGroup>();
        foreach (var name in toggles)
            parent.Find(name).GetComponent<Toggle>().group = group;
    }

    /// <summary>
    /// The tree's nodes root (TreeView.Template) and its first child, the node: child 0 of a node holds its
    /// collapse toggle, content toggle and text (TreeViewNode), the content toggles share the root's group. The
    /// node is a template, inactive as the others (the pool activates its copies). A group given holds the content toggles instead.
    /// </summary>
    static void NodeTemplate(TreeView tree, CustomToggleGroup group = null)
    {
        var field = typeof(TreeView).GetField("Template", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Object.DestroyImmediate(((Transform)field.GetValue(tree)).gameObject);
        var nodes = Slot<CustomToggleGroup>(tree, "Template");
        field.SetValue(tree, nodes.transform);
        var node = Slot<TreeViewNode>(nodes, "Node");
        var content = Slot<RectTransform>(node, "Content");
        node.mCollapseToggle = Slot<Toggle>(content, "CollapseToggle");
        node.mContentToggle = Slot<CustomToggle>(content, "ContentToggle");
        node.mContentToggle.group = group ?? nodes;
        node.mText = Slot<TextMeshProUGUI>(content, "Text");
        node.gameObject.SetActive(false);
    }

    /// <summary>The parts of a type in every screen's and character detail page's prefab.</summary>
    static System.Collections.Generic.IEnumerable<T> InScreens<T>() where T : Component =>
        typeof(PanelBase).Assembly.GetTypes().Where(t => (t.IsSubclassOf(typeof(PanelBase)) || t.IsSubclassOf(typeof(CharacterUISubPanel))) && !t.IsAbstract)
            .SelectMany(t => Resources.Load<GameObject>(t.Name + GameStart.Consts.Suffix).GetComponentsInChildren<T>(true));

    /// <summary>A building room's decoration list and record, each with the tab that owns it, where it stands (below PanelBuildingRoot; the
    /// decorations under the given path), its name and its component.</summary>
    static (string owner, string tab, string part, System.Type type)[] DecorationAndRecord(string decorations) => new[] {
        ("PanelDecoration", decorations, "PanelDecoration", typeof(PanelDecoration)), ("PanelBuildingRecord", "", "PanelBuildingRecord", typeof(PanelBuildingRecord)),
        ("PanelDecoration", decorations + "PanelDecoration", "BuildingPropertyItemList", typeof(ItemList)), ("PanelBuildingRecord", "PanelBuildingRecord", "RecordScrollView", typeof(ScrollRect)),
        ("PanelBuildingRecord", "PanelBuildingRecord", "RecordItemList", typeof(ItemList)) };

    static T Part<T>(string prefab) where T : Component =>
        Resources.Load<GameObject>(prefab + GameStart.Consts.Suffix).GetComponent<T>();

    /// <summary>The placeholder part made real under the parent: a real object of its name with its component, if one is given (and the
    /// component's fields), and its children.</summary>
    static void Real(Transform part, System.Type type, Transform parent)
    {
        var placeholder = type == null ? null : part.GetComponent(type);
        var real = type == null ? Slot<RectTransform>(parent, part.name) : Slot<RectTransform>(parent, part.name).gameObject.AddComponent(type);
        for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                field.SetValue(real, field.GetValue(placeholder));
        foreach (Transform child in part)
            child.SetParent(real.transform, false);
        Object.DestroyImmediate(part.gameObject);
    }

    /// <summary>The tab group at the path made real under the parent, with its tabs (placeholders, so the parts its screen finds in them grow).</summary>
    static Transform Tabs(Transform panel, string path, Transform parent, params string[] tabs)
    {
        foreach (var tab in tabs)
            panel.Find(path + "/" + tab);
        Real(panel.Find(path), typeof(TabGroup), parent);
        return parent.Find(path.Split('/').Last());
    }

    /// <summary>The parts found by name or path (space-separated) made real under the parent, each with its component (by its name's end; a …Text
    /// is a Text unless another text type is given), and the parts it finds below it (after a colon).</summary>
    static void RealParts(Transform panel, Transform parent, string parts, System.Type text = null)
    {
        foreach (var below in parts.Split(' ').Select(p => p.Split(':')))
        {
            foreach (var child in below.Skip(1))
                panel.Find(below[0] + "/" + child);
            Real(panel.Find(below[0]), Named(below[0], text ?? typeof(Text)), parent);
        }
    }

    /// <summary>The component a part's name tells (…Btn, …Toggle, …Dropdown, …List, …Text as the text type given, …Input or …InputField), or none.</summary>
    static System.Type Named(string name, System.Type text) =>
        name.EndsWith("Btn") || name == "EffectiveUseDesc" ? typeof(Button) : name.EndsWith("Toggle") ? typeof(Toggle) : name.EndsWith("Dropdown") ? typeof(Dropdown)
            : name.EndsWith("List") ? typeof(ItemList) : name.EndsWith("Text") ? text : name.EndsWith("InputField") || name.EndsWith("Input") ? typeof(InputField) : null;

    static T Slot<T>(Component owner, string name) where T : Component
    {
        var slot = new GameObject(name, typeof(RectTransform));
        slot.transform.SetParent(owner.transform, false);
        return slot.GetComponent<T>() ?? slot.AddComponent<T>();
    }
}
