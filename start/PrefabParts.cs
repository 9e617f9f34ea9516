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
        // PanelTips: one icon per tip importance.
        Part<PanelTips>("PanelTips").Icons = new[] { Resources.Load<Sprite>("TipIcon0") };
        // PanelSchedule: UpdateChrItem/OnItemInstantiate index the character row's job cells, one per
        // schedule type of the game data (15); the row list (DynamicItemList.SetPageSize) divides its
        // page by the row height, so the page and the row have a size.
        var schedule = Part<PanelSchedule>("PanelSchedule").mChrItemList;
        var row = (RectTransform)typeof(DynamicItemList).GetField("m_template", flags).GetValue(schedule);
        row.sizeDelta = new Vector2(800, 40);
        row.Find("ScheduleItemList").GetComponent<ItemList>().InstantiateItemList(15);
        ((ScrollRect)typeof(DynamicItemList).GetField("m_ScrollRect", flags).GetValue(schedule)).viewport.sizeDelta = new Vector2(800, 600);
        typeof(DynamicItemList).GetField("mPadding", flags).SetValue(schedule, new RectOffset());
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
        // PanelEditorKnowledge.Init: three field tooltips.
        var knowledge = Part<PanelEditorKnowledge>("PanelEditorKnowledge");
        knowledge.Tooltips = Enumerable.Range(0, 3).Select(i => Slot<ToolTip>(knowledge, "Tooltip" + i)).ToArray();
        // PanelMartialList: rows alternate between two colours.
        Part<PanelMartialList>("PanelMartialList").ItemColors = new[] { Color.white, new Color(0.9f, 0.9f, 0.9f) };
        // The martial lists of a character and of a picker: rows alternate between two colours.
        Part<PanelSelectMartialList>("PanelSelectMartialList").ItemColors = new[] { Color.white, new Color(0.9f, 0.9f, 0.9f) };
        typeof(PanelCharacterMartialList).GetField("m_ItemColors", flags).SetValue(Part<PanelCharacterMartialList>("PanelCharacterMartialList"),
            new[] { Color.white, new Color(0.9f, 0.9f, 0.9f) });
        // The character detail's equipment page: one icon per equipment position; its martial page: one per
        // technique category (8).
        Part<CharacterUIEquipPanel>("CharacterUIEquipPanel").EquipIcons = Enumerable.Range(0, (int)EquipmentPosition.Count).Select(i => Resources.Load<Sprite>("EquipIcon" + i)).ToList();
        Part<CharacterUIMartialPanel>("CharacterUIMartialPanel").MartialIcons = Enumerable.Range(0, 8).Select(i => Resources.Load<Sprite>("MartialIcon" + i)).ToList();
        // PanelSetting: the volume sliders run 0..100 (Show and OnSoundChanged/OnMusicChanged), the auto-save
        // interval in whole minutes; the four and eight direction toggles are one group.
        var settingPanel = Part<PanelSetting>("PanelSetting");
        foreach (var slider in new[] { settingPanel.SoundSlider, settingPanel.MusicSlider })
            Range(slider, 0, 100);
        Range(settingPanel.transform.Find("SavaIntervalSlider").GetComponent<Slider>(), 1, 60);
        Group(settingPanel.transform.Find("root/Content/HotkeyRoot/Direction"), "FourToggle", "EightToggle");
        // PanelMap: the pause and speed toggles are one group (PanelMap.OnPauseToggleValueChanged).
        Group(Part<PanelMap>("PanelMap").transform.Find("root/Image/ControlRoot"), "PauseToggle", "X1Toggle", "X2Toggle", "X6Toggle");
        // PanelGamble: the stake slider counts steps of 50 from the smallest stake, 1.
        Range(Part<PanelGamble>("PanelGamble").AmountSlider, 1, 20);
        // PanelEditableAnimEditor: its AnimPlayer is taken from the pool when it opens (InitAnimPlayerView); the
        // prefab holds none.
        var animEditor = Part<PanelEditableAnimEditor>("PanelEditableAnimEditor");
        Object.DestroyImmediate(animEditor.AnimPlayer.gameObject);
        animEditor.AnimPlayer = null;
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
        // The editors and pickers with a catalog tree: their catalog data fills the catalog tree beside it.
        foreach (var editor in new[] { typeof(PanelTriggerEditor), typeof(PanelEditorCharacter), typeof(PanelEditorQuest), typeof(PanelEditorModifier),
            typeof(PanelEditorMartialSkill), typeof(PanelEditorRecipe), typeof(PanelEditorCrop), typeof(PanelEnvironmentObjEditor),
            typeof(PanelEditMapInteraction), typeof(PanelTerrainEffectEditor), typeof(PanelSelectCharacterInfo),
            typeof(PanelSelectMapInteraction), typeof(PanelSelectModifier), typeof(PanelSelectQuest), typeof(PanelEditorFormularList), typeof(PanelEditMapEntity) })
            FillsTree(Resources.Load<GameObject>(editor.Name + GameStart.Consts.Suffix).GetComponent(editor), "TreeViewData", "CatalogTree");
        FillsTree(Part<PanelSelectMapEntity>("PanelSelectMapEntity"), "TreeViewEntityData", "CatalogTree");
        // The knowledge and poison editors' catalog trees: the node their pool copies, under the nodes root whose
        // toggle group holds the nodes' content toggles (TreeView.SelectNode leaves switching the others off to it).
        NodeTemplate(Part<PanelEditorKnowledge>("PanelEditorKnowledge").CatalogTree);
        NodeTemplate(Part<PanelEditorPoisonEffect>("PanelEditorPoisonEffect").CatalogTree);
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
        // PanelEditorCharacter.Init: the weapon, armor and jewelry quality dropdowns.
        var editorCharacter = Part<PanelEditorCharacter>("PanelEditorCharacter");
        editorCharacter.EquipQualityDropdowns = Enumerable.Range(0, 3).Select(i => Slot<Dropdown>(editorCharacter, "EquipQuality" + i)).ToArray();
        // PanelMapPopMenu.Show: its background, and the mirrored one when the menu opens on the other side.
        typeof(PanelMapPopMenu).GetField("m_Backgrounds", flags).SetValue(Part<PanelMapPopMenu>("PanelMapPopMenu"),
            new[] { Resources.Load<Sprite>("MapPopMenuBg0"), Resources.Load<Sprite>("MapPopMenuBg1") });
        // PanelEditorTimePeriod.Show: the unit dropdown holds one option per TimeUnit (indexed by the unit).
        Part<PanelEditorTimePeriod>("PanelEditorTimePeriod").transform.Find("TotalUnitDropdown").GetComponent<Dropdown>()
            .AddOptions(new System.Collections.Generic.List<string> { "秒", "分", "刻", "时", "日" });
        // PanelEditorCommonRegion.UpdateCurRegionInfo: the type dropdown holds one option per CommonRegionType (indexed by the type).
        Part<PanelEditorCommonRegion>("PanelEditorCommonRegion").transform.Find("RegionInfoRoot/TypeDropdown").GetComponent<Dropdown>()
            .AddOptions(new System.Collections.Generic.List<string> { "森林", "矿场", "店铺", "马厩", "青楼", "医馆" });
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
        var theatre = Part<PanelSchoolTheatre>("PanelSchoolTheatre");
        theatre.InfoTexts = Enumerable.Range(0, 15).Select(i => Slot<TextMeshProUGUI>(theatre, "InfoText" + i)).ToArray();
        // The production rooms' PanelProduce lists (DynamicItemList.SetPageSize reads their scroll view's viewport).
        foreach (var room in new[] { "PanelKitchen", "PanelTailorRoom", "PanelHandworkRoom", "PanelWorkshop" })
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
    /// node is a template, inactive as the others (the pool activates its copies).
    /// </summary>
    static void NodeTemplate(TreeView tree)
    {
        var field = typeof(TreeView).GetField("Template", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Object.DestroyImmediate(((Transform)field.GetValue(tree)).gameObject);
        var nodes = Slot<CustomToggleGroup>(tree, "Template");
        field.SetValue(tree, nodes.transform);
        var node = Slot<TreeViewNode>(nodes, "Node");
        var content = Slot<RectTransform>(node, "Content");
        node.mCollapseToggle = Slot<Toggle>(content, "CollapseToggle");
        node.mContentToggle = Slot<CustomToggle>(content, "ContentToggle");
        node.mContentToggle.group = nodes;
        node.mText = Slot<TextMeshProUGUI>(content, "Text");
        node.gameObject.SetActive(false);
    }

    static T Part<T>(string prefab) where T : Component =>
        Resources.Load<GameObject>(prefab + GameStart.Consts.Suffix).GetComponent<T>();

    static T Slot<T>(Component owner, string name) where T : Component
    {
        var slot = new GameObject(name, typeof(RectTransform));
        slot.transform.SetParent(owner.transform, false);
        return slot.GetComponent<T>() ?? slot.AddComponent<T>();
    }
}
