/*
 * Wraps creation and disposal of a PRC engine in pdfEngine.dll. PTB_PRCEngineCreate writes the
 * native 64-bit id into a TEngineID, and PTB_PRCEngineDispose hands that same id back to the
 * native side.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine {
    public class CPRC : CProgress {
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_PRCEngineCreate", ExactSpelling = true)] unsafe
	private static extern CError.PTB_EError PTB_PRCEngineCreate(System.UInt64* idEng);

	// After disposing the engine will be invalid
	[DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "PTB_PRCEngineDispose", ExactSpelling = true)]
	private static extern CError.PTB_EError PTB_PRCEngineDispose(System.UInt64 idEng);

    /// <summary>
    /// Fills idEngine with the id of a new PRC engine.
    /// </summary>
    public static unsafe CError.PTB_EError PTB_PRCEngineCreate(TEngineID idEngine) {
        // id starts at 0 and is copied into idEngine whatever err is, so a failed call that never
        // writes id leaves idEngine.id at 0.
        System.UInt64 id = 0;
        CError.PTB_EError err = PTB_PRCEngineCreate(&id);
        idEngine.id = id;
        return err;
    }

    public static CError.PTB_EError PTB_PRCEngineDispose(TEngineID idEngine) {
        return PTB_PRCEngineDispose(idEngine.id);
    }
}
}
