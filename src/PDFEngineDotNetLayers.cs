using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine {
    /// <summary>
    /// Layer operations. Progress reporting comes from CProgress, and every call here replaces the
    /// shared progress callback held there.
    /// </summary>
    public class CLayers : CProgress{
	/// <summary>
	/// OCG is 0 and OCCD is 1, the same values the engine reports to the split callback.
	/// </summary>
	public enum PTB_ELayerType{PTB_eOCG=0,PTB_eOCCD=1};

	// Important: This function prototype is not exported by the library.
	//            It only needs to match the prototype of the actual callback function.
	//		      You need to provide this function only if you use PTB_SplitLayers() 
	//			  and want to use a callback function instead of specifying the output folder.
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
	unsafe delegate void PTB_SplitLayersCB(
	        System.UInt32 idFile,                                           // File name; you might need to convert this using CStrings.PTB_StringGet()
        	System.UInt32 idName,											// Name of the layer
			PTB_ELayerType type,											// Either OCG or OCCD layer
			System.Int32 page,												// Logical page number (0, 1, 2, 3, ...)
			System.IntPtr userData											// User-specific data as passed to PTB_SplitLayers()
		);

    /// <summary>
    /// Managed form of the split callback. The raw uint string IDs are wrapped as TStringID before
    /// this delegate sees them.
    /// </summary>
    public delegate void PTB_SplitLayersCB_Net(
	        TStringID idPath,                                           // File name; you might need to convert this using CStrings.PTB_StringGet()
        	TStringID idName,											// Name of the layer
			PTB_ELayerType type,										// Either OCG or OCCD layer
			System.Int32 page,											// Logical page number (0, 1, 2, 3, ...)
			System.IntPtr userData										// User-specific data as passed to PTB_SplitLayers()
	);

	/// <summary>
	/// Holds only the split callback from the most recent PTB_SplitLayers call. A later call, from
	/// any thread, replaces it for every caller.
	/// </summary>
	private static PTB_SplitLayersCB_Net _splitLayersCB;

	//-----[ Functions implemented by the library ]-----------------------------

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_EnumerateLayers", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_EnumerateLayers(byte* src, bool spotnames, bool fontnames, bool iccnames, byte* dest, PTB_CommonCB cbProgress, System.IntPtr cbProgressUserData);

	public static unsafe CError.PTB_EError PTB_EnumerateLayers(String src, [MarshalAs(UnmanagedType.I1)] bool spotnames, [MarshalAs(UnmanagedType.I1)] bool fontnames, [MarshalAs(UnmanagedType.I1)] bool iccnames, String dest, PTB_CommonCB_Net cbProgress, System.IntPtr cbProgressUserData) {
        // This is stored before the native call so the wrapper can reach the callback while the
        // engine reports progress.
        _progressCommonCB = cbProgress;
        PTB_CommonCB cb=null;
        // With no managed callback, null goes to the engine and no wrapper is called.
        if (cbProgress!=null) cb=PTB_CommonCB_Wrapper;
		return PTB_EnumerateLayers(UTF8String.Alloc(src), spotnames, fontnames, iccnames, UTF8String.Alloc(dest), cb, cbProgressUserData);
	}

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_ImportAsLayer", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_ImportAsLayer(byte* src, byte* importFile, byte* layername, byte* dest, PTB_CommonCB cbProgress, System.IntPtr cbProgressUserData);

	public static unsafe CError.PTB_EError PTB_ImportAsLayer(String src, String importFile, String layername, String dest, PTB_CommonCB_Net cbProgress, System.IntPtr cbProgressUserData) {
        _progressCommonCB = cbProgress;
        PTB_CommonCB cb=null;
        if (cbProgress!=null) cb=PTB_CommonCB_Wrapper;
		return PTB_ImportAsLayer(UTF8String.Alloc(src), UTF8String.Alloc(importFile), UTF8String.Alloc(layername), UTF8String.Alloc(dest), cb, cbProgressUserData);
	}

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_SplitLayers", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_SplitLayers(byte* src, bool singlePages, byte* destFolder, PTB_SplitLayersCB cbSplitLayers, System.IntPtr cbSplitLayersUserData, PTB_CommonCB cbProgress, System.IntPtr cbProgressUserData);

	public static unsafe CError.PTB_EError PTB_SplitLayers(String src, [MarshalAs(UnmanagedType.I1)] bool singlePages, String destFolder, PTB_SplitLayersCB_Net cbSplitLayers, System.IntPtr cbSplitLayersUserData, PTB_CommonCB_Net cbProgress, System.IntPtr cbProgressUserData) {
        // This must be set before the native call, because the engine may invoke the wrapper
        // during it.
        _splitLayersCB=cbSplitLayers;
        PTB_SplitLayersCB cbs=null;
        // A null callback passes null through, leaving the engine to use destFolder for output.
        if (cbSplitLayers!=null) cbs=PTB_SplitLayersCB_Wrapper;

        _progressCommonCB=cbProgress;
        PTB_CommonCB cb=null;
        if (cbProgress!=null) cb=PTB_CommonCB_Wrapper;

		return PTB_SplitLayers(UTF8String.Alloc(src), singlePages, UTF8String.Alloc(destFolder), cbs, cbSplitLayersUserData, cb, cbProgressUserData);
	}

    /// <summary>
    /// Bridges the native split callback to the managed one. If no callback is stored it does
    /// nothing.
    /// </summary>
    private static void PTB_SplitLayersCB_Wrapper(uint idFile, uint idName, PTB_ELayerType type, int page, System.IntPtr userData) {
        if (_splitLayersCB!=null) {
            _splitLayersCB(new TStringID(idFile), new TStringID(idName), type, page, userData);
        }
    }
    }
}
