/// <summary>
/// Mirrors the Win32 OPENFILENAME structure field for field, so WindowsUtil can pass it to the
/// common dialog functions in comdlg32. Sequential layout makes the declared order the native
/// order. CharSet.Auto with the LPTStr fields makes every string a native pointer to text in the
/// platform's default character width. Before each call, callers set structSize to Marshal.SizeOf
/// of the instance. The dialog reads maxFile and maxFileTitle as the capacity, in characters, of
/// the file and fileTitle buffers. The fields must keep this order and these widths, or the dialog
/// reads them at the wrong offsets.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class OpenFileName {
	/// DWORD->int
    public int structSize = 0;
    
    /// HWND->HWND->HWND__*
    public System.IntPtr dlgOwner = System.IntPtr.Zero;
    
    /// HINSTANCE->HINSTANCE->HINSTANCE__*
    public System.IntPtr instance = System.IntPtr.Zero;
    
    /// LPCWSTR->WCHAR*
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
    public string filter = null;
    
    /// LPWSTR->WCHAR*
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
    public string customFilter = null;
    
    /// DWORD->int
    public int maxCustFilter = 0;
    
    /// DWORD->int
    public int filterIndex = 0;
    
    /// LPWSTR->WCHAR*
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
    public string file = null;
    
    /// DWORD->int
    public int maxFile = 0;
    
    /// LPWSTR->WCHAR*
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
    public string fileTitle = null;
    
    /// DWORD->int
    public int maxFileTitle = 0;
    
    /// LPCWSTR->WCHAR*
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
    public string initialDir = null;
    
    /// LPCWSTR->WCHAR*
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
    public string title = null;
    
    /// DWORD->int
    public int flags = 0;
    
    /// WORD->unsigned short
    public short fileOffset = 0;
    
    /// WORD->unsigned short
    public short fileExtension = 0;
    
    /// LPCWSTR->WCHAR*
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
    public string defExt = null;
    
    /// LPARAM->LONG_PTR->int
    public System.IntPtr custData = System.IntPtr.Zero;
    
    /// LPOFNHOOKPROC->UINT (CALLBACK*)(HWND, UINT, WPARAM, LPARAM)
    public System.IntPtr hook = System.IntPtr.Zero;
    
    /// LPCWSTR->WCHAR*
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
    public string templateName = null;
    
    /// <summary>
    /// The trailing reserved and extended fields stay zero here, but they still count toward the
    /// size that Marshal.SizeOf reports into structSize.
    /// </summary>
    public System.IntPtr reservedPtr = System.IntPtr.Zero;
    
    /// DWORD->int
    public int reservedInt = 0;
    
    /// DWORD->int
    public int flagsEx = 0;
}
