using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Starts a new game from the Login screen's own Start button when no game is loaded yet.</summary>
static class NewGameSetup
{
    public static Button ButtonNamed(Component panel, string name) =>
        panel.GetComponentsInChildren<Button>(true).First(b => b.gameObject.name == name);

    /// <summary>Login Start → mod list Confirm → the new-game load (every model's fresh user data).</summary>
    public static void StartFromLogin()
    {
        var login = BootedGame.Panel<PanelLogin>();
        Assert.NotNull(login);
        Assert.True(Engine.Click(ButtonNamed(login, "StartBtn").gameObject));
        Engine.RunFrames(2);
        var modList = BootedGame.Panel<PanelModList>();
        Assert.NotNull(modList);
        Assert.True(Engine.Click(ButtonNamed(modList, "ConfirmBtn").gameObject));
        Assert.True(Engine.RunUntil(() => GameTempValue.SaveFileLoaded && GlobalManager.CurProgress >= GlobalManager.MaxProgress, 3000, 2));
        Engine.RunFrames(5);
    }

    public static void EnsureGameLoaded()
    {
        if (!GameTempValue.SaveFileLoaded || TimeModel.Instance.mUserData == null)
            StartFromLogin();
    }

    /// <summary>
    /// Serialized arrays of the main screens' prefabs that a blank placeholder prefab leaves empty:
    /// PanelMain holds one resource text and tooltip per resource type 1..5, PanelMapOverview its
    /// 25 region icons, PanelTips one icon per tip importance (the data uses 0),
    /// the character detail one property holder per ChrPropertyCategory (6) and ShowRecord in its
    /// default setting, the travel
    /// preparation its two panel toggles (backpack, default items) and one toggle with a tooltip
    /// per travel group (3), the small map one line list per line direction (4:
    /// vertical, horizontal and the two diagonals) and one mark sprite per SmallMapMarkType (10).
    /// They are given here (the prefabs' structure, as start gives UIRoot's).
    /// </summary>
    public static void GiveMainScreensTheirPrefabParts()
    {
        var mainPrefab = Resources.Load<GameObject>("PanelMain.prefab");
        if (mainPrefab.transform.Find("OptionBtn") == null) // TEMP until start's prefab is a placeholder
        {
            var ph = typeof(Engine).Assembly.GetType("UnityEngine.Placeholders");
            mainPrefab = (GameObject)ph.GetMethod("CreatePrefab", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { "PanelMain", typeof(PanelMain) });
            Engine.RegisterPrefab("PanelMain.prefab", mainPrefab);
        }
        var main = mainPrefab.GetComponent<PanelMain>();
        if (main.ResourceToolTips.Length == 0)
        {
            main.ResourceTexts = new TextMeshProUGUI[5];
            main.ResourceToolTips = new ToolTip[5];
            for (int i = 0; i < 5; i++)
            {
                var slot = new GameObject("Resource" + (i + 1), typeof(RectTransform));
                slot.transform.SetParent(main.transform, false);
                main.ResourceTexts[i] = slot.AddComponent<TextMeshProUGUI>();
                main.ResourceToolTips[i] = slot.AddComponent<ToolTip>();
            }
        }
        var overview = Resources.Load<GameObject>("PanelMapOverview.prefab").GetComponent<PanelMapOverview>();
        if (overview.Sprites.Length == 0)
            overview.Sprites = Enumerable.Range(0, 25).Select(i => Resources.Load<Sprite>("MapOverviewIcon" + i)).ToArray();
        var detail = Resources.Load<GameObject>("PanelCharacterDetailWithList.prefab").GetComponent<PanelCharacterDetailWithList>().CharacterDetailUI;
        if (detail.PropertyItemTransformList.Count == 0)
            for (int i = 0; i < 6; i++)
            {
                var holder = new GameObject("PropertyCategory" + i, typeof(RectTransform));
                holder.transform.SetParent(detail.transform, false);
                detail.PropertyItemTransformList.Add(holder.transform);
            }
        // outside battle the character detail shows with the record (else Show stops game time)
        var detailPanel = Resources.Load<GameObject>("PanelCharacterDetailWithList.prefab").GetComponent<PanelCharacterDetailWithList>();
        var defaultSetting = typeof(PanelBase).GetField("m_DefaultSetting", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        var setting = (PanelDynamicSetting)defaultSetting.GetValue(detailPanel);
        if (!setting.EnabledFlags.HasFlag(PanelSettingFlags.ShowRecord))
        {
            setting.EnabledFlags |= PanelSettingFlags.ShowRecord;
            defaultSetting.SetValue(detailPanel, setting);
        }
        var travel = Resources.Load<GameObject>("PanelTravelPrepare.prefab").GetComponent<PanelTravelPrepare>();
        var panelToggles = typeof(PanelTravelPrepare).GetField("m_PanelToggles", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        if (((Toggle[])panelToggles.GetValue(travel)).Length == 0)
        {
            panelToggles.SetValue(travel, new[] { "BackpackToggle", "DefaultItemToggle" }.Select(n => Slot<Toggle>(travel, n)).ToArray());
            for (int i = 0; i < 3; i++)
            {
                var group = Slot<CustomToggle>(travel, "GroupToggle" + i);
                group.gameObject.AddComponent<ToolTip>();
                travel.GroupToggles.Add(group);
            }
        }
        var smallMap = Resources.Load<GameObject>("PanelSmallMap.prefab").GetComponent<PanelSmallMap>();
        if (smallMap.LineLists.Length == 0)
            smallMap.LineLists = Enumerable.Range(0, 4).Select(i =>
            {
                var lines = Slot<ItemList>(smallMap, "LineList" + i);
                lines.m_template = Slot<RectTransform>(lines, "Line");
                return lines;
            }).ToArray();
        var markSprites = typeof(PanelSmallMap).GetField("m_MarkSprites", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        if (((Sprite[])markSprites.GetValue(smallMap)).Length == 0)
            markSprites.SetValue(smallMap, Enumerable.Range(0, 10).Select(i => Resources.Load<Sprite>("SmallMapMark" + i)).ToArray());
        var tips = Resources.Load<GameObject>("PanelTips.prefab").GetComponent<PanelTips>();
        if (tips.Icons.Length == 0)
            tips.Icons = new[] { Resources.Load<Sprite>("TipIcon0") };
    }

    static T Slot<T>(Component owner, string name) where T : Component
    {
        var slot = new GameObject(name, typeof(RectTransform));
        slot.transform.SetParent(owner.transform, false);
        return slot.GetComponent<T>() ?? slot.AddComponent<T>();
    }

    /// <summary>Clicks through the prologue until it hands over to the map (it closes itself).</summary>
    public static bool PlayThroughPrologue() => Engine.RunUntil(() =>
    {
        var p = BootedGame.Panel<PanelPrologue>();
        if (p != null) Engine.Click(ButtonNamed(p, "ClickMask").gameObject);
        return p == null;
    }, 600);

    /// <summary>
    /// Clicks through the rest of the overture: the opening quest's talk, whose end starts the game
    /// (a second prologue, then the school's home map), and any talk that comes up on the way.
    /// </summary>
    public static bool PlayThroughOverture() => Engine.RunUntil(() =>
    {
        var p = BootedGame.Panel<PanelPrologue>();
        if (p != null) Engine.Click(ButtonNamed(p, "ClickMask").gameObject);
        var q = BootedGame.Panel<PanelQuestMessage>();
        if (q != null) Engine.Click(q.gameObject);
        return p == null && q == null && !GameTempValue.IsOverture;
    }, 1500);

    /// <summary>
    /// A loaded new game whose school was confirmed on PanelCreateSchool (there is a leader) and
    /// whose overture has played: the main screens are open on the school's home map.
    /// </summary>
    public static void EnsureSchoolConfirmed()
    {
        EnsureGameLoaded();
        GiveMainScreensTheirPrefabParts();
        var create = BootedGame.Panel<PanelCreateSchool>();
        if (create != null && CharacterModel.Instance.GetLeader() == null)
        {
            create.mSchoolNameInputField.text = "青山";
            create.mSchoolNameInputField.onEndEdit.Invoke("青山");
            Engine.Click(ButtonNamed(create, "ConfirmBtn").gameObject);
            Engine.RunFrames(5);
        }
        if (GameTempValue.IsOverture || BootedGame.Panel<PanelPrologue>() != null)
            Assert.True(PlayThroughOverture());
        Assert.NotNull(CharacterModel.Instance.GetLeader());
    }
}
