using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Job 37: the screens a player meets ask the shipped language data only for texts it holds.</summary>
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
}
