/*
 * Stores per-texture sprite settings and turns a Texture2D into a Sprite with them.
 * TextureImporterList keeps these settings by simple name. It holds them in a dictionary in memory
 * and serializes them as two parallel lists, rebuilding each form from the other in the
 * serialization callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Custom.Distribution
{
    [System.Serializable]
    public class TextureImporter
    {
        /// <summary>
        /// default
        /// </summary>
        public Rect rect;
        public Vector2 pivot;

        public TextureImporter(Vector2 texSize)
        {
            // Covers the whole texture with a centred normalized pivot. For example, a 256x128
            // texture gives rect (0,0,256,128) and pivot (0.5,0.5).
            rect = new Rect(Vector2.zero, texSize);
            pivot = new Vector2(0.5f, 0.5f);
        }

        public Sprite CreateSprite(Texture2D tex)
        {
            return Sprite.Create(tex, rect, pivot);
        }
    }

    [System.Serializable]
    public class TextureImporterList : ISerializationCallbackReceiver
    {
        [System.NonSerialized] public System.UInt64 Id;                 // Only for load\save

        public System.Collections.Generic.List<string> SimpleNames;
        public System.Collections.Generic.List<TextureImporter> Importers;

        public System.Collections.Generic.Dictionary<string, TextureImporter> SimpleNameToImporterDict;

        public TextureImporterList()
        {
            SimpleNames = new System.Collections.Generic.List<string>();
            Importers = new System.Collections.Generic.List<TextureImporter>();
            SimpleNameToImporterDict = new System.Collections.Generic.Dictionary<string, TextureImporter>();
        }

        public void OnAfterDeserialize()
        {
            // Pairs names with importers by index, so Importers must be at least as long as
            // SimpleNames. With duplicate names the later pair wins.
            SimpleNameToImporterDict = new System.Collections.Generic.Dictionary<string, TextureImporter>();
            for (int i = 0, iMax = SimpleNames.Count; i < iMax; i++)
            {
                SimpleNameToImporterDict[SimpleNames[i]] = Importers[i];
            }
        }

        public void OnBeforeSerialize()
        {
            // Both lists are cleared and refilled in the same loop, so index i in SimpleNames
            // matches index i in Importers.
            SimpleNames.Clear();
            Importers.Clear();
            foreach (var tar in SimpleNameToImporterDict)
            {
                SimpleNames.Add(tar.Key);
                Importers.Add(tar.Value);
            }
        }
    }
}
