/*
 * Provides static file helpers for a Unity game: cached directory paths, plain and DES-encrypted
 * text files, copying, moving, deleting and recursive file listing. Each path property builds its
 * value once from Unity's data or streaming-assets path, and most also create the folder the first
 * time they are read. Init reads them all so this happens up front. WriteFileText and ReadFileText
 * are the single route for text, so a file must be read with the same encrypt flag and key it was
 * written with. The GetFileList overloads all end in the DirectoryInfo version, and CopyDir and
 * CopyDirInCacheDir pass its forward-slash paths to the private list-based CopyFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

public class FileUtil
{
    /// <summary>
    /// Reads every cached path property once so the strings get built. For CacheDir, GameDataDir
    /// and UserDataDir this also creates the folders. The values stored in t1 are thrown away.
    /// </summary>
    public static void Init()
    {
        string t1 = CacheDir;
        t1 = FileListPath;
        t1 = StreamingAssetsPath;
        t1 = GameDataDir;
        t1 = UserDataDir;
        t1 = GameDataUserCacheDir;
        t1 = GameDataDirEditor;
    }
    static string fileListPath = null;
    /// <summary>
    /// Built once from the streaming-assets path; the file sits in a .Config subfolder there.
    /// </summary>
    public static string FileListPath
    {
        get
        {
            if (fileListPath == null)
            {
                fileListPath = UnityEngine.Application.streamingAssetsPath + "/.Config/filelistinfoE.json";
            }
            return fileListPath;
        }
    }
    /// <summary>
    /// Deletes the whole folder holding the list file, along with everything else in it, before
    /// writing, so the new list is the only file left there. No key is passed, so the text is
    /// encrypted with the fallback key.
    /// </summary>
    public static void WriteFileList(string text)
    {
        UnityEngine.Debug.Log("WriteFileList Encrypt");
        DeleteDir(Path.GetDirectoryName(FileListPath));
        WriteFileText(FileListPath, text, true);
    }
    /// <summary>
    /// Decrypts with the fallback key, matching WriteFileList; returns null when the file is
    /// missing.
    /// </summary>
    public static string ReadFileList()
    {
        return ReadFileText(FileListPath,true);
    }

    static string mCacheDir = null;
    /// <summary>
    /// 缓存目录
    /// </summary>
    public static string CacheDir
    {
        // Takes the folder above dataPath and adds Cache/, so dataPath "C:/Game/Game_Data" gives
        // "C:/Game/Cache/". If GetParentDir returns null, concatenation treats null as empty and
        // the result is the relative "Cache/". The folder is created on first access only.
        get
        {
            if (mCacheDir == null)
            {
                mCacheDir = GetParentDir(UnityEngine.Application.dataPath);
                mCacheDir += "Cache/";
                CreateDir(mCacheDir);
            }
            return mCacheDir;
        }
    }


    static string mStreamingAssetsPath = null;
    /// <summary>
    /// 游戏安装目录中的StreamingAssets
    /// </summary>
    public static string StreamingAssetsPath
    {
        // Adds a trailing slash so callers can append file names directly.
        get
        {
            if (mStreamingAssetsPath == null)
            {
                mStreamingAssetsPath = UnityEngine.Application.streamingAssetsPath + "/";
            }
            return mStreamingAssetsPath;
        }
    }

    /// <summary>
    /// Fallback 8-byte DES key, used by Encrypt and Decrypt whenever no valid key string is given;
    /// the same bytes also serve as the IV. It is a public mutable array, so changing its contents
    /// changes every later call and makes files written earlier unreadable.
    /// </summary>
    public static byte[] EncryptKey = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
    /// <summary>
    /// Runs the bytes through DES with the provider's defaults (CBC with PKCS7 padding), using the
    /// key as both key and IV. Output grows to the next multiple of 8: 13 bytes give 16, and 16
    /// bytes give 24. A null array throws.
    /// </summary>
    public static byte[] Encrypt(byte[] bytes, string keyStr)
    {
        byte[] result;
        using (DESCryptoServiceProvider provider = new DESCryptoServiceProvider())
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] KEY_64;
                // The check counts characters, while DES needs exactly 8 key bytes; a key whose
                // Encoding.Default bytes are not 8 long makes CreateEncryptor throw.
                if (string.IsNullOrEmpty(keyStr) || (keyStr.Length != 8))
                {
                    KEY_64 = EncryptKey;
                }
                else
                {
                    KEY_64 = StringToByte(keyStr);
                }
                using (CryptoStream cstream = new CryptoStream(ms, provider.CreateEncryptor(KEY_64, KEY_64), CryptoStreamMode.Write))
                {
                    cstream.Write(bytes, 0, bytes.Length);
                    // Writes the final padded block. The stream is read only after this, because
                    // until then the last block is still held inside the CryptoStream.
                    cstream.FlushFinalBlock();
                    result = ms.ToArray();
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Mirrors Encrypt with the same key rule, so data must be decrypted with the key string it was
    /// encrypted with. A wrong key or damaged data can make FlushFinalBlock throw a
    /// CryptographicException when the padding does not check out.
    /// </summary>
    public static byte[] Decrypt(byte[] bytes, string keyStr)
    {
        byte[] result;
        using (DESCryptoServiceProvider provider = new DESCryptoServiceProvider())
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] KEY_64;
                if (string.IsNullOrEmpty(keyStr) || (keyStr.Length != 8))
                {
                    KEY_64 = EncryptKey;
                }
                else
                {
                    KEY_64 = StringToByte(keyStr);
                }
                using (CryptoStream cstream = new CryptoStream(ms, provider.CreateDecryptor(KEY_64, KEY_64), CryptoStreamMode.Write))
                {
                    cstream.Write(bytes, 0, bytes.Length);
                    cstream.FlushFinalBlock();
                    result = ms.ToArray();
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Rewrites a plain text file as an encrypted one using the fallback key; a missing source is
    /// ignored. The whole text is read before writing, so source and destination may be the same
    /// path.
    /// </summary>
    public static void EncryptFile(string SrcPath, string DstPath)
    {
        if (!File.Exists(SrcPath)) return;
        string filecontent = FileUtil.ReadFileText(SrcPath, false);
        FileUtil.WriteFileText(DstPath, filecontent, true);
    }
    /// <summary>
    /// Uses Encoding.Default, the same as StringToByte, so decrypted text and key strings only
    /// round-trip under one runtime's default encoding.
    /// </summary>
    public static string ByteToString(byte[] bytes)
    {
        return Encoding.Default.GetString(bytes);
    }
    public static byte[] StringToByte(string str)
    {
        return Encoding.Default.GetBytes(str);
    }

    /// <summary>
    /// Read once; WriteFileText refuses any directory that contains one of these characters.
    /// </summary>
    public static char[] InvalidPathChars = Path.GetInvalidPathChars();
    #region 文本文件
    /// <summary>
    /// Writes nothing when the path is empty or has no parent folder (GetParentDir returns null for
    /// "a.txt"). All failures are logged rather than thrown, so callers cannot tell that a write
    /// failed. Plain text is written as UTF-16 (Encoding.Unicode); encrypted text is
    /// Encoding.Default bytes passed through Encrypt with the given key.
    /// </summary>
    public static void WriteFileText(string filePath, string text ,bool encrypt = false,string key = null )
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            string dir = GetParentDir(filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                #region
                // Only the directory part is checked; invalid characters in the file name reach
                // the write call and fail there.
                foreach (char invalidchar in InvalidPathChars)
                {
                    if(dir.Contains(invalidchar))
                    {
                        // Whitespace characters print invisibly, so only their hex code is logged.
                        if(char.IsWhiteSpace(invalidchar))
                        {
                            UnityEngine.Debug.LogErrorFormat("path contains invalid char:{0:X4}", (int)invalidchar);
                        }
                        else
                        {
                            UnityEngine.Debug.LogErrorFormat("path contains invalid char:{0:c},{1:X4}", invalidchar, (int)invalidchar);
                        }
                        // Stops at the first invalid character found; no folder is created and
                        // nothing is written.
                        return;
                    }
                }
                if (!Directory.Exists(dir))
                {
                    // A failed create is logged and the write still runs, which then fails and
                    // logs as well.
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.LogError(ex.Message);
                    }
                }

                if (encrypt)
                {
                    try
                    {
                        File.WriteAllBytes(filePath, FileUtil.Encrypt( StringToByte(text),key));
                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.LogError(ex.Message);
                    }


                }
                else
                {
                    try
                    {
                        File.WriteAllText(filePath, text, Encoding.Unicode);
                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.LogError(ex.Message);
                    }
                }
                #endregion
            }
        }
    }
    /// <summary>
    /// Returns null for a missing file. Unlike the writer, it does not catch read or decrypt
    /// errors, so they reach the caller. The plain branch relies on File.ReadAllText detecting the
    /// UTF-16 byte order mark that the plain writer puts out.
    /// </summary>
    public static string ReadFileText(string filePath ,bool encrypt = false,string key = null )
    {
        if (File.Exists(filePath))
        {
            if (encrypt)
            {
                var fileData = File.ReadAllBytes(filePath);
                return ByteToString(FileUtil.Decrypt(fileData, key));
            }
            else
                return File.ReadAllText(filePath);
        }
        else
        {
            return null;
        }
    }

    #endregion

    /// <summary>
    /// 移动指定文件到新目录
    /// </summary>
    /// <param name="SrcDir"></param>
    /// <param name="DstDir"></param>
    /// <param name="FileName"></param>
    public static void MoveFile(string SrcDir, string DstDir, string FileName)
    {
        string SrcFilePath = Path.Combine(SrcDir, FileName);
        string DstFilePath = Path.Combine(DstDir, FileName);
        // A missing source is a silent no-op. Exceptions from the delete, create or move are not
        // caught.
        if (!File.Exists(SrcFilePath)) return;
        // File.Move does not overwrite, so an existing destination file is removed first.
        if (File.Exists(DstFilePath)) File.Delete(DstFilePath);
        CreateDir(DstDir);
        File.Move(SrcFilePath, DstFilePath);
    }
    /// <summary>
    /// 复制指定文件到新目录
    /// </summary>
    /// <param name="srcPath">原路径</param>
    /// <param name="targetPath">目标路径</param>
    public static void CopyFile(string srcPath, string targetPath)
    {
        // Creates the target folder if needed and overwrites an existing target; any failure is
        // only logged.
        try
        {
            string dirPath = Path.GetDirectoryName(targetPath);
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            File.Copy(srcPath, targetPath, true);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Custom.FileUtil.CopyFile:" + ex.Message);
        }
    }
    /// <summary>
    /// 复制文件
    /// </summary>
    /// <param name="fileList">源文件列表</param>
    /// <param name="srcDir">源路径</param>
    /// <param name="destDir">目标路径</param>
    private static void CopyFile(List<string> fileList, string srcDir, string destDir)
    {
        // Normalizes slashes to match the forward-slash paths from GetFileList, which lets the
        // Replace below find the source prefix.
        srcDir = DealFilePathSlash(srcDir);
        destDir = DealFilePathSlash(destDir);
        // With a trailing slash on srcDir, stripping it leaves a relative path with no leading
        // slash.
        if (!srcDir.EndsWith("/"))
        {
            srcDir += "/";
        }
        if (!destDir.EndsWith("/"))
        {
            destDir += "/";
        }
        foreach (string str in fileList)
        {
            try
            {
                // Example: srcDir "C:/a/src/", file "C:/a/src/x/y.txt" and destDir "C:/b/" give
                // "C:/b/x/y.txt". Replace removes every occurrence of srcDir in the path, not only
                // the leading one.
                string path = destDir + str.Replace(srcDir, "");
                string dirPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                File.Copy(str, path, true);
            }
            catch (Exception ex)
            {
                // Each failing file is logged and the loop carries on with the rest.
                UnityEngine.Debug.LogException(ex);
            }
        }
    }
    /// <summary>
    /// 复制文件同时更改文件名
    /// </summary>
    /// <param name="srcPath"></param>
    /// <param name="targetPath"></param>
    /// <param name="newName"></param>
    public static void CopyFileAndRename(string srcPath, string targetPath, string newName)
    {
        // Copies under the original name, then renames the copy inside the target folder. If
        // newName already exists there, File.Move throws, the error is logged and the copy stays
        // at targetPath.
        try
        {
            CopyFile(srcPath, targetPath);
            string dirPath = Path.GetDirectoryName(targetPath);
            newName = dirPath + "/" + newName;
            File.Move(targetPath, newName);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("CommandBuild.CopyFileAndRename:" + ex.Message);
        }
    }
    /// <summary>
    /// 复制目录
    /// </summary>
    /// <param name="srcDir">源目录</param>
    /// <param name="destDir">目标目录</param>
    public static void CopyDir(string srcDir, string destDir)
    {
        try
        {
            // GetFullPath makes both paths absolute. On Windows it yields backslashes, which the
            // private CopyFile turns back into forward slashes so they match the listed files.
            srcDir = Path.GetFullPath(srcDir);
            destDir = Path.GetFullPath(destDir);
            List<string> fileList = new List<string>();
            // Lists every file with no filters. Subfolders whose names start with a dot are
            // skipped and so not copied. A missing source only logs inside GetFileList and copies
            // nothing.
            GetFileList(new DirectoryInfo(srcDir), ref fileList, null, null);
            CopyFile(fileList, srcDir, destDir);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }
    }
    /// <summary>
    /// 复制游戏存储目录下的文件夹
    /// </summary>
    /// <param name="srcDir">源目录</param>
    /// <param name="destDir">目标目录</param>
    public static void CopyDirInCacheDir(string srcDir, string destDir)
    {
        try
        {
            // Both names are relative to CacheDir, which already ends with a slash, so they are
            // simply appended.
            srcDir = CacheDir + srcDir;
            destDir = CacheDir + destDir;
            List<string> fileList = new List<string>();
            GetFileList(new DirectoryInfo(srcDir), ref fileList, null, null);
            CopyFile(fileList, srcDir, destDir);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
        }
    }

    public static void DeleteFile(string filePath)
    {
        //如果文件存在则删除
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    /// <summary>
    /// 获取目录下所有文件列表
    /// </summary>
    /// <param name="dir">目录路径</param>
    /// <param name="fileList">包含文件路径的列表</param>
    /// <param name="fileType">文件类型</param>
    /// <param name="ignoreFileType">忽略文件类型</param>
    public static void GetFileList(string dir, ref List<string> fileList, string fileType = null, string ignoreFileType = null)
    {
        // Wraps the single type and ignore strings in lists; null or empty means no filter.
        DirectoryInfo info = new DirectoryInfo(dir);
        List<string> fileTypeList = new List<string>();
        if (!string.IsNullOrEmpty(fileType))
            fileTypeList.Add(fileType);
        List<string> ignoreFileTypeList = new List<string>();
        if (!string.IsNullOrEmpty(ignoreFileType))
            ignoreFileTypeList.Add(ignoreFileType);
        GetFileList(info, ref fileList, fileTypeList,ignoreFileTypeList);
    }
    
    /// <summary>
    /// fileTypeList must not be null here, because it is copied into a new list. A null ignore
    /// array means nothing is ignored.
    /// </summary>
    public static void GetFileList(string dir, ref List<string> fileList, string[] fileTypeList, string[] ignoreFileTypeList = null)
    {
        DirectoryInfo info = new DirectoryInfo(dir);
        if (ignoreFileTypeList == null)
        {
            GetFileList(info, ref fileList, new List<string>(fileTypeList), null);
        }
        else
        {
            GetFileList(info, ref fileList, new List<string>(fileTypeList), new List<string>(ignoreFileTypeList));
        }
    }
    public static void GetFileList(string dir, ref List<string> fileList, List<string> fileTypeList, List<string> ignoreFileTypeList = null)
    {
        DirectoryInfo info = new DirectoryInfo(dir);
        GetFileList(info, ref fileList, fileTypeList,ignoreFileTypeList);
    }

    /// <summary>
    /// Appends to fileList rather than replacing it, so repeated calls add up. A null directory
    /// does nothing; a missing one logs an error and leaves the list unchanged.
    /// </summary>
    public static void GetFileList(DirectoryInfo info, ref List<string> fileList,List<string> fileTypeList ,List<string> ignoreFileTypeList)
    {
        if (info == null) return;
        if (!info.Exists)
        {
            string msg = string.Format("Custom.FileUtil.GetFileList:获取文件列表失败，目录{0}不存在", info.FullName);
            UnityEngine.Debug.LogError(msg);
            return;
        }

        // Subfolders whose names start with a dot (such as .git) are skipped, but dot-named files
        // in a visited folder are still listed.
        var dirs = info.GetDirectories().Where(t => !t.Name.StartsWith("."));

        var files = info.GetFiles();
        foreach (System.IO.FileInfo file in files)
        {
            // Paths are reported with forward slashes, which the suffix checks below and callers
            // such as the list-based CopyFile rely on.
            string fPath = file.FullName.Replace("\\", "/");

            // This is a suffix match on the full path, so ".meta" excludes "a.png.meta". Ignoring
            // wins over the type filter.
            if (ignoreFileTypeList != null && ignoreFileTypeList.Count > 0)
            {
                bool ignored = false;
                foreach (string ignoreFileType in ignoreFileTypeList)
                {
                    if (!string.IsNullOrEmpty(ignoreFileType))
                    {
                        if(fPath.EndsWith(ignoreFileType))
                        {
                            ignored = true;
                            break;
                        }
                    }
                }
                if (ignored)
                {
                    continue;       //忽略掉这些文件
                }
            }

            // With no type filter, every remaining file is added.
            if (fileTypeList == null || fileTypeList.Count == 0)
            {
                fileList.Add(fPath);
            }
            else
            {
                // Each matching entry adds the file again. A file that matches two entries (".png"
                // and "png") appears twice, and an empty entry adds every file once more.
                foreach (string fileType in fileTypeList)
                {
                    if (!string.IsNullOrEmpty(fileType))
                    {
                        //检查文件类型是否符合
                        if (fPath.EndsWith(fileType))
                        {
                            fileList.Add(fPath);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        fileList.Add(fPath);
                    }
                }
            }
        }
        // Recurses after the files, so each folder's files come before those of its subfolders.
        foreach (DirectoryInfo d in dirs)
        {
            GetFileList(d, ref fileList, fileTypeList, ignoreFileTypeList);
        }
    }

    /// <summary>
    /// 获取全路径列表（支持通配符）
    /// </summary>
    /// <param name="dir"></param>
    /// <param name="fileList"></param>
    /// <param name="fileTypeList"></param>
    /// <param name="ignoreFileTypeList"></param>
    public static void GetFileListWithWildcard(string dir, ref List<string> fileList, List<string> fileTypeList, List<string> ignoreFileTypeList)
    {
        //dir 为B/A/*.cs
        //dir 为*/A/*.cs

        int starIndex = dir.IndexOf("*");
        // Without a star, the path is listed as a plain directory.
        if(starIndex < 0)
        {
            GetFileList(dir, ref fileList, fileTypeList, ignoreFileTypeList);
            return;
        }

        // The star index was taken before normalizing and is still valid, because swapping one
        // character for another keeps the length.
        dir = FileUtil.DealFilePathSlash(dir);
        string firstPath = dir.Substring(0, starIndex);
        string parentDir = firstPath;
        string lastPath = dir.Substring(starIndex + 1);
        if (!parentDir.EndsWith("/"))
        {
            parentDir = FileUtil.GetParentDir(parentDir);
        }

        if (Directory.Exists(parentDir))            //父目录存在 B/
        {
            List<string> temp = new List<string>();
            // Lists the whole parent folder recursively with the type filters, then narrows the
            // result below.
            GetFileList(parentDir, ref temp, fileTypeList, ignoreFileTypeList);
            // With nothing after the star, the caller's list is replaced by the new one, dropping
            // what it held; otherwise matches are appended.
            if (string.IsNullOrEmpty(lastPath))
            {
                fileList = temp;
            }
            else
            {
                foreach (var t in temp)
                {
                    // Both parts are matched as substrings anywhere in the full path, not as a
                    // prefix and suffix in order.
                    if (t.Contains(firstPath) && t.Contains(lastPath))
                    {
                        fileList.Add(t);
                    }
                }
            }
        }
        else
        {
            // A missing parent only logs; fileList is left unchanged.
            string msg = string.Format("Custom.FileUtil.GetFileListWithWildcard:通配符路径{0}异常", dir);
            UnityEngine.Debug.LogError(msg);
        }
    }

    #region 获取相对路径列表
    /// <summary>
    /// 获取相对路径列表
    /// </summary>
    /// <param name="fullDirPath"></param>
    /// <param name="fileList">返回文件单元列表</param>
    /// <param name="ignoreFileType">不需要遍历的文件类型</param>
    public static void GetRelativeFileList(string fullDirPath, ref List<FileUnit> fileList, string ignoreFileType)
    {
        // Starts with an empty relative path so top-level files get bare names.
        GetRelativeFileList(fullDirPath, "", ref fileList, ignoreFileType);
    }

    /// <summary>
    /// 获取相对路径列表
    /// </summary>
    /// <param name="fullDirPath"></param>
    /// <param name="relativePath"></param>
    /// <param name="fileList">返回文件单元列表</param>
    /// <param name="ignoreFileType">不需要遍历的文件类型</param>
    public static void GetRelativeFileList(string fullDirPath, string relativePath, ref List<FileUnit> fileList, string ignoreFileType)
    {
        // Ignore mode: files whose extension is ignoreFileType are left out.
        GetRelativeFileList(fullDirPath, relativePath, ref fileList, FileSearchMode.Ignore, ignoreFileType);
    }

    /// <summary>
    /// 获取相对路径列表
    /// </summary>
    /// <param name="fullDirPath"></param>
    /// <param name="relativePath"></param>
    /// <param name="fileList">返回文件单元列表</param>
    /// <param name="fileType">需要遍历的文件类型</param>
    public static void GetRelativeFileListWithSpecialFileType(string fullDirPath, string relativePath, ref List<FileUnit> fileList, string fileType)
    {
        // Special mode: only files whose extension is fileType are kept.
        GetRelativeFileList(fullDirPath, relativePath, ref fileList, FileSearchMode.Special, fileType);
    }

    /// <summary>
    /// 获取相对路径列表
    /// </summary>
    /// <param name="fullDirPath"></param>
    /// <param name="relativePath"></param>
    /// <param name="fileList">返回文件单元列表</param>
    public static void GetRelativeFileList(string fullDirPath, string relativePath, ref List<FileUnit> fileList, FileSearchMode mode, string fileType)
    {
        try
        {
            // A leading dot is added because FileInfo.Extension includes it, so "meta" becomes
            // ".meta". The comparison is exact and case-sensitive and sees only the last suffix,
            // so "a.tar.gz" has ".gz".
            if (!string.IsNullOrEmpty(fileType))
            {
                if (fileType[0] != '.')
                {
                    fileType = "." + fileType;
                }
            }
            DirectoryInfo dirInfo = new DirectoryInfo(fullDirPath);
            FileInfo[] files = dirInfo.GetFiles();  
            foreach (FileInfo file in files)
            {
                switch (mode)
                {
                    case FileSearchMode.Ignore:
                        // With a null fileType nothing is skipped, because Extension is never
                        // null; an empty fileType skips files without an extension.
                        if (file.Extension == fileType)
                        {
                            continue;//忽略掉这些文件
                        }
                        break;
                    case FileSearchMode.Special:
                        // With a null fileType every file differs, so nothing is kept.
                        if (file.Extension != fileType)
                        {
                            continue;
                        }
                        break;
                }

                FileUnit fileUnit = new FileUnit();
                fileUnit.name = file.Name;
                fileUnit.fullPath = file.FullName.Replace('\\', '/');

                // Example: walking "C:/d" finds "C:/d/x/y.png" with relativePath "x/y.png" and a
                // fullPath that uses forward slashes.
                if (string.IsNullOrEmpty(relativePath))
                {
                    fileUnit.relativePath = file.Name;
                }
                else
                {
                    fileUnit.relativePath = relativePath + "/" + file.Name;
                }

                fileList.Add(fileUnit);
            }

            // Unlike GetFileList, this walks dot-named subfolders too.
            DirectoryInfo[] dirs = dirInfo.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                string dirRelative = null;
                if (string.IsNullOrEmpty(relativePath))
                {
                    dirRelative = dir.Name;
                }
                else
                {
                    dirRelative = relativePath + "/" + dir.Name;
                }
                GetRelativeFileList(dir.FullName, dirRelative, ref fileList,mode, fileType);
            }
        }
        catch(Exception ex)
        {
            // Each recursive call has its own try, so an error stops only that folder's subtree.
            // An error at the top stops the walk and leaves a partial list.
            UnityEngine.Debug.LogError("Custom.FileUtil.GetRelativeFileList:" + ex.Message);
        }
    }
    #endregion

    /// <summary>
    /// 创建一个目录
    /// </summary>
    public static void CreateDir(string dir)
    {
        // Directory.CreateDirectory also creates missing parent folders; errors are not caught.
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }

    /// <summary>
    /// Turns an absolute path or file URI into a key for comparing paths: the full path, with
    /// trailing separators removed, in upper case. For example, "C:\Game\Data\" becomes
    /// "C:\GAME\DATA". A relative path makes the Uri constructor throw.
    /// </summary>
    public static string NormalizePath(string path)
    {
        return Path.GetFullPath(new Uri(path).LocalPath)
                   .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                   .ToUpperInvariant();
    }
    /// <summary>
    /// 删除目录，包括子目录，删除文件夹及文件夹内的所有文件和子文件夹
    /// </summary>
    /// <param name="target_dir">文件夹路径</param>
    public static void DeleteDir(string target_dir)
    {
        // The bare root "/" is refused outright.
        if (target_dir=="/")
        {
            return;
        }
        if (Directory.Exists(target_dir))
        {
            // Subfolders are deleted one by one first, each logging its own errors, then the
            // folder itself is deleted recursively. Nothing is thrown, and a missing folder is a
            // no-op.
            foreach (string subdir in Directory.GetDirectories(target_dir))
            {
                DeleteDir(subdir);
            }
            try
            {
                Directory.Delete(target_dir,true);
            }
            catch (System.IO.IOException ex)
            {
                UnityEngine.Debug.LogErrorFormat("发生I/O错误：{0}", ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                UnityEngine.Debug.LogErrorFormat("发生权限错误：{0}", ex.Message);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat("发生错误：{0}", ex.Message);
            }
        }
    }
    /// <summary>
    /// 移动整个文件夹到新位置
    /// </summary>
    /// <param name="srcDir"></param>
    /// <param name="dstDir"></param>
    /// <param name="dirName"></param>
    public static void MoveDir(string srcDir, string dstDir, string dirName)
    {
        // Joins dirName to both base paths, so the folder keeps its name under dstDir.
        string srcDirPath = Path.Combine(srcDir, dirName);
        string dstDirPath = Path.Combine(dstDir, dirName);
        MoveDir(srcDirPath, dstDirPath);
    }
    public static void MoveDir(string srcDir, string dstDir)
    {
        //指定目录是否存在
        if (!Directory.Exists(srcDir)) return;
        //创建目标目录
        CreateDir(dstDir);

        //获取指定目录下文件
        DirectoryInfo info = new DirectoryInfo(srcDir);
        // Only the contents move; srcDir itself stays in place, empty if every move succeeds.
        FileInfo[] files = info.GetFiles();
        DirectoryInfo[] subDirs = info.GetDirectories();

        foreach (FileInfo file in files)
        {
            string filePath = Path.Combine(dstDir, file.Name);
            // MoveTo throws if a file of that name already exists in dstDir. Nothing is caught, so
            // a failure leaves a partial move.
            file.MoveTo(filePath);
        }
        foreach (DirectoryInfo subDir in subDirs)
        {
            string subDirPath = Path.Combine(dstDir, subDir.Name);
            // Each subfolder moves as a whole, and the move throws if dstDir already holds one of
            // that name.
            subDir.MoveTo(subDirPath);
        }
    }
    /// <summary>
    /// 文件夹是否存在
    /// </summary>
    /// <param name="dir">文件夹路径</param>
    /// <returns>文件夹是否存在</returns>
    public static bool IsDirectoryExists(string dir, bool isAbsolutePath = false)
    {
        // Relative paths are joined to CacheDir with Path.Combine; isAbsolutePath skips that step.
        string path;
        if (!isAbsolutePath)
            path = Path.Combine(CacheDir, dir);
        else
            path = dir;
        return Directory.Exists(path);
    }

    /// <summary>
    /// 获取父目录 含结尾‘/’
    /// </summary>
    /// <returns>The parent dir.</returns>
    /// <param name="path">Path.</param>
    public static string GetParentDir(string path)
    {
        // Normalizes slashes and drops a trailing one, then cuts at the last slash and keeps it.
        // "C:\a\b.txt" and "C:/a/b.txt/" both give "C:/a/". Returns null when there is no slash
        // after index 0, as in "file.txt" or "/a".
        path = path.Replace("\\", "/");
        if (path.EndsWith("/"))
        {
            path = path.Remove(path.Length - 1);
        }
        //获取路径中 /的下标
        int dirIndex = path.LastIndexOf("/");
        if (dirIndex > 0)
        {
            //获取路径中文件夹的路径
            string fielDir = path.Substring(0, dirIndex) + "/";
            return fielDir;
        }
        return null;
    }

    /// <summary>
    /// 获取指定文件夹下的文件夹数组
    /// </summary>
    /// <param name="dir"></param>
    /// <returns></returns>
    public static DirectoryInfo[] GetDirectories(string dir)
    {
        // A missing folder is created, so the result is an empty array rather than an exception.
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        DirectoryInfo dirInfo = new DirectoryInfo(dir);
        return dirInfo.GetDirectories();
    }

    /// <summary>
    /// 获取文件路径
    /// </summary>
    /// <param name="fileName">带后缀的文件名</param>
    /// <returns>文件完整路径</returns>
    public static string GetFullPath(string fileName)
    {
        // Makes sure the parent folder exists but does not create the file; the path is returned
        // either way.
        string fullPath = CacheDir + fileName;
        if (!File.Exists(fullPath))
        {
            string dir = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
        return fullPath;
    }

    public static string DealFilePathSlash(string filePath)
    {
        // Only swaps backslashes for forward slashes; a null path throws.
        return filePath.Replace("\\", "/");
    }

    /// <summary>
    /// 获取不带后缀的文件路径
    /// </summary>
    public static string GetFileNameWithoutExtension(string filePath)
    {
        // Keeps the folder and drops the extension, so "C:\a\b.txt" gives "C:/a/b". With no
        // folder, GetParentDir returns null, which concatenates as empty, so "b.txt" gives "b".
        return GetParentDir(filePath) + Path.GetFileNameWithoutExtension(filePath);
    }
    /// <summary>
    /// 获取文件大小
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static long GetFileSize( string filePath)
    {
        // FileInfo.Length throws FileNotFoundException when the file is missing.
        var Info = new System.IO.FileInfo(filePath);
        return Info.Length;
    }

    /// <summary>
    /// 文件是否存在
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static bool IsFileExsit(string filePath, bool isAbsolutePath = false)
    {
        // Relative paths are appended to CacheDir by plain concatenation, unlike
        // IsDirectoryExists, which uses Path.Combine. An absolute path must therefore be flagged
        // with isAbsolutePath.
        string path = null;
        if (!isAbsolutePath)
            path = CacheDir + filePath;
        else
            path = filePath;

        return File.Exists(path);
    }
    /// <summary>
    /// 根据路径文件夹路径获取该文件夹下的文件名列表KEY
    /// </summary>
    public static string[] GetFileNamesByPath(string dir)
    {
        // Creates a missing folder, then returns the full paths of the files directly in it, not
        // those in subfolders.
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        return Directory.GetFiles(dir);
    }

    /// <summary>
    /// GameData文件夹所在位置
    /// </summary>
    static string gameDataPackPath;
    /// <summary>
    /// The ".." segment stays in the string and is not resolved, as in
    /// "C:/Game/Game_Data/../game_data/". It names the same folder as GameDataUserCacheDir but is
    /// cached separately.
    /// </summary>
    public static string GameDataPackPath
    {
        get
        {
            if (gameDataPackPath == null)
            {
                gameDataPackPath = UnityEngine.Application.dataPath + "/../game_data/";
                CreateDir(gameDataPackPath);
            }
            return gameDataPackPath;
        }
    }

    static string gameDataDirEditor;
    public static string GameDataDirEditor
    {
        get
        {
            // Only the string is cached; this folder is never created here.
            if (gameDataDirEditor == null)
            {
                gameDataDirEditor = UnityEngine.Application.dataPath + "/../GameData/";
            }
            return gameDataDirEditor;
        }
    }
    static string gameBuildTmpDir;

    public static string GameBuildTmpDir
    {
        get
        {
            // Created next to the data folder on first access.
            if (gameBuildTmpDir == null)
            {
                gameBuildTmpDir = UnityEngine.Application.dataPath + "/../BuildTmp/";
                CreateDir(gameBuildTmpDir);
            }
            return gameBuildTmpDir;
        }
    }
    public static string GameDataDir
    {
        get
        {
            // Alias for GameDataUserCacheDir, so game text goes to game_data beside the data
            // folder.
            return GameDataUserCacheDir;
        }
    }
    //文本类
    public static void WriteGameText(string filePath, string text, bool encrypt)
    {
        // The caller chooses whether to encrypt. No key is passed, so encrypted writes use the
        // fallback key.
        WriteFileText(GameDataDir + filePath, text, encrypt);
    }
    public static string ReadGameText(string filePath)
    {
        // Assumes encrypted data; a file written with encrypt false must be read through the
        // overload below.
        return ReadFileText(GameDataDir + filePath,true);
    }
    public static string ReadGameText(string filePath, bool encrypt)
    {
        return ReadFileText(GameDataDir + filePath, encrypt);
    }

    static string modProjectDir;
    /// <summary>
    /// modProject目录
    /// </summary>
    public static string ModProjectDir
    {
        get
        {
            // Created under CacheDir on first access.
            if (modProjectDir == null)
            {
                modProjectDir = CacheDir + "ModProject/";
                CreateDir(modProjectDir);
            }
            return modProjectDir;
        }
    }
    //文本类
    public static void WriteModProjectText(string filePath, string text, bool encrypt,string key = null)
    {
        // Unlike the game text helpers, this accepts a key, and the same key must be used when
        // reading.
        WriteFileText(ModProjectDir + filePath, text, encrypt, key);
    }
    public static string ReadModProjectText(string filePath)
    {
        // Assumes data encrypted with the fallback key.
        return ReadFileText(ModProjectDir + filePath, true);
    }
    public static string ReadModProjectText(string filePath, bool encrypt,string key = null)
    {
        return ReadFileText(ModProjectDir + filePath, encrypt, key);
    }

    /// <summary>
    /// GameUserDate文件夹所在位置，编辑器用的原目录
    /// </summary>
    static string userDataDirEditor;
    public static string UserDataDirEditor
    {
        get
        {
            // Created under CacheDir on first access.
            if (userDataDirEditor == null)
            {
                userDataDirEditor = CacheDir + "/userdataE/";
                CreateDir(userDataDirEditor);
            }
            return userDataDirEditor;
        }
    }
    static string gameDataUserCacheDir;
    /// <summary>
    /// 用户缓存数据目录
    /// </summary>
    public static string GameDataUserCacheDir
    {
        get
        {
            if (gameDataUserCacheDir == null)
            {
                // Same string as GameDataPackPath, created on first access.
                gameDataUserCacheDir = UnityEngine.Application.dataPath + "/../game_data/";
                CreateDir(gameDataUserCacheDir);
            }
            return gameDataUserCacheDir;
        }
    }

    static string userDataDirRelease;
    /// <summary>
    /// userdataE路径
    /// </summary>
    public static string UserDataDirRelease
    {
        get
        {
            if (userDataDirRelease == null)
            {
                // The folder name starts with a dot, so GetFileList skips it when walking its
                // parent.
                userDataDirRelease = UnityEngine.Application.dataPath + "/../.userdataE/";
                CreateDir(userDataDirRelease);
            }
            return userDataDirRelease;
        }
    }

    public static string UserDataDir
    {
        get
        {
            // Alias for UserDataDirRelease, so user text goes to the dot-named folder beside the
            // data folder.
            return UserDataDirRelease;
        }
    }
    public static void WriteUserText(string filePath, string text)
    {
        // User text is always encrypted with the fallback key, matching ReadUserText.
        WriteFileText(UserDataDir + filePath, text, true);
    }
    public static string ReadUserText(string filePath)
    {
        return ReadFileText(UserDataDir + filePath, true);
    }

    /// <summary>
    /// Chooses how GetRelativeFileList uses its fileType: Ignore drops files with that extension,
    /// and Special keeps only them.
    /// </summary>
    public enum FileSearchMode
    {
        Ignore = 0,
        Special = 1,
    }
}
