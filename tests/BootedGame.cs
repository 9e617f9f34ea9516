using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine stand-in is one static world, so the tests share one boot. It first starts the program
/// as start/Program.cs does (the sign-in check quits it), then begins behind that check: it does what
/// GameStart does once the distribution channel hands back, and runs frames until the data is loaded.
/// </summary>
public class BootedGame
{
    public bool StartQuit { get; }
    public Engine.LogEntry[] StartLog { get; }
    public bool DataLoaded { get; }
    public Engine.LogEntry[] BootLog { get; }
    public bool LoginOpenAfterBoot { get; }
    public string LoginTipAfterBoot { get; }

    public BootedGame() : this(Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId)) { }

    internal BootedGame(string dataFolder)
    {
        string shippedData = Path.Combine(AppContext.BaseDirectory, "data");

        Program.Boot(dataFolder, shippedData);
        StartQuit = Engine.RunUntilQuit(60);
        StartLog = Engine.GetLog();

        DataLoaded = StartBehindTheCheck(dataFolder, () => Program.InstallGameData(shippedData));
        BootLog = Engine.GetLog();
        LoginOpenAfterBoot = Panel<PanelLogin>() != null;
        LoginTipAfterBoot = Panel<PanelLogin>()?.Tips.text;
    }

    /// <summary>
    /// A start on the data folder, begun where the sign-in check hands back (a new world: the engine reset, the
    /// game data installed first when install is given); runs frames until the data is loaded.
    /// </summary>
    public static bool StartBehindTheCheck(string dataFolder, Action install = null)
    {
        Engine.Reset(dataFolder);
        KeepDistributionChannel();
        install?.Invoke();
        Program.RegisterPrefabs();
        Singleton<DataManager>.Instance.Init();
        Singleton<ResourcesManager>.Instance.Init(loaded =>
        {
            var root = Singleton<ResourcesManager>.Instance.GetInstance(GameStart.Consts.UIRoot + GameStart.Consts.Suffix, null) as GameObject;
            root.name = GameStart.Consts.UIRoot;
            root.SetActive(true);
            GlobalManager global = SingletonMonoBehaviour<GlobalManager>.Instance;
        });
        bool loaded = Engine.RunUntil(() => SingletonMonoBehaviour<GlobalManager>.Instance.mGlobalState == GlobalState.DataLoaded, 3000, 5);
        UnityEngine.Random.InitState(1); // the load seeds by the clock; the tests take the same draws on every run
        Engine.RunFrames(10);
        return loaded;
    }

    /// <summary>
    /// Behind the sign-in check the distribution manager already stands, so code that asks for it
    /// (achievements, workshop) doesn't start a second check. Its Steam channel stays uninitialised:
    /// nothing here passes the check, the manager is just not made again (its Awake never runs).
    /// </summary>
    static void KeepDistributionChannel()
    {
        var go = new GameObject("DistributionManager");
        go.SetActive(false);
        var manager = go.AddComponent<Custom.Distribution.DistributionManager>();
        manager.Channel = new Custom.Distribution.ChannelSteam();
        typeof(Custom.Distribution.DistributionManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, manager);
    }

    public static T Panel<T>() where T : PanelBase => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(p => p.isOpen);

    public static string[] Errors(Engine.LogEntry[] log) =>
        log.Where(e => e.type == LogType.Error || e.type == LogType.Exception).Select(e => e.message).ToArray();
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<BootedGame> { }
