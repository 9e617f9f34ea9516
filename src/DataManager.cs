/*
 * Reads, writes, lists, copies and deletes JSON archive files under per-type roots: user data,
 * game data, published mod content and local mod projects. Every path is built the same way, as
 * root folder + `Prefixs[(int)type]` + name + ".json", so `Init` must run before any other method
 * or the prefix lookup fails on a null array. Saving hands an object straight to the LitJson path
 * overload, and loading user or game data reads it back the same way. Mod and mod-project loads
 * read raw text through `FileUtil` and pass it to the global serialize service. For mod data, the
 * mod's `OpenSource` and `Encrypt` settings choose how the text is read or written.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using Custom.Distribution;

/// <summary>
/// 数据管理器
/// 负责存档的存取,注意这个只能处理模拟一组结构的数据
/// </summary>
public class DataManager : Singleton<DataManager>
{
    /// <summary>
    /// 存档后缀
    /// </summary>
    private const string ConfigSuffix = ".json";

    ////存档格式
    /// <summary>
    /// !!!!下标请与DataType顺序保持一致!!!
    /// </summary>
    private string[] Prefixs;
    /// <summary>
    /// 路径Mod/{0}/{1},{0}表示存档路径 {1}Data/...
    /// </summary>
    private const string UserPathFormat = "{0}/Manual/{1}/";

    /// <summary>
    /// 数据容器
    /// </summary>
    public DataBundle mData;

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init()
    {
        // The array is indexed by the enum's integer value, so it holds exactly the four
        // `DataType` entries set below. User and Game get a folder prefix; mod types get none
        // because their roots are already mod-specific folders.
        Prefixs = new string[4];
        Prefixs[(int)DataType.User] = DataType.User.ToString() + "/";
        Prefixs[(int)DataType.Game] = DataType.Game.ToString() + "/";
        Prefixs[(int)DataType.Mod] = string.Empty;
        Prefixs[(int)DataType.ModProject] = string.Empty;
    }

    #region Save
    /// <summary>
    /// 存储数据
    /// </summary>
    /// <param name="name">存档名称</param>
    /// <param name="data">数据值</param>
    /// <param name="type">存档类型</param>
    /// <param name="path">路径为编辑模式</param>
    public void Save(string name, object data, DataType type = DataType.User, string path = null, ulong modID = 0, bool forceDefaultEncrpt = false)
    {
        #region 路径
        if (path != null)
        {
            // When given, `path` is a format string and the name fills `{0}`. For example,
            // "Save0/{0}" with name "Slot1" gives "Save0/Slot1".
            name = string.Format(path, name);
        }
        // A non-zero mod id adds a folder level for every type. For example, id 42 turns
        // "Save0/Slot1" into "42/Save0/Slot1".
        if (modID != 0)
            name = modID.ToString() + '/' + name;
        // With type User this yields "User/42/Save0/Slot1.json", which is then appended to the
        // matching root directory. A `DataType.Mod` save matches none of the branches below, so
        // nothing is written for it.
        string p = Prefixs[(int)type] + name + ConfigSuffix;
        if (type == DataType.User)
        {
            // User saves pass false as the third argument, while Game saves pass true.
            // `LoadUserData` and `Load` must read back with the matching flag.
            LitJson.JsonMapper.ToJson(FileUtil.UserDataDir + p, data, false, false, null);
        }
        else if (type == DataType.Game)
        {
            LitJson.JsonMapper.ToJson(FileUtil.GameDataDir + p, data, true, false, null);
        }
        else if (type == DataType.ModProject)
        {
            // The branch order sets the priority: `OpenSource` wins over `Encrypt`, and
            // `forceDefaultEncrpt` skips both so the default third-argument value true is used
            // with no password.
            ModInfo mMod = ModManager.GetModInfo(modID);
            if (mMod != null && !forceDefaultEncrpt && mMod.MainInfo.OpenSource)
            {
                LitJson.JsonMapper.ToJson(FileUtil.ModProjectDir + p, data, false, false, null);
            }
            else if (mMod != null && !forceDefaultEncrpt && mMod.MainInfo.Encrypt)
            {
                LitJson.JsonMapper.ToJson(FileUtil.ModProjectDir + p, data, true, false, mMod.MainInfo.Password); ;
            }
            else
            {
                LitJson.JsonMapper.ToJson(FileUtil.ModProjectDir + p, data, true, false, null);
            }
        }
            #endregion
        }

    #endregion
   
    #region Load

    /// <summary>
    /// 加载用户数据(内置存储字符)
    /// </summary>
    /// <typeparam name="T">具体对象</typeparam>
    /// <returns> 反序列化文本返回对象</returns>
    public T LoadUserData<T>(string name,bool decrypt)
    {
        // Unlike `Load`, this takes no format path and no archive-version check; the caller picks
        // the read flag directly.
        string path = Prefixs[(int)DataType.User] + name + ConfigSuffix;
        if (decrypt)
        {
            T readText = LitJson.JsonMapper.ToObject<T>(FileUtil.UserDataDir + path, true);
            return readText;
        }
        else
        {
            T readText = LitJson.JsonMapper.ToObject<T>(FileUtil.UserDataDir + path, false);
            return readText;
        }
    }

    /// <summary>
    /// 加载数据
    /// </summary>
    /// <typeparam name="T">具体对象</typeparam>
    /// <param name="name">存档名字</param>
    /// <param name="type">存档类型</param>
    /// <param name="path">编辑器模式 传入该参数 则所有前缀和后缀失效</param>
    /// <returns> 反序列化文本返回对象</returns>
    public T Load<T>(string name, DataType type = DataType.User, string path = null, ulong modID = 0, bool forceDefaultEncrpt = false)
    {
        #region 路径
        if (path != null)
        {
            name = string.Format(path, name);
        }
        // `Prefixs` is empty for Mod and ModProject, so for those types `p` is just the name plus
        // ".json" before the mod folder is put in front.
        string p = Prefixs[(int)type] + name + ConfigSuffix;
        //用于加载mod
        string text = null;
        // 判断存档类型 并加载
        if (type == DataType.User)
        {
            //临时兼容代码
            if (GlobalManager.CurrentArchiveVersion < 3041)//3.04版本更改了序列化方法
            {
                // User archives whose version is below the threshold are read with flag true;
                // newer ones are read with false, the flag that `Save` writes user data with.
                T readText = LitJson.JsonMapper.ToObject<T>(FileUtil.UserDataDir + p, true);
                return readText;
            }
            else
            {
                 T readText = LitJson.JsonMapper.ToObject<T>(FileUtil.UserDataDir + p, false);
                return readText;
            }
            
        }
        else if (type == DataType.Game)
        {
            T readText = LitJson.JsonMapper.ToObject<T>(FileUtil.GameDataDir + p, true);
            return readText;
        }
        else if (type == DataType.Mod)
        {
            ModInfo mMod = ModManager.GetModInfo(modID);
            // Published mod content is read from the mod's content folder with a '/' inserted
            // between folder and file name.
            p = mMod.ContentFolder + '/' + p;
            if (mMod != null && !forceDefaultEncrpt && mMod.MainInfo.OpenSource)
            {
                 // The three reads differ only in the flag and password given to `ReadFileText`:
                 // open-source mods use false, encrypted mods use true plus their password, and
                 // everything else uses true alone.
                 text = FileUtil.ReadFileText(p,false);
            }
            else if (mMod != null && !forceDefaultEncrpt && mMod.MainInfo.Encrypt)
            {
                text = FileUtil.ReadFileText(p, true, mMod.MainInfo.Password);
            }
            else
            {
                text = FileUtil.ReadFileText(p, true);
            }
        }
        else
        {
            ModInfo mMod = ModManager.GetModInfo(modID);
            // Project files are read from the editor folder joined directly to `p`, with no
            // separator added here.
            p = mMod.EditorFolder + p;
            if (mMod != null && !forceDefaultEncrpt && mMod.MainInfo!=null && mMod.MainInfo.OpenSource)
            {
                text = FileUtil.ReadFileText(p, false);
            }
            else if (mMod != null && !forceDefaultEncrpt && mMod.MainInfo != null && mMod.MainInfo.Encrypt)
            {
                text = FileUtil.ReadFileText(p, true, mMod.MainInfo.Password);
            }
            else
            {
                text = FileUtil.ReadFileText(p, true);
            }
        }
     

        //解密文本
        if (text != null)
        {
            var deText = default(T);
            // Only the Mod and ModProject branches reach this point, since User and Game return
            // earlier. Their text goes through the global serialize service rather than LitJson.
            deText = GlobalManager.Instance.mServices.mSerializeService.Deserialize<T>(text);
            return deText;
        }
        else
        {
            // A null text from `ReadFileText` yields `default(T)`, for example null for reference
            // types.
            return default(T);
        }
        #endregion
    }

    #endregion

    #region Delete
    /// <summary>
    /// 删除该存档
    /// </summary>
    /// <param name="name">存档名称</param>
    /// <param name="type">存档类型</param>
    public void DeleteData(string name, DataType type = DataType.User, ulong modID = 0)
    {
        // Deletion only acts on User files and on local mod projects found in `LocalModDict`; Game
        // and Mod requests return without touching disk.
        if (type == DataType.User)
        {
            string p = FileUtil.UserDataDir + Prefixs[(int)type] + name + ConfigSuffix;
            FileUtil.DeleteFile(p);
        }
        else if (type == DataType.Game)
        {
            return;
        }
        else if (type == DataType.Mod)
        {
            return;
        }
        else
        {
            // An unknown mod id is silently ignored.
            if (ModManager.LocalModDict.TryGetValue(modID, out var mod))
            {
                string p = mod.EditorFolder + Prefixs[(int)type] + name + ConfigSuffix;
                FileUtil.DeleteFile(p);
            }
        }
    }

    /// <summary>
    /// 删除该文件夹
    /// </summary>
    /// <param name="dir">文件夹名字</param>
    /// <param name="type">存档类型</param>
    /// <param name="pathRoot">路径为编辑模式(若已经设置编辑器路径，则不需要在设置</param>
    public void DeleteDir(string dir, DataType type = DataType.User, string pathRoot = null, ulong modID = 0)
    {
        //处理编辑器路径
        if (pathRoot != null)
        {
            // Works like `Save`'s `path` argument, but here the folder name fills `{0}`. No
            // ".json" suffix is added because this targets a directory.
            dir = string.Format(pathRoot, dir);
        }
        if (type == DataType.User)
        {
            string p = FileUtil.UserDataDir + Prefixs[(int)type] + dir;
            FileUtil.DeleteDir(p);
        }
        else if (type == DataType.Game)
        {
            return;
        }
        else if (type == DataType.Mod)
        {
            return;
        }
        else
        {
            if (ModManager.LocalModDict.TryGetValue(modID, out var mod))
            {
                string p = mod.EditorFolder + Prefixs[(int)type] + dir;
                FileUtil.DeleteDir(p);
            }
        }
    }
    #endregion

    #region Copy
    public void CopyDir(string srcDir, string targetDir, DataType type)
    {
        // Both folders are resolved under the user root with the type's prefix, whatever the type.
        // The copy therefore always stays inside user data.
        srcDir = FileUtil.UserDataDir + Prefixs[(int)type] + srcDir;
        targetDir = FileUtil.UserDataDir + Prefixs[(int)type] + targetDir;
        srcDir = Path.GetFullPath(srcDir);
        targetDir = Path.GetFullPath(targetDir);

        //创建目录结构
        List<string> pathList = new List<string>();
        //获取所有文件列表
        FileUtil.GetFileList(srcDir, ref pathList);
        //统一计量单位
        srcDir = FileUtil.DealFilePathSlash(srcDir);
        // The trailing-slash checks below look for '/', so they rely on this normalization of
        // separators.
        targetDir = FileUtil.DealFilePathSlash(targetDir);

        //保证最后存在一个路径分隔符,用于后面判断
        if (!srcDir.EndsWith("/"))
        {
            srcDir += "/";
        }
        if (!targetDir.EndsWith("/"))
        {
            targetDir += "/";
        }
        foreach (string file in pathList)
        {
            // Removing the source prefix leaves the relative path. For example,
            // "/root/User/Save0/Role/a.json" with source "/root/User/Save0/" and target
            // "/root/User/Save1/" becomes "/root/User/Save1/Role/a.json". Nested folders are
            // created first, and existing files are overwritten.
            string targetFileFullPath = targetDir + file.Replace(srcDir, "");
            string directoryName = Path.GetDirectoryName(targetFileFullPath);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            File.Copy(file, targetFileFullPath, true);
        }
    }
    #endregion
    
    #region Exists
    /// <summary>
    /// 指定下标的存档是否存在
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public bool IsSaveDataExists(int index)
    {
        // An index of 3 checks for the directory UserDataDir + "User/Save3".
        string fileName = string.Format("Save{0}", index);
        string dirPath = FileUtil.UserDataDir + Prefixs[(int)DataType.User] + fileName;
        return FileUtil.IsDirectoryExists(dirPath,true);
    }

    #endregion

    #region GetAll
    /// <summary>
    ///  得到路径下的所有文件名称
    /// </summary>
    /// <param name="result">返回</param>
    /// <param name="dir">文件夹</param>
    /// <param name="type">存档类型</param>
    public void GetAllDirName(ref List<string> result, string dir = "", DataType type = DataType.User, int index = -1, ulong modID = 0)
    {
        //用于自定义类型路径Mod/Mod0/
        if (index != -1)
        {
            // A non-negative index puts the folder under a manual path. For example, index 2 with
            // dir "Role" becomes "2/Manual/Role/".
            dir = string.Format(UserPathFormat, index, dir);
        }
        DirectoryInfo[] paths = null;
        if (type == DataType.User)
        {
            string p = FileUtil.UserDataDir + Prefixs[(int)type] + dir;
            paths = FileUtil.GetDirectories(p);
        }
        else if (type == DataType.Game)
        {
            string p = FileUtil.GameDataDir + Prefixs[(int)type] + dir;
            paths = FileUtil.GetDirectories(p);
        }
        else if (type == DataType.Mod)
        {
            //使用Workshop模式
            if (ModManager.UGCModPageCacheDict.TryGetValue(modID, out ModInfo mMod))
            {
                // Mod folders are looked up in the workshop page cache, not `LocalModDict`; if the
                // id is missing, `paths` stays null and nothing is added.
                string p = mMod.ContentFolder + '/' + dir;
                paths = FileUtil.GetDirectories(p);
            }
        }
        else
        {
            // Project folders are found under ModProjectDir/modId/, not under the mod's editor
            // folder that the other project methods use.
            string p = FileUtil.ModProjectDir + modID.ToString() + '/'+ dir;
            paths = FileUtil.GetDirectories(p);
        }

        if (paths != null)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                // Only the last folder name is added, not a full path. New names are appended to
                // whatever the caller's list already holds.
                result.Add(paths[i].Name);
            }
        }
    }

    /// <summary>
    /// 得到路径下的所有文件名称
    /// </summary>
    /// <param name="result">返回</param>
    /// <param name="dir">查找目录 </param>
    /// <param name="type">存档类型</param>
    public void GetAllFileName(ref List<string> result, string dir, DataType type, int index = -1, ulong modID = 0)
    {
        //用于自定义类型路径Mod/Mod0/
        if (index != -1)
        {
            dir = string.Format(UserPathFormat, index.ToString(), dir);
        }

        if (type == DataType.User)
        {
            string p = FileUtil.UserDataDir + Prefixs[(int)type] + dir;
            FileUtil.GetFileList(p, ref result, ConfigSuffix);
        }
        else if (type == DataType.Game)
        {
            string p = FileUtil.GameDataDir + Prefixs[(int)type] + dir;
            FileUtil.GetFileList(p, ref result, ConfigSuffix);
        }
        else if (type == DataType.Mod)
        {
            //使用Workshop模式
            if (ModManager.UGCModPageCacheDict.TryGetValue(modID,out ModInfo mMod))
            {
                // Both mod branches check that the folder exists before listing it, so a missing
                // folder adds nothing instead of reaching `GetFileList`.
                string p = mMod.ContentFolder + '/' + Prefixs[(int)type] + dir;
                if (FileUtil.IsDirectoryExists(p))
                {
                    FileUtil.GetFileList(p, ref result, ConfigSuffix);
                }
             
            }
          
        }
        else
        {
            if (ModManager.LocalModDict.TryGetValue(modID, out var mod))
            {
                string p = mod.EditorFolder + Prefixs[(int)type] + dir;
                if (FileUtil.IsDirectoryExists(p))
                {
                    FileUtil.GetFileList(p, ref result, ConfigSuffix);
                }
           
            }
        }
     
        //删除.json后缀
        StringBuilder sb = new StringBuilder();
        // This pass rewrites every entry in `result`, including ones the caller added before this
        // call. For example, "a/b/Item.json" becomes "Item". `Replace` removes ".json" and
        // ".bytes" anywhere in the string, not only at the end.
        for (int i = 0; i < result.Count; i++)
        {
            sb.Clear();
            sb.Append(result[i]);
            sb.Replace(ConfigSuffix, string.Empty);
            sb.Replace(".bytes", string.Empty);
            string[] temp = sb.ToString().Split('/');
            result[i] = temp[temp.Length - 1];
        }
    }
    #endregion


    public bool GameDataPrettyPrint = true;
}
