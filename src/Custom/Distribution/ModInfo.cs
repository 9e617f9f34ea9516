/*
 * Describes one mod in memory. It combines Steam workshop item data (title, description,
 * visibility, tags, preview) with per-mod config files. FetchFromItem copies item fields and
 * clears their dirty flags. LoadConfig reads the file list and texture importer JSON from the
 * editor folder for local mods, or from the item's content folder otherwise, and writes a default
 * file when none is usable. SaveConfig always writes to the editor folder.
 */
using UnityEngine;
using Steamworks.Ugc;
using System.IO;
namespace Custom.Distribution
{

    public class ModInfo
    {
        public ulong Id;
        /// <summary>
        /// Reads through Item, so it needs FetchFromItem or another assignment of Item first.
        /// </summary>
        public ulong Owner => (ulong)Item.Owner.Id;
        public ModMainInfo MainInfo;
        public Item Item;                            // Anything on Steam
        public bool IsLocalUGC;
        public bool IsLocal;
        public bool SyncFromServer;

        public string Title;
        public bool TitleDirty;
        public string Desc;
        public bool DescDirty;
        public string PreviewFile;
        public Texture2D PreviewTexture;
        public bool PreviewDirty;
        public VisibleType VisibleType;               // Anything need to upload
        public Tags Tags;

        public ModFileList FileList;
        public TextureImporterList Importer;
        public bool IsDebug;

        public string ContentFolder;
        public string EditorFolder;
        public ProgressRecorder Progresser;
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> ModPathMap;

        public ModInfo(ulong Id)
        {
            this.Id = Id;
            // The editor folder is derived from the id by ModManager when the object is created,
            // and is not updated if Id changes later.
            EditorFolder = ModManager.ModIdToEditorFolder(Id);
            Progresser = new ProgressRecorder();
            ModPathMap = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
        }
        /// <summary>
        /// Creates and stores an empty list on the first request for a key, so entries a caller
        /// adds to the returned list stay in ModPathMap.
        /// </summary>
        public System.Collections.Generic.List<string> GetModPaths(string key)
        {
            if (!ModPathMap.TryGetValue(key, out var vec))
            {
                vec = new System.Collections.Generic.List<string>();
                ModPathMap[key] = vec;
            }
            return vec;
        }

        public string GetName()
        {
            // The localized "unknown" name is used only for local UGC with no title. In other
            // cases Title is returned as it is, even when empty or null.
            if (IsLocalUGC && string.IsNullOrEmpty(Title))
            {
                return Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
            }
            else
                return Title;
        }

        // Fetch
        public void FetchFromItem(Item item)
        {
            Item = item;
            Title = item.Title;
            TitleDirty = false;
            Desc = item.Description;
            DescDirty = false;
            // Checks run in a fixed order: Private first, then FriendOnly, then Public. An item
            // that matches none of them is Hidden.
            if (item.IsPrivate)
            {
                VisibleType = VisibleType.Private;
            }
            else if (item.IsFriendsOnly)
            {
                VisibleType = VisibleType.FriendOnly;
            }
            else if (item.IsPublic)
            {
                VisibleType = VisibleType.Public;
            }
            else
            {
                VisibleType = VisibleType.Hidden;
            }
            // Tags are rebuilt from scratch by OR-ing the mapped flag of each item tag. Tags with
            // no entry in ModManager.TagsMap are skipped.
            Tags = 0;
            foreach (var tag in item.Tags)
            {
                if(ModManager.TagsMap.TryGetValue(tag,out var rst))
                {
                    Tags |= rst;
                }
            }
            PreviewFile = item.PreviewImageUrl;
            PreviewDirty = false;
            // Adds a trailing separator to the item's directory.
            ContentFolder = item.Directory + "/";
        }


        public void LoadConfig()
        {
            LoadFileList();
            LoadTexImporter();
        }

        public void LoadFileList()
        {
            string filePath;
            // Local mods read their config from the editor folder, and all others read it from the
            // downloaded content folder.
            if (IsLocal)
                filePath = Path.Combine(EditorFolder, "ModFileList");
            else
                filePath = Path.Combine(ContentFolder, "ModFileList");
            string jsonTxt = FileUtil.ReadFileText(filePath);
            // If the text is missing or empty, a default list is created with this mod's Id and
            // written back to the same path, so the next load finds a file.
            if (string.IsNullOrEmpty(jsonTxt))
            {
                FileList = new ModFileList();
                FileList.Id = Id;
                FileUtil.WriteFileText(filePath,JsonUtility.ToJson(FileList));
            }
            else
            {
                FileList = JsonUtility.FromJson<ModFileList>(jsonTxt);
                // A null parse result is handled like an empty file.
                if (FileList == null)
                {
                    FileList = new ModFileList();
                    FileList.Id = Id;
                    FileUtil.WriteFileText(filePath, JsonUtility.ToJson(FileList));
                }
            }
        }

        public void LoadTexImporter()
        {
            string filePath;
            if (IsLocal)
                filePath = Path.Combine(EditorFolder, "TextureImporter");
            else
                filePath = Path.Combine(ContentFolder, "TextureImporter");
            string jsonTxt = FileUtil.ReadFileText(filePath);
            if (string.IsNullOrEmpty(jsonTxt))
            {
                Importer = new TextureImporterList();
                Importer.Id = Id;
                FileUtil.WriteFileText(filePath, JsonUtility.ToJson(Importer));
            }
            else
            {
                // Uses the same fallback rules as LoadFileList, but for the texture importer file.
                Importer = JsonUtility.FromJson<TextureImporterList>(jsonTxt);
                if (Importer == null)
                {
                    Importer = new TextureImporterList();
                    Importer.Id = Id;
                    FileUtil.WriteFileText(filePath, JsonUtility.ToJson(Importer));
                }
            }
        }

        public void SaveConfig()
        {
            SaveFileList();
            SaveTexImporter();
        }
        public void SaveFileList()
        {
            if (FileList == null)
            {
                // With nothing loaded yet, this loads instead of saving. That writes a default
                // file only when the existing one is empty or unreadable.
                LoadFileList();
            }
            else
            {
                // Saving always targets the editor folder, even for a list that was loaded from
                // the content folder. OnSave refreshes the lists from the dictionaries first.
                string filePath = Path.Combine(EditorFolder, "ModFileList");
                FileList.OnSave();
                string jsonTxt = JsonUtility.ToJson(FileList);
                FileUtil.WriteFileText(filePath, jsonTxt);
            }
        }
        public void SaveTexImporter()
        {
            if (Importer == null)
            {
                // Same rule as SaveFileList: with nothing loaded, this loads instead of saving.
                LoadTexImporter();
            }
            else
            {
                string filePath = Path.Combine(EditorFolder, "TextureImporter");                            // Only can save Editor Folder
                string jsonTxt = JsonUtility.ToJson(Importer);
                FileUtil.WriteFileText(filePath, jsonTxt);
            }
        }

    }
}
