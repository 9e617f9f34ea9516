/*
 * Zips a folder into a file and unzips it back synchronously, on the calling thread.
 * CompressDirctory walks the folder recursively through WriteIntoOutputStream, adding each file
 * under its path relative to the source root. DecompressDirctory reads the archive entry by entry
 * with ReadFromInputStream and writes files under the target folder, skipping any entry whose path
 * would land outside it. Bad arguments make both public methods return early rather than throw.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Zip压缩/解压工具
/// </summary>
public static class ZipUtil {
	
	/// <summary>
	/// 压缩文件夹
	/// </summary>
	/// <param name="SrcPath"></param>
	/// <param name="DstName"></param>
	/// <param name="Password"></param>
	/// <param name="Level">压缩等级 0-9, 0：无压缩， 1：速度最快压缩比较小，2: 速度较快压缩比较小, 3：速度慢压缩比较大, 4：速度更慢压缩比较大 ,5：速度更慢压缩比较大 (默认等级), 6： 速度更慢压缩比较大 (很耗费CPU)，7～9：将采用相同算法</param>
	public static void CompressDirctory(string SrcPath, string DstName, string Password = null, int Level = 0) {
		// Returns without writing anything when either path is empty or the source folder is
		// missing.
		if(string.IsNullOrEmpty(SrcPath) || string.IsNullOrEmpty(DstName)) return;
		
		if(!Directory.Exists(SrcPath)) return;
		
		File.Delete(DstName);
		
		ZipOutputStream Output = new ZipOutputStream(File.Create(DstName));
		
		// The default level 0 stores files without compression.
		Output.SetLevel(Level);
		
		if(!string.IsNullOrEmpty(Password)){
			Output.Password = Password;
		}
		
		WriteIntoOutputStream(SrcPath, SrcPath, Output);
		
		// Finish writes the archive's closing directory before Close.
		Output.Finish();
		
		Output.Close();
	}
	
	/// <summary>
	/// 写入文件到压缩流
	/// </summary>
	/// <param name="SrcPath"></param>
	/// <param name="Output"></param>
	private static void WriteIntoOutputStream(string SrcRootPath, string SrcPath, ZipOutputStream Output) {
		//写入当前路径中文件
		string[] Files = Directory.GetFiles(SrcPath);
		// Only files produce entries here, so empty folders are not kept in the archive.
		foreach (string File in Files) {
			FileStream Stream = System.IO.File.OpenRead(File);
			
			byte[] Result = new byte[Stream.Length];
			
			Stream.Read(Result, 0, Result.Length);
			
			// The entry name is the file path with the root and leading separators removed. Example:
			// root "C:\a" and file "C:\a\b\c.txt" give "b\c.txt".
			string Name = File.Replace(SrcRootPath, string.Empty).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			
			ZipEntry Entry = new ZipEntry(Name);
			
			Entry.DateTime = DateTime.Now;
			
			Entry.Size = Stream.Length;
			
			Stream.Close();
			
			Output.PutNextEntry(Entry);
			
			Output.Write(Result, 0, Result.Length);
		}
		
		//递归到子路径中写入文件
		string[] Directorys = Directory.GetDirectories(SrcPath);
		
		foreach (string Directory in Directorys) {
			WriteIntoOutputStream(SrcRootPath, Directory, Output);
		}
	}
	
	/// <summary>
	/// 解压文件夹
	/// </summary>
	/// <param name="SrcPath"></param>
	/// <param name="DstDir"></param>
	/// <param name="Password"></param>
	public static bool DecompressDirctory(string SrcPath, string DstDir, string Password = null) {
		if(string.IsNullOrEmpty(SrcPath) || string.IsNullOrEmpty(DstDir)) return false;
		
		if(!File.Exists(SrcPath)) return false;
		
		// The target folder is neither cleared nor created first; file entries create their parent
		// folders as needed.
		ZipInputStream Input = new ZipInputStream(File.OpenRead(SrcPath));
		
		// A null Password is assigned as is, for archives without encryption.
		Input.Password = Password;
		
		ReadFromInputStream(DstDir, Input);
		
		Input.Close();
		
		return true;
	}
	
	/// <summary>
	/// 从压缩流中读取到文件
	/// </summary>
	/// <param name="DstRootPath"></param>
	/// <param name="Input"></param>
	private static bool ReadFromInputStream(string DstRootPath, ZipInputStream Input) {
		ZipEntry Entry = Input.GetNextEntry();
		
		// GetNextEntry returns null after the last entry, which ends the loop.
		while(Entry != null) {
			if (Entry.IsDirectory) {
				string DirectoryName = Entry.Name;
				string PathToCreate = Path.Combine(DstRootPath, DirectoryName);
				
            	// Directory entries outside the target are ignored without error.
            	if (IsInsideDirectory(DstRootPath, PathToCreate) && !Directory.Exists(PathToCreate)) {
            	    Directory.CreateDirectory(PathToCreate);
            	}
			}
			else if (Entry.IsFile) {
				string FileName = Entry.Name;
				string PathOfFileToCreate = Path.Combine(DstRootPath, FileName);
				
				// The entry is advanced before continue, since without that call the loop would
				// stay on the same entry forever.
				if (!IsInsideDirectory(DstRootPath, PathOfFileToCreate)) {
					Entry = Input.GetNextEntry();
					continue;
				}
				
				string DirectoryName = Path.GetDirectoryName(PathOfFileToCreate);
				
            	if (!Directory.Exists(DirectoryName)) {
            	    Directory.CreateDirectory(DirectoryName);
            	}

				FileStream Output = File.Create(PathOfFileToCreate);
				
				int size = 2048;
				byte[] data = new byte[size];
				while (true)
				{
				    // Read returns only the decompressed bytes of the current entry, and 0 at its
				    // end.
				    size = Input.Read(data, 0, data.Length);
				    if (size > 0)
				    {
				        Output.Write(data, 0, size);
				    }
				    else
				    {
				        break;
				    }
				}
				
				Output.Close();
				Output.Dispose();
			}
			
			Entry = Input.GetNextEntry();
		}

		return true;
	}
	
	/// <summary>
	/// Example: target D:\out and entry ../x.txt resolve to D:\x.txt, which does not start with
	/// D:\out\ and is rejected.
	/// </summary>
	private static bool IsInsideDirectory(string RootPath, string TargetPath) {
		string Root = Path.GetFullPath(RootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string Target = Path.GetFullPath(TargetPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		return Target.StartsWith(Root, StringComparison.OrdinalIgnoreCase);
	}
}
