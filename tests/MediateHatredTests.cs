using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// A grudge that one of the world's people comes to hold against a disciple travelling with the leader (the quarrels
/// they pick with those around them, EAIActionHatred) is offered to be mediated: the leader speaks for the disciple.
/// </summary>
[Collection("Game")]
public class MediateHatredTests
{
    readonly ITestOutputHelper output;
    public MediateHatredTests(BootedGame game, ITestOutputHelper output) { this.output = output; }

    /// <summary>Someone of the world who hates a member of the party other than the leader, and that member; nulls while none does.</summary>
    static (CharacterEntity npc, Character member) Grudge()
    {
        var map = MapModel.Instance;
        var region = map.GetRegionInfo(map.mUserData.LocationID, map.mUserData.RegionID);
        var members = map.mUserData.DispatchedChrIDList.Skip(1).ToList();
        foreach (var npc in region.EntityIDList.Select(MapEntityModel.Instance.GetEntityData).OfType<CharacterEntity>())
        {
            if (!MapEntityAIManager.Instance.HaveAI(npc.ID) || npc.GetTarget<Character>().IsJoinedSchool())
                continue;
            var social = SocialContactModel.Instance.GetSocialData(npc.TargetID);
            foreach (int id in members.Where(id => social.GetHatred(id) > 0))
                return (npc, CharacterModel.Instance.GetChrByID(id));
        }
        return (null, null);
    }

    [Fact]
    public void APasserbyQuarrelsWithADiscipleOnTheIslandAndRefusesTheLeadersWordWithoutTheSchoolsFame()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var texts = LocalizationManager.Instance;
        Engine.ClearLog();
        try
        {
            // the whole school rides to the island and waits in its hall, where the island's people come and go (its inn)
            WorldDataTests.GoHome();
            WorldDataTests.TravelTo("xuanyuandao", "轩", id => true);
            WorldDataTests.WalkTo("xuanyuandao", "dating");
            // game time runs a game minute a frame (the world's people act about as often as in a game played at its own
            // pace) until one of them picks a quarrel with a disciple: a few days, at most
            double start = TimeModel.Instance.TotalMinutes;
            Assert.True(BuildingTests.RunTime(() => Grudge().npc != null, 1440 * 30, 0.1f), "no one on the island quarrelled with a disciple in 30 days");
            var (npc, member) = Grudge();
            output.WriteLine($"{npc.GetName()} quarrelled with {member.GetName()} after {(TimeModel.Instance.TotalMinutes - start) / 1440:F1} days");
            var social = SocialContactModel.Instance.GetSocialData(npc.TargetID);
            int hatred = social.GetHatred(member.ID);
            Assert.Contains(texts.FormatTextID("1141", npc.GetName(), member.GetName()), CharacterInteractionTests.Records());
            // the leader offers to mediate and names the disciple
            WorldDataTests.Interact(npc, GeneralInteractionType.MediateHatred);
            BuildingTests.SelectCharacter(member.ID);
            var dialog = BootedGame.Panel<PanelDialog>();
            Assert.NotNull(dialog);
            var buttons = Enumerable.Range(0, dialog.ButtonList.Count).Select(dialog.ButtonList.GetItem)
                .ToDictionary(t => t.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            // a passerby is no friend close enough to be won over by the leader's favour: the school's name stands surety
            string surety = texts.FormatTextID("1359", SchoolModel.Instance.mUserData.SchoolName);
            Assert.Equal(new[] { surety, texts.GetText(ConstText.LetItGo) }, buttons.Keys.ToArray());
            Assert.True(Engine.Click(buttons[surety].gameObject));
            // a new school's fame is far below what the passerby heeds (2000 prestige): he sneers, and the grudge stays
            Assert.True(SchoolModel.Instance.GetPrestige() < 2000);
            string respect = texts.GetRespect(npc.GetTarget<Character>(), CharacterModel.Instance.GetLeader());
            Assert.Equal(texts.FormatTextID("1363", npc.GetName(), member.GetName(), respect), CharacterInteractionTests.Records().Last());
            Assert.Equal(hatred, social.GetHatred(member.ID));
            Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        }
        finally
        {
            foreach (var e in Engine.GetLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception)) output.WriteLine(e.message + "\n" + e.stackTrace);
            UIManager.Instance.CloseUnique(PanelEnum.EntityDetail);
            WorldDataTests.GoHome();
        }
    }
}
