/*
 * Starts the game by initialising the data manager, then the resource manager with CreateScene as
 * its callback; that callback sets up distribution, creates the UIRoot prefab as an active object
 * and gets the global manager instance.
 */
using UnityEngine;


public class GameStart : MonoBehaviour {
    public static class Consts {
        public const string UIRoot = "UIRoot";
        public const string Suffix = ".prefab";
    }

    void Start() {
        Singleton<DataManager>.Instance.Init();
        Singleton<ResourcesManager>.Instance.Init(CreateScene);
    }

    void CreateScene(bool b) {
        Custom.Distribution.DistributionManager.Init();
        CreateGO(Consts.UIRoot, true);
        GlobalManager global = SingletonMonoBehaviour<GlobalManager>.Instance;
    }

    GameObject CreateGO(string Name, bool active = false) {
        // The asset key is the name plus the suffix, so UIRoot loads UIRoot.prefab.
        GameObject go = Singleton<ResourcesManager>.Instance.GetInstance(Name + Consts.Suffix, null) as GameObject;
        go.name = Name;
        go.SetActive(active);
        return go;
    }
}
