/*
 * Loads Unity scenes either immediately or asynchronously. The async load runs as a coroutine on
 * ScriptThread.Instance and invokes the caller's callback once the scene finishes loading. Only
 * the latest async request is tracked, so starting another stops the earlier coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class ScenesManager : SingletonMonoBehaviour<ScenesManager> {
    private Dictionary<string, Scene> m_scenes;
    private Scene m_curScene;
    private Coroutine m_loadCoroutine;
    public void LoadScene(string sceneName) {
        SceneManager.LoadScene(sceneName);
    }

    public void LoadSceneAsync(string sceneName, System.Action OnLoaded) {
        Debug.Log("[ScenesManager]-->loadasync-->" + sceneName);
        // Stopping the earlier coroutine means that load's OnLoaded callback is never invoked.
        if (m_loadCoroutine != null) {
            ScriptThread.Instance.StopCoroutine(m_loadCoroutine);
        }
        m_loadCoroutine = ScriptThread.Instance.StartCoroutine(LoadSceneImp(sceneName, OnLoaded));
    }

    IEnumerator LoadSceneImp(string sceneName, System.Action OnLoaded) {
        Debug.Log("[ScenesManager]" + sceneName + "-->LoadSceneImp-->Action");
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
        yield return async;
        Debug.Log("[ScenesManager]"+ sceneName + "-->Loaded");
        if (OnLoaded != null) {
            OnLoaded();
        }
        m_loadCoroutine = null;
    }
}
