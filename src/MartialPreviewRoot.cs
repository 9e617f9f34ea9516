/*
 * Previews martial animations. One camera renders into a 512x512 render texture with a 16-bit
 * depth buffer, shared by the RawImage panels registered through AddReference. PlayAnim kills
 * running effect sequences, then plays the named clip on Player. When the info lists effects, it
 * plays them from Player toward Enemy using the PreAtkDuration property. Dereference also kills
 * effect sequences and releases a panel; the last release disables the camera and destroys the
 * texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MartialPreviewRoot : MonoBehaviour
{
    public EditableAnimPlayer Player;
    public EditableAnimPlayer Enemy;

    [SerializeField]
    private Camera m_Camera;

    private RenderTexture m_Tex;
    /// <summary>
    /// This is a set, so registering the same panel id twice counts once and a single Dereference
    /// releases it.
    /// </summary>
    private HashSet<int> m_ReferencePanelIds = new HashSet<int>();

    public void AddReference(int referencePanelId, RawImage rawImage)
    {
        if(m_Tex == null)
        {
            m_Tex = new RenderTexture(512, 512, 16);
            m_Camera.targetTexture = m_Tex;
        }
        if(!m_Camera.enabled)
        {
            m_Camera.enabled = true;
        }
        rawImage.texture = m_Tex;
        rawImage.enabled = true;
        m_ReferencePanelIds.Add(referencePanelId);
    }

    public void PlayAnim(AvatarAnimInfo anim)
    {
        BattleManager.Instance.KillAllEffectSequences();

        if(anim != null)
        {
            AnimData animData;
            EditableAssetsManager.GetAnim(anim.ClipName, out animData);
            Player.PlayAnim(animData);
            Player.IsPlaying = true;
            if(anim.EffectList != null && anim.EffectList.Count > 0)
            {
                int duration;
                // A missing PreAtkDuration key leaves duration at 0.
                anim.Properties.TryGetValue("PreAtkDuration", out duration);
                BattleManager.Instance.PlayEffects(Player, Enemy, anim.EffectList, duration);
            }
        }
    }

    public void Dereference(int referencePanelId, RawImage rawImage)
    {
        BattleManager.Instance.KillAllEffectSequences();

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
    }
}
