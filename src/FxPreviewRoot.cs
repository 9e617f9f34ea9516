/*
 * Renders effect previews through one camera into a 512x512 render texture shown by one or more
 * RawImage panels. AddReference creates the texture on first use, enables the camera and records
 * the panel id. Dereference stops playback and detaches the panel. Once no ids remain, it disables
 * the camera and destroys the texture; otherwise it broadcasts UpdateFxPreview with the most
 * recently added remaining id. Play looks the effect up by name. It then runs either an editable
 * effect on FxPlayer or a native prefab instantiated under NativeFxRoot, destroying any earlier
 * native instance first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FxPreviewRoot : MonoBehaviour
{
    public EditableFXPlayer FxPlayer;
    public Transform NativeFxRoot;
    private GameObject PlayingEffectObj;

    [SerializeField]
    private Camera m_Camera;

    private RenderTexture m_Tex;
    /// <summary>
    /// This is a list, not a set: an id added twice needs two Dereference calls, and the last entry
    /// decides which panel is notified.
    /// </summary>
    private List<int> m_ReferencePanelIds = new List<int>();

    public void AddReference(int referencePanelId, RawImage rawImage)
    {
        if (m_Tex == null)
        {
            m_Tex = new RenderTexture(512, 512, 24);
            m_Camera.targetTexture = m_Tex;
        }
        if (!m_Camera.enabled)
        {
            m_Camera.enabled = true;
        }
        rawImage.texture = m_Tex;
        rawImage.enabled = true;
        m_ReferencePanelIds.Add(referencePanelId);
    }

    private void Play(FXData data)
    {
        if(PlayingEffectObj)
        {
            Destroy(PlayingEffectObj);
        }
        FxPlayer.PlayAnim(data);
        FxPlayer.IsPlaying = true;
    }

    private void Play(NativeFX fx)
    {
        if(PlayingEffectObj)
        {
            Destroy(PlayingEffectObj);
        }

        FxPlayer.PlayAnim(null);

        // A lookup that yields no native effect returns here, after the earlier instance has been
        // destroyed and FxPlayer given null.
        if(fx == null)
            return;

        // The instance is parented without keeping world position and is zeroed locally, so it
        // sits exactly at NativeFxRoot.
        PlayingEffectObj = GameObject.Instantiate(fx.Prefab);
        PlayingEffectObj.transform.SetParent(NativeFxRoot, false);
        PlayingEffectObj.transform.localPosition = Vector3.zero;
        PlayingEffectObj.transform.localEulerAngles = Vector3.zero;
    }

    public void Play(string effectName, bool isNative)
    {
        if(isNative)
        {
            NativeFX fx;
            EditableAssetsManager.GetNativeFX(effectName, out fx);
            Play(fx);
        }
        else
        {
            FXData data;
            EditableAssetsManager.GetFX(effectName, out data);
            Play(data);
        }
    }

    public void Clear()
    {
        if(PlayingEffectObj)
        {
            Destroy(PlayingEffectObj);
        }
        FxPlayer.PlayAnim(null);
    }

    public void Dereference(int referencePanelId, RawImage rawImage)
    {
        if(PlayingEffectObj)
        {
            Destroy(PlayingEffectObj);
        }
        FxPlayer.PlayAnim(null);

        rawImage.texture = null;
        rawImage.enabled = false;
        m_ReferencePanelIds.Remove(referencePanelId);
        if(m_ReferencePanelIds.Count == 0)
        {
            m_Camera.targetTexture = null;
            m_Camera.enabled = false;
            DestroyImmediate(m_Tex);
            m_Tex = null;
        }
        else
        {
            // Panels remain, so the newest remaining id is announced. For example, ids [3, 7, 9]
            // with 9 removed broadcast 7.
            EventDispatcher.Broadcast(Events.EventType.UpdateFxPreview, m_ReferencePanelIds[m_ReferencePanelIds.Count - 1]);
        }
    }
}
