using System.IO;
using System.Linq;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class ModTests
{
    public ModTests(BootedGame game) { }

    [Fact]
    public void ALocalModIsListedSelectedAndLoadedIntoANewGame()
    {
        var login = ModEditorSetup.ToLogin();
        // The local mod's folder in the data folder the game reads (ModProject/<id>/): its main
        // info and one item, written by the game's own savers.
        var mod = ModManager.GetModInfo(ModEditorSetup.TestModID);
        Assert.True(ModManager.IsLocalModExist(mod));
        ModManager.SaveMod(mod);
        string id = Custom.Util.CheckInfoID("pearl", ModEditorSetup.TestModID, "1");
        if (!ItemModel.Instance.TryGetItemInfo(id, out _))
            ItemModel.Instance.AddItemInfo(0, id, ModEditorSetup.TestModID);
        ItemModel.Instance.SaveItemInfo(id);
        EventDispatcher.Broadcast<ulong>("UnloadModGameData", 0);
        Assert.False(ItemModel.Instance.TryGetItemInfo(id, out _));

        var modList = OpenModList(login);
        var enable = modList.GetComponentsInChildren<Toggle>().Single(t => t.name == "EnableToggle");
        Assert.True(Engine.Click(enable.gameObject));
        Engine.RunFrames(1);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(modList, "ConfirmBtn").gameObject));
        Assert.True(Engine.RunUntil(() => GameTempValue.SaveFileLoaded && GlobalManager.CurProgress >= GlobalManager.MaxProgress, 3000, 2));
        Engine.RunFrames(5);

        Assert.Contains(ModEditorSetup.TestModID, ModManager.mEnableModList);
        Assert.True(ItemModel.Instance.TryGetItemInfo(id, out var info));
        Assert.Equal(ModEditorSetup.TestModID, info.ModID);
        Assert.Empty(ModEditorSetup.JobErrors());

        // The list keeps its choice between showings: back on Login, the mod is unticked again so
        // later new games start without it.
        modList = OpenModList(ModEditorSetup.ToLogin());
        Assert.True(Engine.Click(modList.GetComponentsInChildren<Toggle>().Single(t => t.name == "EnableToggle").gameObject));
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(modList, "CloseBtn").gameObject));
        Assert.NotNull(BootedGame.Panel<PanelLogin>());
    }

    /// <summary>
    /// Login Start opens the mod list, which asks the workshop for the user's subscribed mods (an
    /// empty page behind the sign-in check) and shows the local mods.
    /// </summary>
    internal static PanelModList OpenModList(PanelLogin login)
    {
        Engine.ClearLog();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(login, "StartBtn").gameObject));
        Engine.RunFrames(2);
        var modList = BootedGame.Panel<PanelModList>();
        Assert.NotNull(modList);
        Assert.Empty(BootedGame.Errors(Engine.GetLog()));
        return modList;
    }

    [Fact]
    public void TheModEditorSavesTheWholeModIntoItsFolder()
    {
        var modEditor = ModEditorSetup.OpenTestMod();
        var mod = ModManager.CurInEditMod;
        Engine.ClearLog();
        var name = modEditor.GetComponentsInChildren<InputField>(true).First(f => f.name == "NameInputField");
        name.text = "翠玉";
        name.onEndEdit.Invoke("翠玉");
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(modEditor, "SaveModBtn").gameObject));
        Assert.True(Engine.RunUntil(() => BootedGame.Panel<PanelAutoSave>() == null, 600, 2));

        foreach (var file in new[] { "ModMainInfo.json", "ModFileList", "TextureImporter" })
            Assert.True(File.Exists(Path.Combine(mod.EditorFolder, file)), file);
        var mainInfo = Singleton<DataManager>.Instance.Load<ModMainInfo>(ModManager.MainInfoPath, DataType.ModProject, null, mod.Id);
        Assert.Equal("翠玉", mainInfo.Title);
        Assert.Equal(GlobalConfigManager.VersionConfig.MainVersion, mainInfo.MainVersion);
        Assert.Empty(ModEditorSetup.JobErrors());
        ModEditorSetup.ToLogin();
    }

    [Fact]
    public void TheWorkshopShopAsksSteamAndShowsOneEmptyPage()
    {
        var login = ModEditorSetup.ToLogin();
        Engine.ClearLog();
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(login, "ModShopBtn").gameObject));
        Engine.RunFrames(2);
        var shop = BootedGame.Panel<PanelModShop>();
        Assert.NotNull(shop);
        // The stand-in is never logged on: the workshop query gives an empty page, so the shop shows
        // one page without rows and paging stays off.
        Assert.Empty(ModManager.UGCModPageCacheDict);
        Assert.False(NewGameSetup.ButtonNamed(shop, "NextPageBtn").interactable);
        Assert.True(shop.GetComponentsInChildren<CanvasGroup>(true).First(g => g.name == "ToggleRoot").interactable);
        Assert.True(Engine.Click(NewGameSetup.ButtonNamed(shop, "CloseBtn").gameObject));
        Assert.Null(BootedGame.Panel<PanelModShop>());
        Assert.Empty(ModEditorSetup.JobErrors());
    }
}
