using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ArchiveTests
{
    public ArchiveTests(BootedGame game) { }

    [Fact]
    public void AManualSaveWritesTheSlotOfTheCurrentArchive()
    {
        NewGameSetup.EnsureSchoolConfirmed();
        var archive = ArchiveModel.Instance;
        if (archive.CurArchiveData == null)
        {
            // The archive record a new game makes when the school is confirmed.
            var data = new ArchiveData { ID = Custom.Util.GetTimeStamp(), SchoolName = "青山", LeaderName = "" };
            data.SetMaxAutoSlotID(-1);
            data.SetManualSlots(new List<ArchiveSlotData>(10));
            data.SetAutoSlots(new List<ArchiveSlotData>());
            archive.CurArchiveData = data;
        }
        string id = archive.CurArchiveData.ID;
        TimeModel.Instance.AddTime(7);

        Engine.ClearLog();
        bool done = false;
        archive.StartCoroutine(Run(archive.SaveData(0), () => done = true));
        Assert.True(Engine.RunUntil(() => done, 600, 2));
        var slot = archive.GetArchive(id)?.GetManualSlots().ElementAtOrDefault(0);
        Assert.NotNull(slot);
        Assert.Equal(0, slot.Index);

        // the slot's files are on disk: the header and each model's data
        var files = System.IO.Directory.EnumerateFiles(Engine.DataFolder, "*", System.IO.SearchOption.AllDirectories)
            .Where(f => f.Contains(id) && f.Contains("Manual")).Select(System.IO.Path.GetFileName).ToList();
        Assert.Contains("Time.json", files);
        Assert.Contains("ArchiveSlot.json", files);
        Assert.Equal(TimeModel.Instance.GetShortChineseDate(), slot.GameTime);
        Assert.True(archive.GetArchive(id) == archive.CurArchiveData);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
    }

    static System.Collections.IEnumerator Run(System.Collections.IEnumerator inner, System.Action then)
    {
        yield return inner;
        then();
    }
}
