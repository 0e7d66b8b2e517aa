/*
 * Reads strings held by pdfEngine.dll through 64-bit ids wrapped in TStringID. A caller asks
 * PTB_StringLength for the UTF-8 byte count and puts it in a TSizeType. It then calls
 * PTB_StringGet or PTB_StringGetAndRelease, and both run through StringGet. Strings read without
 * release can be freed afterwards with PTB_StringRelease.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine {
    public class CStrings {
    // Check valid
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_IsValidStringID", ExactSpelling = true)]
	[return: MarshalAs(UnmanagedType.I1)]
	private static extern bool PTB_IsValidStringID(System.UInt64 id);

    public static bool PTB_IsValidStringID(TStringID strID) {
        return PTB_IsValidStringID(strID.id);
    }

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_StringLength", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_StringLength(System.UInt64 id, System.UInt64* size);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_StringGet", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_StringGet(System.UInt64 id, byte* buf, System.UInt64* size);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_StringRelease", ExactSpelling = true)]
	private static extern CError.PTB_EError PTB_StringRelease(System.UInt64 id);

    public static CError.PTB_EError PTB_StringRelease(TStringID id) {
        return PTB_StringRelease(id.id);
    }

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_StringGetAndRelease", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_StringGetAndRelease(System.UInt64 id, byte* buf, System.UInt64* size);

    /// <summary>
    /// Gives the byte count of the string's UTF-8 text, terminating zero included.
    /// </summary>
    public static unsafe CError.PTB_EError PTB_StringLength(TStringID id, TSizeType size) {
        // len starts at 0 and is written back to size even when err reports a failure.
        System.UInt64 len = 0;
        CError.PTB_EError err = PTB_StringLength(id.id, &len);
        size.size = len;
        return err;
    }

    /// <summary>
    /// size holds the buffer's capacity in bytes. When it is too small, size gets the count needed
    /// and str stays null.
    /// </summary>
    public static CError.PTB_EError PTB_StringGet(TStringID id, out String str, TSizeType size) {
        return StringGet(id, out str, size, false);
    }

    /// <summary>
    /// As PTB_StringGet, then releases the id; a buffer too small keeps the string.
    /// </summary>
    public static CError.PTB_EError PTB_StringGetAndRelease(TStringID id, out String str, TSizeType size) {
        return StringGet(id, out str, size, true);
    }

    private static unsafe CError.PTB_EError StringGet(TStringID id, out String str, TSizeType size, bool release) {
        // The managed buffer has exactly the capacity the caller gave; a zero capacity makes it
        // empty, and fixed then passes a null pointer.
        byte[] buf = new byte[size.size];
        System.UInt64 len = size.size;
        CError.PTB_EError err;
        fixed (byte* p = buf) {
            // One helper serves both entry points: release picks the native function, and len goes
            // in as the capacity and comes back as the count the native side reported.
            err = release ? PTB_StringGetAndRelease(id.id, p, &len) : PTB_StringGet(id.id, p, &len);
        }
        size.size = len;
        str = null;
        // str is decoded only on success, up to the first zero byte: for a buffer holding
        // 'a','b','c',0, IndexOf returns 3 and str becomes "abc".
        if (err == CError.PTB_EError.PTB_eerrNone) str = Encoding.UTF8.GetString(buf, 0, Array.IndexOf(buf, (byte)0));
        return err;
    }
}
}
