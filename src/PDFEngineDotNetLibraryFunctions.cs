using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine {
    /// <summary>
    /// Library setup: start and stop, language selection, resource paths and version query.
    /// </summary>
    public class CLib {
    /// <summary>
    /// Members have implicit values 0 to 4 in declaration order, and the engine receives them as
    /// integers. Reordering or inserting members changes which path is set.
    /// </summary>
    public enum PTB_EPathType{
        PTB_eptCache,                   // Prepress Plug-In: overriding default cache path, PDF/X Plug-In: overriding standard ICC profiles path
        PTB_eptTemp,                    // Prepress Plug-In: overriding default temporary path
        PTB_eptNormICC,                 // PDF/X-4 Plug-In: default ICC profile path
        PTB_eptNormFonts,               // Prepress Plug-In and PDF/X-4 Plug-In: default path containing non-embeddable fonts
        PTB_eptNormHostFonts            // PDF Post-Production: Windows system font directory
    };

    /// <summary>
    /// Managed holder for the values reported by PTB_LibAPIGetVersion2. Natively, x64 and
    /// threadSafe come back as Int32 flags.
    /// </summary>
    public class TVersion {
        public System.UInt16 pdfEngineVersion;
        public System.UInt16 apiVersion;
        public System.UInt16 apiIteration;
        public System.UInt16 buildNumber;
        public bool x64;
        public bool threadSafe;
    };

    // Important: This function prototype is not exported by the library.
    //            It only needs to match the prototype of the actual callback function.
    //		      You need to provide this function only if you use PTB_LanguageEnum.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    unsafe delegate bool PTB_LanguageCB(
        System.UInt32 idLang,                                           // Language identifier string ID (8 letters: LLCCllcc, where LL/CC is ISO 639 language/country and ll/cc is encoding values)
        System.IntPtr userData                                          // User-specific data as passed to PTB_LanguageEnum()
    );

    /// <summary>
    /// Returning false from this callback is passed back to the engine as its result for that
    /// language.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I1)]
    public delegate bool PTB_LanguageCB_Net(
        TStringID idLang,                                           // Language identifier string ID (8 letters: LLCCllcc, where LL/CC is ISO 639 language/country and ll/cc is encoding values)
        System.IntPtr userData                                          // User-specific data as passed to PTB_LanguageEnum()
    );
    /// <summary>
    /// Holds only the language callback from the latest PTB_LanguageEnum call. Concurrent
    /// enumerations share and overwrite it.
    /// </summary>
    private static PTB_LanguageCB_Net _langCB;

    //-----[ Functions exported by the library ]--------------------------------

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LibInit", ExactSpelling = true)] 
	public static extern CError.PTB_EError PTB_LibInit(
        [MarshalAs(UnmanagedType.LPStr)]String keycode, 
        [MarshalAs(UnmanagedType.LPStr)]String keycodeAdOn,
        [MarshalAs(UnmanagedType.LPStr)]String pathtolib);

	/// <summary>
	/// Releases the engine started by PTB_LibInit or PTB_LibInit2.
	/// </summary>
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LibRelease", ExactSpelling = true)]
	public static extern CError.PTB_EError PTB_LibRelease();

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LanguageEnum", ExactSpelling = true)] 
	private static extern CError.PTB_EError PTB_LanguageEnum(
        PTB_LanguageCB cbLang, System.IntPtr userData);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LanguageSet", ExactSpelling = true)] 
	public static extern CError.PTB_EError PTB_LanguageSet(
        [MarshalAs(UnmanagedType.LPStr)]String lang);

	/// <summary>
	/// Set replaces the path for the given type, while Add (below) appends one.
	/// </summary>
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LibSetPath", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_LibSetPath(
        PTB_EPathType type, 
        byte* path);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LibAddPath", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_LibAddPath(
        PTB_EPathType type, 
        byte* path);

	// For usage with the PDF/X-4 Plug-In only
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LibInit2", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_LibInit2(
        [MarshalAs(UnmanagedType.LPStr)]String keycode, 
        [MarshalAs(UnmanagedType.LPStr)]String keycodeAdOn,
        byte* pathtolib, 
        [MarshalAs(UnmanagedType.LPStr)]String lang);

	/// <summary>
	/// Each out value needs a pointer to caller-owned storage that stays valid for the call.
	/// </summary>
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LibAPIGetVersion2", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_LibAPIGetVersion2(
        System.UInt16* pdfEngineVersion, System.UInt16* apiVersion, System.UInt16* apiIteration, System.UInt16* buildNumber, System.Int32* x64, System.Int32* threadSafe);

    /// <summary>
    /// Overload taking a language. It routes through PTB_LibInit2, which the native comment limits
    /// to the PDF/X-4 Plug-In.
    /// </summary>
    public static unsafe CError.PTB_EError PTB_LibInit(
        [MarshalAs(UnmanagedType.LPStr)]String keycode, 
        [MarshalAs(UnmanagedType.LPStr)]String keycodeAdOn,
        [MarshalAs(UnmanagedType.LPStr)]String pathtolib, 
        [MarshalAs(UnmanagedType.LPStr)]String lang)
    {
        return PTB_LibInit2(keycode, keycodeAdOn, UTF8String.Alloc(pathtolib), lang);
    }

    /// <summary>
    /// Fills version with the engine's numbers; x64 and threadSafe come from the Int32 flags.
    /// </summary>
    public static unsafe CError.PTB_EError PTB_LibAPIGetVersion2(TVersion version)
    {
        System.UInt16 pdfEngineVersion = 0, apiVersion = 0, apiIteration = 0, buildNumber = 0;
        System.Int32 x64 = 0, threadSafe = 0;
        CError.PTB_EError err = PTB_LibAPIGetVersion2(&pdfEngineVersion, &apiVersion, &apiIteration, &buildNumber, &x64, &threadSafe);
        version.pdfEngineVersion = pdfEngineVersion;
        version.apiVersion = apiVersion;
        version.apiIteration = apiIteration;
        version.buildNumber = buildNumber;
        version.x64 = x64 != 0;
        version.threadSafe = threadSafe != 0;
        return err;
    }

    public static CError.PTB_EError PTB_LanguageEnum(
        PTB_LanguageCB_Net cbLang, System.IntPtr userData) {
        // Stored before enumeration starts so the wrapper can reach it during the call.
        _langCB=cbLang;
        PTB_LanguageCB cb=null;
        // Null stays null, so the engine gets no callback.
        if (cbLang!=null) cb=PTB_LanguageCB_Wrapper;
	    return PTB_LanguageEnum(cb, userData);
	}

	public static unsafe CError.PTB_EError PTB_LibSetPath(
        PTB_EPathType type, 
        String path)
    {
		return PTB_LibSetPath(type, UTF8String.Alloc(path));
	}

	public static unsafe CError.PTB_EError PTB_LibAddPath(
        PTB_EPathType type, 
        String path)
    {
		return PTB_LibAddPath(type, UTF8String.Alloc(path));
	}

    /// <summary>
    /// The I1 return matches the one-byte bool of the native prototype.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I1)]
    private static bool PTB_LanguageCB_Wrapper(
        System.UInt32 idLang,                                           // Language identifier string ID (8 letters: LLCCllcc, where LL/CC is ISO 639 language/country and ll/cc is encoding values)
        System.IntPtr userData                                          // User-specific data as passed to PTB_LanguageEnum()
    )
    {
        // If no managed callback is stored, this returns true.
        if (_langCB!=null) {
            return _langCB(new TStringID(idLang), userData);
        }
        return true;
    }
    }
}
