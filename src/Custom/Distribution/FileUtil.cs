/*
 * Holds the serializable list of a mod's files, sorted into pictures, audio, animations and
 * effects. Each group is stored twice. There is a list that JsonUtility writes, and a dictionary
 * keyed by SimpleFileName that the code uses for lookups. The serialization callbacks rebuild each
 * form from the other on load and on save. OnSave performs the same dictionary-to-list step on
 * request.
 */
using UnityEngine;
namespace Custom.Distribution
{
    [System.Serializable]
    public class FilePath
    {
        /// <summary>
        /// Used as the lookup key in ModFileList's dictionaries, so two files with the same simple
        /// name cannot both be kept.
        /// </summary>
        public string SimpleFileName;

        public string FileRelatePath;
    }

    [System.Serializable]
    public class ModFileList : ISerializationCallbackReceiver
    {

        /// <summary>
        /// Not written to JSON. It keeps its default after loading, and ModInfo sets it only on
        /// newly created lists.
        /// </summary>
        [System.NonSerialized] public System.UInt64 Id;                 // Only for load\save

        // Need Translate
        public System.Collections.Generic.List<FilePath> Pictures;
        public System.Collections.Generic.List<FilePath> Audios;
        public System.Collections.Generic.List<FilePath> Anims;
        public System.Collections.Generic.List<FilePath> FX;

        // Don't Need
        public System.Collections.Generic.Dictionary<string, FilePath> SimpleNamePictureDict;
        /// <summary>
        /// Unity's serializer does not write Dictionary fields. These are rebuilt from the lists
        /// after loading, and their values overwrite the lists before saving.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, FilePath> SimpleNameAudioDict;
        public System.Collections.Generic.Dictionary<string, FilePath> SimpleNameAnimDict;
        public System.Collections.Generic.Dictionary<string, FilePath> SimpleNameFXDict;


        /// <summary>
        /// Both forms start empty, so a new instance serializes to four empty lists.
        /// </summary>
        public ModFileList()
        {
            Pictures = new System.Collections.Generic.List<FilePath>();
            Audios = new System.Collections.Generic.List<FilePath>();
            Anims = new System.Collections.Generic.List<FilePath>();
            FX = new System.Collections.Generic.List<FilePath>();

            SimpleNamePictureDict =new System.Collections.Generic.Dictionary<string, FilePath>();
            SimpleNameAudioDict = new System.Collections.Generic.Dictionary<string, FilePath>();
            SimpleNameAnimDict = new System.Collections.Generic.Dictionary<string, FilePath>();
            SimpleNameFXDict = new System.Collections.Generic.Dictionary<string, FilePath>();

        }

        /// <summary>
        /// Each dictionary is reused when present, cleared, and refilled from its list. With
        /// duplicate simple names the later list entry wins. For example, two pictures named "icon"
        /// leave only the second one.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (SimpleNamePictureDict == null)
                SimpleNamePictureDict = new System.Collections.Generic.Dictionary<string, FilePath>();
            else
                SimpleNamePictureDict.Clear();
            foreach (var tar in Pictures)
            {
                SimpleNamePictureDict[tar.SimpleFileName] = tar;
            }

            if (SimpleNameAudioDict == null)
                SimpleNameAudioDict = new System.Collections.Generic.Dictionary<string, FilePath>();
            else
                SimpleNameAudioDict.Clear();
            foreach (var tar in Audios)
            {
                SimpleNameAudioDict[tar.SimpleFileName] = tar;
            }
            
            if (SimpleNameAnimDict == null)
                SimpleNameAnimDict = new System.Collections.Generic.Dictionary<string, FilePath>();
            else
                SimpleNameAnimDict.Clear();
            foreach (var tar in Anims)
            {
                SimpleNameAnimDict[tar.SimpleFileName] = tar;
            }

            if (SimpleNameFXDict == null)
                SimpleNameFXDict = new System.Collections.Generic.Dictionary<string, FilePath>();
            else
                SimpleNameFXDict.Clear();
            foreach (var tar in FX)
            {
                SimpleNameFXDict[tar.SimpleFileName] = tar;
            }
        }

        public void OnBeforeSerialize()
        {
            // The lists are replaced by the dictionary values, so an entry added only to a list is
            // lost here. The saved order follows dictionary enumeration.
            Pictures = new System.Collections.Generic.List<FilePath>(SimpleNamePictureDict.Values);
            Audios = new System.Collections.Generic.List<FilePath>(SimpleNameAudioDict.Values);
            Anims = new System.Collections.Generic.List<FilePath>(SimpleNameAnimDict.Values);
            FX = new System.Collections.Generic.List<FilePath>(SimpleNameFXDict.Values);
        }

        public void OnSave()
        {
            // Performs the same dictionary-to-list rebuild as OnBeforeSerialize, for callers to
            // run explicitly before writing JSON.
            Pictures = new System.Collections.Generic.List<FilePath>(SimpleNamePictureDict.Values);
            Audios = new System.Collections.Generic.List<FilePath>(SimpleNameAudioDict.Values);
            Anims = new System.Collections.Generic.List<FilePath>(SimpleNameAnimDict.Values);
            FX = new System.Collections.Generic.List<FilePath>(SimpleNameFXDict.Values);
        }
    }

}
