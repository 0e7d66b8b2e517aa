/*
 * Exposes the page arranging, splitting and merging operations of pdfEngine.dll as static methods
 * that forward their arguments to the native exports. Each public method stores the caller's
 * managed progress delegate in the static field inherited from CProgress. When that delegate is
 * non-null, it also hands the native code a delegate bound to the inherited static wrapper, and
 * otherwise null. It then returns the native PTB_EError unchanged. Splitting also routes a
 * per-file callback through its own static field and wrapper. Since these fields are static, each
 * call replaces whatever callback an earlier call left there.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine
{
    /// <summary>
    /// Relies on _progressCommonCB and PTB_CommonCB_Wrapper from the base class CProgress, which
    /// every method here uses to relay progress.
    /// </summary>
    public class CArrange : CProgress 
    {
        // page splitting.

        // prototype for custom visit callback
        public delegate void PTB_SplitPDFCB_Net(TStringID idPath, Int32 page, System.IntPtr userData);
        /// <summary>
        /// Native form of the split callback; it is Cdecl to match the DllImport convention, and
        /// the file id stays a raw UInt32 until the wrapper converts it.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        delegate void PTB_SplitPDFCB(UInt32 idFile, Int32 page, System.IntPtr userData);

        /* custom visit callback. it has to be declared static in this class and used internally only. otherwise the c++ backtracking will not work. */
        static PTB_SplitPDFCB_Net _splitPDFCB;
        /// <summary>
        /// The native side calls this during PTB_SplitPDF; it reads the delegate stored in
        /// _splitPDFCB rather than one passed with the call.
        /// </summary>
        static void PTB_SplitPDFCB_Wrapper(UInt32 idFile, Int32 page, System.IntPtr userData)
        {
            // If no managed split callback is stored, the native call is absorbed here and nothing
            // is forwarded.
            if (_splitPDFCB != null)
            {
                // A fresh TStringID is built for every callback, so the user delegate gets its own
                // object for each file.
                TStringID stringPath = new TStringID(idFile);
                _splitPDFCB(stringPath, page, userData);
            }
        }

        /// <summary>
        /// All string paths go as UTF-16 pointers (LPWStr), and the native result comes back
        /// directly as a PTB_EError.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_Impose([MarshalAs(UnmanagedType.LPWStr)] string src, [MarshalAs(UnmanagedType.LPWStr)] string runListFolder, [MarshalAs(UnmanagedType.LPWStr)] string sheetConfigFolder, [MarshalAs(UnmanagedType.LPWStr)] string dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        /// <summary>
        /// Passes runListFile and sheetConfigFile positionally into the slots the native signature
        /// names runListFolder and sheetConfigFolder.
        /// </summary>
        public static CError.PTB_EError PTB_Impose(string src, string runListFile, string sheetConfigFile, string dest, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            // Must be stored before the native call, because the wrapper invoked during that call
            // looks the delegate up in this field.
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            // With a null progress delegate the native side receives a null function pointer,
            // while cbProgressUserData is still passed on.
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            return PTB_Impose(src, runListFile, sheetConfigFile, dest, cb, cbProgressUserData);
        }

        /// <summary>
        /// The bool goes over as one byte (U1) rather than the default four-byte Win32 BOOL, so the
        /// native parameter must be a one-byte bool.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_Booklet([MarshalAs(UnmanagedType.LPWStr)] string src, [MarshalAs(UnmanagedType.U1)] bool cutmarks, [MarshalAs(UnmanagedType.LPWStr)] string dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        public static CError.PTB_EError PTB_Booklet(string src, [MarshalAs(UnmanagedType.U1)] bool cutmarks, string dest, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            return PTB_Booklet(src, cutmarks, dest, cb, cbProgressUserData);
        }

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_NUp([MarshalAs(UnmanagedType.LPWStr)] string src, UInt16 vtimes, UInt16 htimes, double distance, [MarshalAs(UnmanagedType.U1)] bool cutmarks, [MarshalAs(UnmanagedType.LPWStr)] string dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        /// <summary>
        /// vtimes and htimes are UInt16, so each count is limited to 0..65535 before it reaches the
        /// native code; distance passes as a double.
        /// </summary>
        public static CError.PTB_EError PTB_NUp(string src, UInt16 vtimes, UInt16 htimes, double distance, [MarshalAs(UnmanagedType.U1)] bool cutmarks, string dest, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            return PTB_NUp(src, vtimes, htimes, distance, cutmarks, dest, cb, cbProgressUserData);
        }

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_FillPage([MarshalAs(UnmanagedType.LPWStr)] string src, double pagewidth, double pageheight, double distance, [MarshalAs(UnmanagedType.U1)] bool cutmarks, [MarshalAs(UnmanagedType.LPWStr)] string dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        /// <summary>
        /// The page width, height and distance pass through as raw doubles; this method performs no
        /// unit conversion or range check.
        /// </summary>
        public static CError.PTB_EError PTB_FillPage(string src, double pagewidth, double pageheight, double distance, [MarshalAs(UnmanagedType.U1)] bool cutmarks, string dest, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            return PTB_FillPage(src, pagewidth, pageheight, distance, cutmarks, dest, cb, cbProgressUserData);
        }


        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_ReaderSpreads([MarshalAs(UnmanagedType.LPWStr)] string src, [MarshalAs(UnmanagedType.LPWStr)] string dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        /// <summary>
        /// Takes only source and destination paths plus progress, with the same store, wrap and
        /// forward steps as the other methods.
        /// </summary>
        public static CError.PTB_EError PTB_ReaderSpreads(string src, string dest, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            return PTB_ReaderSpreads(src, dest, cb, cbProgressUserData);
        }

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_SplitHalf([MarshalAs(UnmanagedType.LPWStr)] string src, [MarshalAs(UnmanagedType.LPWStr)] string dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        public static CError.PTB_EError PTB_SplitHalf(string src, string dest, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            return PTB_SplitHalf(src, dest, cb, cbProgressUserData);
        }

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_StepRepeat([MarshalAs(UnmanagedType.LPWStr)] string src, UInt16 vtimes, UInt16 htimes, double distance, [MarshalAs(UnmanagedType.U1)] bool cutmarks, [MarshalAs(UnmanagedType.LPWStr)] string dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        /// <summary>
        /// Has the same parameter list and marshalling as PTB_NUp, but forwards to a different
        /// native export.
        /// </summary>
        public static CError.PTB_EError PTB_StepRepeat(string src, UInt16 vtimes, UInt16 htimes, double distance, [MarshalAs(UnmanagedType.U1)] bool cutmarks, string dest, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            return PTB_StepRepeat(src, vtimes, htimes, distance, cutmarks, dest, cb, cbProgressUserData);
        }

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_Slice([MarshalAs(UnmanagedType.LPWStr)] string src, [MarshalAs(UnmanagedType.LPWStr)] string kfp, [MarshalAs(UnmanagedType.LPWStr)] string destUpper, [MarshalAs(UnmanagedType.LPWStr)] string destLower, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        /// <summary>
        /// Produces two outputs, destUpper and destLower, from one source; kfp is forwarded as a
        /// wide string without interpretation.
        /// </summary>
        public static CError.PTB_EError PTB_Slice(string src, string kfp, string destUpper, string destLower, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            return PTB_Slice(src, kfp, destUpper, destLower, cb, cbProgressUserData);
        }

        /// <summary>
        /// Unlike every other string here, scheme is marshalled as LPStr, a single-byte ANSI
        /// string, so characters outside the system ANSI code page do not reach the native side
        /// intact.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_SplitPDF([MarshalAs(UnmanagedType.LPWStr)] string src, [MarshalAs(UnmanagedType.LPStr)] string scheme, [MarshalAs(UnmanagedType.LPWStr)] string destToken, UInt16 destDigits, [MarshalAs(UnmanagedType.LPWStr)] string destFolder, PTB_SplitPDFCB cbSplitPDF, IntPtr cbSplitPDFUserData, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        /// <summary>
        /// destToken, destDigits and destFolder are forwarded untouched; destDigits is a UInt16.
        /// </summary>
        public static CError.PTB_EError PTB_SplitPDF(string src, string splitscheme, string destToken, UInt16 destDigits, string destFolder, PTB_SplitPDFCB_Net cbSplitPDF, IntPtr cbSplitPDFUserData, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            // Both callbacks are stored before the native call starts, because either wrapper may
            // run while it executes.
            _splitPDFCB = cbSplitPDF;
            PTB_SplitPDFCB cbs = null;
            if (cbSplitPDF != null) { cbs = new PTB_SplitPDFCB(PTB_SplitPDFCB_Wrapper); }

            _progressCommonCB = cbProgress;
            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            // Each callback travels with its own user data pointer, so split and progress
            // callbacks can carry different contexts.
            return PTB_SplitPDF(src, splitscheme, destToken, destDigits, destFolder, cbs, cbSplitPDFUserData, cb, cbProgressUserData);
        }

        // merging.

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_MergePDF([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] srcFilesFolders, UInt32 srcFilesFoldersCount, [MarshalAs(UnmanagedType.LPWStr)] string dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);
        /// <summary>
        /// Joins the files, and the PDF files of each folder, into dest; the count is taken from the
        /// array's length.
        /// </summary>
        public static CError.PTB_EError PTB_MergePDF(string[] srcFilesFolders, string dest, PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            // The progress field is overwritten before Length is read, so a null array throws
            // NullReferenceException after the field has already changed.
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            // The count comes from the array itself; an empty array sends 0 together with a
            // pointer to an empty array.
            return PTB_MergePDF(srcFilesFolders, (UInt32)srcFilesFolders.Length, dest, cb, cbProgressUserData);
        }
    }
}
