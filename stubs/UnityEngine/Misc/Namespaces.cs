// Stand-in for the Unity engine: UnityEngine.Assertions and UnityEngine.U2D, which some game files import
// (the imports are stray: nothing in those files uses them; these two types keep the namespaces in place).
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly List<Sprite> m_Sprites = new List<Sprite>();
        public Sprite GetSprite(string name) { foreach (var s in m_Sprites) if (s != null && s.name == name) return s; return null; }
    }
}
