/*
 * Forwards four file operations of pdfEngine.dll, each reading src and writing dest. Each public
 * method stores the caller's progress delegate in the shared _progressCommonCB. It passes
 * PTB_CommonCB_Wrapper as the native callback only when that delegate is not null. Every string
 * argument is converted with UTF8String.Alloc, and the other arguments are forwarded unchanged.
 * Because the callback field is static, the most recent call decides which delegate is held.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine {
    public class CPresentation : CProgress {
    /// <summary>
    /// Members take implicit values from 0 in listed order, and that number is what reaches the
    /// native call. PTB_eBlinds is 0 and PTB_eFade is 5, so inserting or reordering members changes
    /// the number sent.
    /// </summary>
    public enum PTB_ETransition{PTB_eBlinds,PTB_eBox,PTB_eComb,PTB_eCover,PTB_eDissolve,PTB_eFade,
        PTB_eGlitter,PTB_ePush,PTB_eRandom,PTB_eReplace,PTB_eSplit,PTB_eUncover,PTB_eWipe,PTB_eZoomIn,PTB_eZoomOut};
    /// <summary>
    /// By the same implicit numbering PTB_e2Up is 0 and PTB_e2by3 is 3. In PTB_EPageFormat,
    /// PTB_eDinA4 is 0 and PTB_eLetter is 1.
    /// </summary>
    public enum PTB_ESlotConfig{PTB_e2Up,PTB_e3Up,PTB_e2by2,PTB_e2by3};
    public enum PTB_EPageFormat{PTB_eDinA4,PTB_eLetter};

	/// <summary>
	/// Every path is passed as a byte pointer, matching the buffers the public wrappers build with
	/// UTF8String.Alloc.
	/// </summary>
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_Presentation", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_Presentation(byte* src, 
		PTB_ETransition transition,																								
		System.UInt32 selfrunning, 
		bool fullscreen, 
		bool blackpage, 
		bool progress, 
		byte* dest, 
		PTB_CommonCB cbProgress, 
		System.IntPtr cbProgressUserData);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_Handout", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_Handout(byte* src, 
		PTB_ESlotConfig slotconfig, 
		bool notes, 
		bool slidefirstpage, 
		PTB_EPageFormat pageformat, 
		byte* dest, 
		PTB_CommonCB cbProgress, 
		System.IntPtr cbProgressUserData);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_PassePartout", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_PassePartout(byte* src, 
		byte* background, 
		System.Double borderwidth, 
		byte* dest, 
		PTB_CommonCB cbProgress, 
		System.IntPtr cbProgressUserData);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_LightTable", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_LightTable(byte* src, 
		System.Double pagewidth, 
		System.Double pageheight, 
		System.UInt32 columns, 
		byte* background, 
		byte* dest, 
		PTB_CommonCB cbProgress, 
		System.IntPtr cbProgressUserData);

	public static unsafe CError.PTB_EError PTB_Presentation(String src, 
		PTB_ETransition transition,																								
		System.UInt32 selfrunning, 
		[MarshalAs(UnmanagedType.I1)] bool fullscreen, 
		[MarshalAs(UnmanagedType.I1)] bool blackpage, 
		[MarshalAs(UnmanagedType.I1)] bool progress, 
		String dest, 
		PTB_CommonCB_Net cbProgress, 
		System.IntPtr cbProgressUserData) {
        // A null cbProgress stores null and sends a null callback, so no managed delegate is wired
        // up; the user data pointer is forwarded untouched either way.
        _progressCommonCB=cbProgress;
        PTB_CommonCB cb=null;
        if (cbProgress!=null) cb=PTB_CommonCB_Wrapper;
		// Only src and dest are converted; transition goes through as its enum number and
		// selfrunning unchanged as an unsigned 32-bit value.
		return PTB_Presentation(UTF8String.Alloc(src), transition, selfrunning, fullscreen, blackpage, progress, UTF8String.Alloc(dest), cb, cbProgressUserData);
	}

	public static unsafe CError.PTB_EError PTB_Handout(String src, 
		PTB_ESlotConfig slotconfig, 
		[MarshalAs(UnmanagedType.I1)] bool notes, 
		[MarshalAs(UnmanagedType.I1)] bool slidefirstpage, 
		PTB_EPageFormat pageformat, 
		String dest, 
		PTB_CommonCB_Net cbProgress, 
		System.IntPtr cbProgressUserData) {
        _progressCommonCB=cbProgress;
        PTB_CommonCB cb=null;
        if (cbProgress!=null) cb=PTB_CommonCB_Wrapper;
		return PTB_Handout(UTF8String.Alloc(src), slotconfig, notes, slidefirstpage, pageformat, UTF8String.Alloc(dest), cb, cbProgressUserData);
	}

	public static unsafe CError.PTB_EError PTB_PassePartout(String src, 
		String background, 
		System.Double borderwidth, 
		String dest, 
		PTB_CommonCB_Net cbProgress, 
		System.IntPtr cbProgressUserData) {
        _progressCommonCB=cbProgress;
        PTB_CommonCB cb=null;
        if (cbProgress!=null) cb=PTB_CommonCB_Wrapper;
		// background is converted like the file paths, and borderwidth passes through as a double.
		return PTB_PassePartout(UTF8String.Alloc(src), UTF8String.Alloc(background), borderwidth, UTF8String.Alloc(dest), cb, cbProgressUserData);
	}

	public static unsafe CError.PTB_EError PTB_LightTable(String src, 
		System.Double pagewidth, 
		System.Double pageheight, 
		System.UInt32 columns, 
		String background, 
		String dest, 
		PTB_CommonCB_Net cbProgress, 
		System.IntPtr cbProgressUserData) {
        _progressCommonCB=cbProgress;
        PTB_CommonCB cb=null;
        if (cbProgress!=null) cb=PTB_CommonCB_Wrapper;
		// Three strings are converted here: src, background and dest; pagewidth, pageheight and
		// columns are forwarded as given.
		return PTB_LightTable(UTF8String.Alloc(src), pagewidth, pageheight, columns, UTF8String.Alloc(background), UTF8String.Alloc(dest), cb, cbProgressUserData);
	}
}
}
