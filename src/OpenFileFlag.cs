/// <summary>
/// Bit values for the flags field of OpenFileName. Each constant is a single bit, so combine them
/// with bitwise OR. The decimal values equal the hex values listed above, e.g. OFN_EXPLORER |
/// OFN_NOCHANGEDIR = 524288 + 8 = 524296.
/// </summary>
public class OpenFileFlag {
	/// OFN_ALLOWMULTISELECT -> 0x00000200
    /// OFN_CREATEPROMPT -> 0x00002000
    /// OFN_DONTADDTORECENT -> 0x02000000
    /// OFN_ENABLEHOOK -> 0x00000020
    /// OFN_ENABLEINCLUDENOTIFY -> 0x00400000
    /// OFN_ENABLESIZING -> 0x00800000
    /// OFN_ENABLETEMPLATE -> 0x00000040
    /// OFN_ENABLETEMPLATEHANDLE -> 0x00000080
    /// OFN_EXPLORER -> 0x00080000
    /// OFN_EXTENSIONDIFFERENT -> 0x00000400
    /// OFN_FILEMUSTEXIST -> 0x00001000
    /// OFN_FORCESHOWHIDDEN -> 0x10000000
    /// OFN_HIDEREADONLY -> 0x00000004
    /// OFN_LONGNAMES -> 0x00200000
    /// OFN_NOCHANGEDIR -> 0x00000008
    /// OFN_NODEREFERENCELINKS -> 0x00100000
    /// OFN_NOLONGNAMES -> 0x00040000
    /// OFN_NONETWORKBUTTON -> 0x00020000
    /// OFN_NOREADONLYRETURN -> 0x00008000
    /// OFN_NOTESTFILECREATE -> 0x00010000
    /// OFN_NOVALIDATE -> 0x00000100
    /// OFN_OVERWRITEPROMPT -> 0x00000002
    /// OFN_PATHMUSTEXIST -> 0x00000800
    /// OFN_READONLY -> 0x00000001
    /// OFN_SHAREAWARE -> 0x00004000
    /// OFN_SHOWHELP -> 0x00000010
    public const int OFN_ALLOWMULTISELECT = 512;
    public const int OFN_CREATEPROMPT = 8192;
    public const int OFN_DONTADDTORECENT = 33554432;
    public const int OFN_ENABLEHOOK = 32;
    public const int OFN_ENABLEINCLUDENOTIFY = 4194304;
    public const int OFN_ENABLESIZING = 8388608;
    public const int OFN_ENABLETEMPLATE = 64;
    public const int OFN_ENABLETEMPLATEHANDLE = 128;
    public const int OFN_EXPLORER = 524288;
    public const int OFN_EXTENSIONDIFFERENT = 1024;
    public const int OFN_FILEMUSTEXIST = 4096;
    /// <summary>
    /// This is the highest bit defined here, and it still fits in a positive int.
    /// </summary>
    public const int OFN_FORCESHOWHIDDEN = 268435456;
    public const int OFN_HIDEREADONLY = 4;
    public const int OFN_LONGNAMES = 2097152;
    public const int OFN_NOCHANGEDIR = 8;
    public const int OFN_NODEREFERENCELINKS = 1048576;
    public const int OFN_NOLONGNAMES = 262144;
    public const int OFN_NONETWORKBUTTON = 131072;
    public const int OFN_NOREADONLYRETURN = 32768;
    public const int OFN_NOTESTFILECREATE = 65536;
    public const int OFN_NOVALIDATE = 256;
    public const int OFN_OVERWRITEPROMPT = 2;
    public const int OFN_PATHMUSTEXIST = 2048;
    public const int OFN_READONLY = 1;
    public const int OFN_SHAREAWARE = 16384;
    public const int OFN_SHOWHELP = 16;
}
