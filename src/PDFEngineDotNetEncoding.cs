/*
 * Converts text between UTF-8, UTF-16 and the system code page by calling pdfEngine.dll. Each
 * public method copies the caller's TSizeType capacity into a local and pins or allocates the
 * target. The native call updates that local, which is written back to bufSize whatever the error.
 * Strings going in as UTF-8 pass through UTF8String.Alloc. UTF-8 results come back in a byte array
 * and are decoded up to the first zero byte.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine {
    public class CEncoding {
    /// <summary>
    /// These values cross to the native call as the plain numbers 0, 1 and 2, so renumbering them
    /// changes what the native side receives.
    /// </summary>
    public enum PTB_ConvertEUTF16Endian{PTB_ConvertEHostEndian=0,PTB_ConvertELittleEndian=1,PTB_ConvertEBigEndian=2};

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_ConvertUTF8ToUTF16", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_ConvertUTF8ToUTF16(byte* strSource,
			System.UInt16* bufTarget, System.UInt64* bufSize, PTB_ConvertEUTF16Endian utf16Endian);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_ConvertUTF16ToUTF8", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_ConvertUTF16ToUTF8(System.UInt16* strSource, 
		      byte* bufTarget, System.UInt64* bufSize, PTB_ConvertEUTF16Endian utf16Endian);

	/// <summary>
	/// The source string is marshalled as a narrow LPStr, and the UTF-8 result is written into a
	/// byte buffer that the wrapper decodes into the StringBuilder.
	/// </summary>
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_ConvertSysToUTF8", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_ConvertSysToUTF8([MarshalAs(UnmanagedType.LPStr)]String strSource, byte* bufTarget, System.UInt64* bufSize);

	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_ConvertUTF8ToSys", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_ConvertUTF8ToSys(byte* strSource, [MarshalAs(UnmanagedType.LPStr)]StringBuilder bufTarget, System.UInt64* bufSize);

	/// <summary>
	/// bufSize holds the target's capacity in code units; it gets the count written, or the count
	/// needed when the target is too small.
	/// </summary>
	public static unsafe CError.PTB_EError PTB_ConvertUTF8ToUTF16(String strSource, TStringUTF16 bufTarget, TSizeType bufSize, PTB_ConvertEUTF16Endian utf16Endian) {
		System.UInt64 size = bufSize.size;
		CError.PTB_EError err;
		// bufTarget.str stays pinned only for the call, and the native side writes UTF-16 units
		// straight into the caller's storage.
		fixed (System.UInt16* target = bufTarget.str) { err = PTB_ConvertUTF8ToUTF16(UTF8String.Alloc(strSource), target, &size, utf16Endian); }
		bufSize.size = size;
		return err;
	}

	/// <summary>
	/// bufSize holds the target's capacity in bytes and gets the count written or needed.
	/// </summary>
	public static unsafe CError.PTB_EError PTB_ConvertUTF16ToUTF8(TStringUTF16 strSource, StringBuilder bufTarget, TSizeType bufSize, PTB_ConvertEUTF16Endian utf16Endian) {
		System.UInt64 size = bufSize.size;
		CError.PTB_EError err;
		// The byte array is sized to the capacity the caller passed in, so bufSize.size counts
		// bytes here, not characters.
		byte[] target = new byte[size];
		fixed (System.UInt16* source = strSource.str) fixed (byte* t = target) { err = PTB_ConvertUTF16ToUTF8(source, t, &size, utf16Endian); }
		bufSize.size = size;
		// bufTarget is cleared and refilled only on success; on any error it keeps its old text.
		if (err == CError.PTB_EError.PTB_eerrNone) bufTarget.Clear().Append(Encoding.UTF8.GetString(target, 0, Array.IndexOf(target, (byte)0)));
		return err;
	}

	public static unsafe CError.PTB_EError PTB_ConvertSysToUTF8(String strSource, StringBuilder bufTarget, TSizeType bufSize) {
		System.UInt64 size = bufSize.size;
		CError.PTB_EError err;
		byte[] target = new byte[size];
		fixed (byte* t = target) { err = PTB_ConvertSysToUTF8(strSource, t, &size); }
		bufSize.size = size;
		if (err == CError.PTB_EError.PTB_eerrNone) bufTarget.Clear().Append(Encoding.UTF8.GetString(target, 0, Array.IndexOf(target, (byte)0)));
		return err;
	}

	public static unsafe CError.PTB_EError PTB_ConvertUTF8ToSys(String strSource, StringBuilder bufTarget, TSizeType bufSize) {
		System.UInt64 size = bufSize.size;
		// The StringBuilder is marshalled as LPStr, so the marshaller passes a narrow buffer built
		// from its capacity and copies the result back into it; bufSize travels separately.
		CError.PTB_EError err = PTB_ConvertUTF8ToSys(UTF8String.Alloc(strSource), bufTarget, &size);
		bufSize.size = size;
		return err;
	}
    }
}
