using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The screens a player meets ask the shipped language data only for texts it holds.</summary>
[Collection("Game")]
public class TextsTests
{
    /// <summary>
    /// Game time runs on the map: the map shows its date and hour, the character list what each
    /// disciple does, and a character's row on the map opens its detail with what it wears; no text
    /// is missing on the way.
    /// </summary>
    [Fact]
    public void TimeOnTheMapAndACharactersDetailShowTheirTexts()
    {
        BuildingTests.School();
        Engine.ClearLog();
        BuildingTests.RunTime(() => false, 120);
        var map = BootedGame.Panel<PanelMap>();
        Assert.Matches(@"^\d+年.+季\d+日$", map.DateText.text);
        Assert.Matches(@"^.时.+刻$", map.TimeText.text);
        var jobs = BootedGame.Panel<PanelCharacterList>().GetComponentsInChildren<TextMeshProUGUI>(true).Where(t => t.name == "DispatchText" && t.gameObject.activeInHierarchy).ToList();
        Assert.NotEmpty(jobs);
        Assert.All(jobs, t => Assert.NotEmpty(t.text));

        var row = map.GetComponentsInChildren<UIEntityData>().First(u => MapEntityModel.Instance.GetEntityData(u.EntityID)?.GetTarget<Character>()?.EquipMap?.Count > 0);
        Assert.True(Engine.Click(row.gameObject));
        var detail = BootedGame.Panel<PanelEntityDetail>();
        Assert.NotNull(detail);
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
        Assert.DoesNotContain(Engine.GetLog(), e => e.message.StartsWith("找不到文本"));
    }

    /// <summary>
    /// Names read: the island officer's region shop row on his detail, his greeting when the leader asks him to
    /// spar, and the school shop's four types on its type screen.
    /// </summary>
    [Fact]
    public void InteractionRowsGreetingsAndShopTypesReadTheirNames()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var officer = ShopTheatreTests.GoTo("bounty_officer");
        Assert.True(Engine.Click(BootedGame.Panel<PanelMap>().GetComponentsInChildren<UIEntityData>().First(u => u.EntityID == officer.ID).gameObject));
        var detail = BootedGame.Panel<PanelEntityDetail>();
        string Name(UIInteraction row) => row.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Name").text;
        Assert.Matches(@"^\[\d\]\.购置产业$", Name(detail.GetComponentsInChildren<UIInteraction>().Single(u => u.SpecialInteractionID == "region_shop")));
        var records = RecordModel.Instance.mUserData.RecordList;
        var last = records.LastOrDefault();
        Assert.True(Engine.Click(detail.GetComponentsInChildren<UIInteraction>().Single(u => u.Type == UIInteractionType.General && u.GeneralInteractionID == (int)GeneralInteractionType.Compete).gameObject));
        Assert.Contains(records.Skip(records.IndexOf(last) + 1), r => Regex.IsMatch(r.Text, "^捕头连连摆手：.+说笑了，")); // he can't fight, and says so
        UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);

        var building = ShopTheatreTests.BuyRegion("shop1");
        WorldDataTests.RideHome();
        BuildingTests.OpenBuilding(building.ID);
        var shop = BootedGame.Panel<PanelSchoolShop>();
        SmithyTests.Tab(shop, "店铺");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(shop, SchoolShopModel.Instance.GetShopData(building.ID).Type < 0 ? "SetTypeBtn" : "ChangeTypeBtn").gameObject));
        var types = BootedGame.Panel<PanelChangeShopType>();
        Assert.Equal(new[] { "饭馆", "杂货铺", "药铺", "布庄" }, Enumerable.Range(0, 4).Select(i => types.mItemList.GetItem(i).GetComponentInChildren<TextMeshProUGUI>().text));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(types, "CloseBtn").gameObject));
        UIManager.Instance.Close(shop);
    }

    /// <summary>
    /// Every text ID that the game's code names, a
    /// literal ID given to LocalizationManager's GetText, Format or FormatTextID, or a ConstText /
    /// ConstTextID member, is in the shipped language data.
    /// </summary>
    [Fact]
    public void EveryTextIdTheCodeNamesIsInTheShippedLanguageData()
    {
        string root = Path.GetDirectoryName(Path.GetDirectoryName(SourceFile()));
        var texts = JsonDocument.Parse(File.ReadAllText(Path.Combine(root, "data/game_data/Game/Localizations/Chinese.json"))).RootElement.GetProperty("Map");
        var consts = new Dictionary<string, string>();
        foreach (var name in new[] { "ConstText.cs", "ConstTextID.cs" })
            foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(root, "src", name)), @"(?:static string|const string)\s+(\w+)\s*=\s*""(\d+)"""))
                consts[m.Groups[1].Value] = m.Groups[2].Value;
        var literal = new Regex(@"LocalizationManager>?(?:\.Instance)?\.(?:GetText|FormatTextID|Format)\(\s*""?(\d+)""?\s*[,)]");
        var member = new Regex(@"(?:ConstText|ConstTextID)\.(\w+)");
        var missing = new List<string>();
        foreach (var file in Directory.EnumerateFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories))
        {
            if (Path.GetFileName(file) is "ConstText.cs" or "ConstTextID.cs")
                continue;
            int n = 0;
            foreach (var line in File.ReadLines(file))
            {
                n++;
                var ids = literal.Matches(line).Select(m => m.Groups[1].Value)
                    .Concat(member.Matches(line).Select(m => consts.GetValueOrDefault(m.Groups[1].Value)).Where(id => id != null));
                missing.AddRange(ids.Where(id => !texts.TryGetProperty(id, out _)).Select(id => $"{id} {Path.GetRelativePath(root, file)}:{n}"));
            }
        }
        Assert.Empty(missing);
    }

    static string SourceFile([CallerFilePath] string path = "") => path;
}
