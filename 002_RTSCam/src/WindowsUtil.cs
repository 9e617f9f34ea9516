using System;
using System.Runtime.InteropServices;

/// <summary>
/// Windows系统相关工具
/// </summary>
public static class WindowsUtil {
		
	/// <summary>
	/// CharSet.Auto matches OpenFileName, so both sides agree on string width.
	/// ThrowOnUnmappableChar raises an exception when a character cannot be converted to the ANSI
	/// form.
	/// </summary>
	[DllImport("Comdlg32.dll",SetLastError=true, ThrowOnUnmappableChar=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	private static extern bool GetOpenFileName([In, Out] OpenFileName ofn);
	
	[DllImport("Comdlg32.dll",SetLastError=true, ThrowOnUnmappableChar=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	private static extern bool GetSaveFileName([In, Out] OpenFileName ofn);
	
	/// <summary>
	/// The filter is a description and a pattern separated by a NUL character. An empty extension
	/// gives an all-files filter. Example: ("Image", "*.png") gives "Image(*.png)\0*.png".
	/// </summary>
	public static string GetFilterStr(string Desc, string Extension) {
		if(string.IsNullOrEmpty(Extension)) return "所有文件(*.*)\0*.*";
		else return Desc + "(" + Extension + ")\0" + Extension;
	}
	
	public static string OpenFilePanel(string Title, string Directory, string FilterExtension, string FilterDesc) {
		// This buffer receives the chosen path. maxFile tells the dialog its capacity of 256
		// characters.
		String lpstrFile = new string(new char[256]);
		
		OpenFileName ofn = new OpenFileName();
        ofn.structSize = Marshal.SizeOf(ofn);
        ofn.filter = GetFilterStr(FilterDesc, FilterExtension);
        ofn.file = lpstrFile;
        ofn.maxFile = lpstrFile.Length;
        ofn.fileTitle = Title;
        ofn.maxFileTitle = Title.Length;
        // Unity paths use '/', so they are converted to backslashes for the Windows dialog.
        ofn.initialDir = Directory.Replace('/', '\\');
        ofn.title = Title;
        ofn.flags = OpenFileFlag.OFN_EXPLORER | OpenFileFlag.OFN_NONETWORKBUTTON | OpenFileFlag.OFN_FILEMUSTEXIST | OpenFileFlag.OFN_PATHMUSTEXIST | OpenFileFlag.OFN_NOCHANGEDIR;

        // A false result covers both cancel and failure, and both return an empty string.
        if (GetOpenFileName(ofn))
        {
			return ofn.file;
		}
		else return string.Empty;
	}
	
	/// <summary>
	/// Uses the save dialog without OFN_FILEMUSTEXIST, so the user can type a name that does not
	/// exist yet.
	/// </summary>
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
        
        if (GetSaveFileName(ofn))
        {
			return ofn.file;
		}
		else return "";
	}
}
