using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class CharacterTests
{
    public CharacterTests(BootedGame game) { }

    [Fact]
    public void ClickingADiscipleInTheListOpensItsDetailWithItsProperties()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var list = BootedGame.Panel<PanelCharacterList>();
        Assert.NotNull(list);
        var rows = list.GetComponentsInChildren<UIChrItem>().ToArray();
        var ids = CharacterModel.Instance.GetPlayerChrIDList();
        Assert.Equal(ids, rows.Select(r => r.ChrID));
        var disciple = CharacterModel.Instance.GetChrByID(ids[1]);
        Engine.ClearLog();
        Assert.True(Engine.Click(rows[1].gameObject));
        Engine.RunFrames(3);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        var detail = BootedGame.Panel<PanelCharacterDetailWithList>();
        Assert.NotNull(detail);
        // one row per shown property, each bound to the clicked disciple and showing its value
        var rowsShown = detail.GetComponentsInChildren<UIPropertyItem>(true);
        Assert.Equal(CharacterModel.Instance.SortedPropertyList.Count(t =>
            CharacterModel.Instance.mGameData.ChrPropertyInfoMap[(int)t].HasFlag(ChrPropertyFlags.ShowUI)), rowsShown.Length);
        Assert.All(rowsShown, r => Assert.Equal(disciple.ID, r.ChrID));
        var genGu = rowsShown.First(r => r.ChrProperty == CharacterPropertyType.GenGu);
        Assert.Contains(disciple.GetCurrentValue(CharacterPropertyType.GenGu).ToString(), genGu.Text.text);
        Engine.Click(NewGameSetup.ButtonNamed(detail, "CloseBtn").gameObject);
        Engine.RunFrames(3);
        Assert.Null(BootedGame.Panel<PanelCharacterDetailWithList>());
        Assert.Equal(1f, Time.timeScale); // outside battle the detail never stopped game time
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }
}
