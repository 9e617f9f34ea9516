/*
 * Opens the Windows common file dialogs through comdlg32 and returns what the user picked. Each
 * public method fills an OpenFileName with a filter from GetFilterStr, a file buffer, the title
 * and a starting folder with forward slashes turned into backslashes. It then calls the dialog and
 * reads the buffer back. OpenMultiFilePanel lays the structure out in unmanaged memory itself so
 * it can read a list of NUL-separated names. Cancelling gives an empty string or false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Windows系统相关工具
/// </summary>
public static class WindowsUtil {
		
	/// <summary>
	/// [In, Out] marshals the object both ways, so the path the dialog writes appears in ofn.file
	/// after the call.
	/// </summary>
	[DllImport("Comdlg32.dll",SetLastError=true, ThrowOnUnmappableChar=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	private static extern bool GetOpenFileName([In, Out] OpenFileName ofn);
	
	[DllImport("Comdlg32.dll",SetLastError=true, ThrowOnUnmappableChar=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	private static extern bool GetSaveFileName([In, Out] OpenFileName ofn);
	
	/// <summary>
	/// Same dialog taking the structure by pointer, so the file buffer can hold several NUL-separated
	/// names (a marshalled string would stop at the first NUL).
	/// </summary>
	[DllImport("Comdlg32.dll",SetLastError=true, ThrowOnUnmappableChar=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	private static extern bool GetOpenFileName(IntPtr ofn);
	
	/// <summary>
	/// Builds a description-and-pattern pair separated by NUL: ("Images", "*.png") gives
	/// "Images(*.png)", then NUL, then "*.png"; a null or empty extension selects the all-files
	/// pair and ignores Desc.
	/// </summary>
	public static string GetFilterStr(string Desc, string Extension) {
		if(string.IsNullOrEmpty(Extension)) return "所有文件(*.*)\0*.*";
		else return Desc + "(" + Extension + ")\0" + Extension;
	}
	
	public static string OpenFilePanel(string Title, string Directory, string FilterExtension, string FilterDesc) {
		// 256 NUL characters give the dialog a 256-character buffer for the path, and maxFile
		// passes that length as its capacity.
		String lpstrFile = new string(new char[256]);
		
		OpenFileName ofn = new OpenFileName();
        ofn.structSize = Marshal.SizeOf(ofn);
        ofn.filter = GetFilterStr(FilterDesc, FilterExtension);
        ofn.file = lpstrFile;
        ofn.maxFile = lpstrFile.Length;
        ofn.fileTitle = Title;
        ofn.maxFileTitle = Title.Length;
        // Directory and Title must not be null, since both are dereferenced; Unity-style forward
        // slashes become backslashes.
        ofn.initialDir = Directory.Replace('/', '\\');
        ofn.title = Title;
        // The picked file and its folder must exist, and NOCHANGEDIR leaves the process's current
        // directory where it was.
        ofn.flags = OpenFileFlag.OFN_EXPLORER | OpenFileFlag.OFN_NONETWORKBUTTON | OpenFileFlag.OFN_FILEMUSTEXIST | OpenFileFlag.OFN_PATHMUSTEXIST | OpenFileFlag.OFN_NOCHANGEDIR;

        if (GetOpenFileName(ofn))
        {
			return ofn.file;
		}
		else return string.Empty;
	}
	
	public static string OpenFolderPanel(string Title, string Folder) {
		String keyPath = new string(new char[256]);
		
		OpenFileName ofn = new OpenFileName();
        ofn.structSize = Marshal.SizeOf(ofn);
        ofn.filter = GetFilterStr(string.Empty, string.Empty);
        ofn.file = keyPath;
        ofn.maxFile = keyPath.Length;
        ofn.fileTitle = Title;
        ofn.maxFileTitle = Title.Length;
        ofn.initialDir = Folder.Replace('/', '\\');
        ofn.title = Title;
        ofn.flags = OpenFileFlag.OFN_EXPLORER | OpenFileFlag.OFN_NONETWORKBUTTON | OpenFileFlag.OFN_PATHMUSTEXIST | OpenFileFlag.OFN_NOCHANGEDIR;
        
        // Uses the save dialog with the all-files filter and without FILEMUSTEXIST, so the user
        // may type a name that does not exist yet; the result is the full path typed or picked.
        if (GetSaveFileName(ofn))
        {
			return ofn.file;
		}
		else return "";
	}
	
	/// <summary>
	/// Multi-select open dialog. The picked files are added to FilePaths as full paths. The dialog
	/// fills the buffer with "folder\0name1\0name2\0\0", or with one full path when one file is
	/// picked. Returns false on cancel or failure, leaving FilePaths unchanged.
	/// </summary>
	public static bool OpenMultiFilePanel(string Title, string Directory, string FilterExtension, string FilterDesc, ref List<string> FilePaths) {
		const int maxFile = 8192;
		
		OpenFileName ofn = new OpenFileName();
        ofn.structSize = Marshal.SizeOf(ofn);
        ofn.filter = GetFilterStr(FilterDesc, FilterExtension);
        ofn.maxFile = maxFile;
        ofn.fileTitle = Title;
        ofn.maxFileTitle = Title.Length;
        ofn.initialDir = Directory.Replace('/', '\\');
        ofn.title = Title;
        ofn.flags = OpenFileFlag.OFN_EXPLORER | OpenFileFlag.OFN_NONETWORKBUTTON | OpenFileFlag.OFN_FILEMUSTEXIST | OpenFileFlag.OFN_PATHMUSTEXIST | OpenFileFlag.OFN_NOCHANGEDIR | OpenFileFlag.OFN_ALLOWMULTISELECT;
        
        // Byte offset of the file pointer inside the native structure, used to swap in the buffer
        // allocated here after marshalling.
        int fileOffset = (int)Marshal.OffsetOf(typeof(OpenFileName), "file");
        IntPtr ofnPtr = Marshal.AllocHGlobal(ofn.structSize);
        IntPtr fileBuffer = Marshal.AllocHGlobal(maxFile * Marshal.SystemDefaultCharSize);
        bool marshalled = false;
        try
        {
            // An empty initial file name.
            Marshal.WriteInt16(fileBuffer, 0);
            // StructureToPtr allocates native copies of the string fields; marshalled records
            // that, so the finally block calls DestroyStructure only once those copies exist.
            Marshal.StructureToPtr(ofn, ofnPtr, false);
            marshalled = true;
            Marshal.WriteIntPtr(ofnPtr, fileOffset, fileBuffer);
            
            if (!GetOpenFileName(ofnPtr))
            {
                return false;
            }
            
            List<string> names = new List<string>();
            // Reads all 8192 characters, embedded NULs included, and stops at the first empty
            // piece, which marks the double NUL. Example: C:\d, NUL, a.txt, NUL, b.txt, NUL, NUL
            // gives three names and the paths C:\d\a.txt and C:\d\b.txt.
            foreach (string name in Marshal.PtrToStringAuto(fileBuffer, maxFile).Split('\0'))
            {
                if (string.IsNullOrEmpty(name)) break;
                names.Add(name);
            }
            // One name means one file was picked, and that name is already a full path; an empty
            // list adds nothing but still returns true. FilePaths must not be null.
            if (names.Count == 1)
            {
                FilePaths.Add(names[0]);
            }
            else
            {
                for (int i = 1; i < names.Count; i++)
                {
                    FilePaths.Add(System.IO.Path.Combine(names[0], names[i]));
                }
            }
            return true;
        }
        finally
        {
            if (marshalled)
            {
                // The buffer is freed below, so the structure's own strings are released without it.
                Marshal.WriteIntPtr(ofnPtr, fileOffset, IntPtr.Zero);
                Marshal.DestroyStructure(ofnPtr, typeof(OpenFileName));
            }
            Marshal.FreeHGlobal(fileBuffer);
            Marshal.FreeHGlobal(ofnPtr);
        }
	}
}
