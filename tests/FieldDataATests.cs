using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 43, part A: the game-data fields of the social, character, school, martial and alliance sections
/// that a job's path reads, played as the player meets them.</summary>
[Collection("Game")]
public class FieldDataATests
{
    public FieldDataATests(BootedGame game) { }

    [Fact]
    public void TheSocialTabNamesHowEachSchoolmateRegardsTheDisciple()
    {
        BuildingTests.School();
        int leader = CharacterModel.Instance.GetLeader().ID;
        Engine.ClearLog();
        // the leader's detail, its social tab (社交): one row per schoolmate, each with the impression's name
        var detail = SchoolLifeTests.Detail(leader, 7);
        var social = detail.GetComponentInChildren<PanelSocialDetail>(true);
        Assert.True(Engine.Click(social.FellowToggle.gameObject));
        Engine.RunFrames(2); // the list lays out its rows
        var rows = Enumerable.Range(0, social.mRelationItemList.DataCount).Select(social.mRelationItemList.GetItem).Where(t => t != null).ToList();
        Assert.NotEmpty(rows);
        var errors = BootedGame.Errors(Engine.GetLog());
        var names = rows.Select(r => r.GetComponentsInChildren<TextMeshProUGUI>(true).FirstOrDefault(t => t.name == "ImpressionNameText")?.text).ToList();
        UIManager.Instance.Close(detail);
        Engine.RunFrames(1);
        Assert.True(errors.Length == 0, string.Join("\n", errors));
        Assert.All(names, n => Assert.False(string.IsNullOrEmpty(n)));
    }

    [Fact]
    public void APropertysDetailNamesWhereEachPartOfItsValueComesFrom()
    {
        BuildingTests.School();
        int leader = CharacterModel.Instance.GetLeader().ID;
        Engine.ClearLog();
        // the leader's detail; the pointer over his mood's row shows its sources (the difficulty's among them)
        var detail = SchoolLifeTests.Detail(leader, 0);
        var mood = detail.GetComponentsInChildren<UIPropertyItem>(true).First(r => r.ChrProperty == CharacterPropertyType.Mood);
        mood.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        Engine.RunFrames(2);
        var shown = BootedGame.Panel<PanelPropertyDetail>();
        var sources = shown?.GetComponentsInChildren<TextMeshProUGUI>(true).Where(t => t.name == "Name").Select(t => t.text).ToList();
        mood.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        UIManager.Instance.Close(detail);
        Engine.RunFrames(1);
        var errors = BootedGame.Errors(Engine.GetLog());
        Assert.True(errors.Length == 0, string.Join("\n", errors));
        Assert.Contains("难度", sources);
    }
}
