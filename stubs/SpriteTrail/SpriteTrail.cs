// Stand-in for the SpriteTrail asset (sprite after-image trails). Nothing is drawn here; the
// component keeps the preset it was given and whether the trail is on.
using UnityEngine;

namespace SpriteTrail
{
    public class SpriteTrail : MonoBehaviour
    {
        public TrailPreset m_CurrentTrailPreset;
        public bool m_TrailEnabled;

        public void SetTrailPreset(TrailPreset preset)
        {
            m_CurrentTrailPreset = preset;
        }

        public void EnableTrail()
        {
            m_TrailEnabled = true;
        }

        public void DisableTrail()
        {
            m_TrailEnabled = false;
        }
    }

    /// <summary>The look of a trail (an asset).</summary>
    public class TrailPreset : ScriptableObject
    {
    }
}
