using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine {
    /// <summary>
    /// Access to engine-owned strings, identified by 64-bit IDs.
    /// </summary>
    public class CStrings {
    // Check valid
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_IsValidStringID", ExactSpelling = true)]
	private static extern bool PTB_IsValidStringID(System.UInt64 id);

    /// <summary>
    /// Forwards the raw id, so a TStringID built from a 32-bit callback value is widened here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I1)]
    public static bool PTB_IsValidStringID(TStringID strID) {
        return PTB_IsValidStringID(strID.id);
    }

	/// <summary>
	/// Length and Get both report sizes through a UInt64 pointer, and Get also writes into a
	/// caller-owned byte buffer.
	/// </summary>
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_StringLength", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_StringLength(System.UInt64 id, System.UInt64* size);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_StringGet", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_StringGet(System.UInt64 id, byte* buf, System.UInt64* size);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_StringRelease", ExactSpelling = true)]
	private static extern CError.PTB_EError PTB_StringRelease(System.UInt64 id);

    /// <summary>
    /// After release the ID is no longer valid. Call this only once per string.
    /// </summary>
    public static CError.PTB_EError PTB_StringRelease(TStringID id) {
        return PTB_StringRelease(id.id);
    }

	/// <summary>
	/// Combines Get and Release, so the ID must not be released again afterwards.
	/// </summary>
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_StringGetAndRelease", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_StringGetAndRelease(System.UInt64 id, byte* buf, System.UInt64* size);
}
}
