/*
 * Wraps two native color exports: converting a PDF's colors using a set of configuration files,
 * and extracting ICC profiles through a save callback. For each save callback the wrapper asks the
 * user delegate for a file name and copies it into unmanaged UTF-16 memory. It returns that
 * pointer to the native side. The buffer is kept in a static field and freed only on the next
 * callback, so each returned pointer stays valid until the native code calls again.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine
{
    public class CColors: CProgress 
    {
        // ICC callback
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        unsafe delegate IntPtr PTB_ICCSaveCB(UInt32 currentPath, IntPtr userData);
        /// <summary>
        /// A null return is allowed; Marshal.StringToHGlobalUni turns null into IntPtr.Zero, so the
        /// native side then receives a null pointer.
        /// </summary>
        public unsafe delegate String PTB_ICCSaveCB_Net(TStringID currentPath, IntPtr userData);

        static PTB_ICCSaveCB_Net _iccSaveCB;
        /// <summary>
        /// Owns the last name buffer handed to native code; the buffer remains allocated after the
        /// extraction call returns, until a later callback frees it.
        /// </summary>
        static IntPtr _iccSavePath = IntPtr.Zero;
        /// <summary>
        /// Returns unmanaged memory rather than a managed string, because the native caller reads
        /// the pointer after this method has returned.
        /// </summary>
        static unsafe IntPtr PTB_ICCSaveCB_Wrapper(UInt32 currentPath, IntPtr userData)
        {
            string fullfilename = null;
            if (_iccSaveCB != null)
            {
                TStringID path = new TStringID(currentPath);
                fullfilename = _iccSaveCB(path, userData);
            }

            // Frees the previous buffer before allocating a new one, so at most one buffer is held
            // at any time.
            if (_iccSavePath != IntPtr.Zero) { Marshal.FreeHGlobal(_iccSavePath); }
            _iccSavePath = Marshal.StringToHGlobalUni(fullfilename);

            return _iccSavePath;
        }

        /// <summary>
        /// [In] marks the string array as input only, so nothing is copied back after the call.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_ConvertColors(
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] String[] cfgFiles,
            UInt32 cfgFilesCount,
            [MarshalAs(UnmanagedType.LPWStr)] String srcFile,
            [MarshalAs(UnmanagedType.LPWStr)] String dstFile,
            PTB_CommonCB cbProgress,
            IntPtr cbProgressUserData);

        /// <summary>
        /// Converts the colours of srcFile by the configuration files into dstFile; the count is
        /// taken from the array's length.
        /// </summary>
        public static CError.PTB_EError PTB_ConvertColors(
            String[] cfgFiles,
            String srcFile,
            String dstFile,
            PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            // A null cfgFiles throws at .Length after the progress field has already been
            // replaced; an empty array sends a count of 0.
            return PTB_ConvertColors(cfgFiles, (UInt32)cfgFiles.Length, srcFile, dstFile, cb, cbProgressUserData);
        }

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_ExtractICCProfile(
            [MarshalAs(UnmanagedType.LPWStr)] String src,
            PTB_ICCSaveCB cbIccSave,
            IntPtr cbIccSaveUserData,
            PTB_CommonCB cbProgress,
            IntPtr cbProgressUserData);
        public static CError.PTB_EError PTB_ExtractICCProfile(
            String src,
            PTB_ICCSaveCB_Net cbIccSave,
            IntPtr cbIccSaveUserData,
            PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;

            PTB_CommonCB cb = null;
            if (cbProgress != null) { cb = new PTB_CommonCB(PTB_CommonCB_Wrapper); }

            // The save delegate is stored before the native call, which may invoke the wrapper one
            // or more times.
            _iccSaveCB = cbIccSave;
            PTB_ICCSaveCB cbi = null;
            if (cbIccSave != null) { cbi = new PTB_ICCSaveCB(PTB_ICCSaveCB_Wrapper); }

            return PTB_ExtractICCProfile(src, cbi, cbIccSaveUserData, cb, cbProgressUserData);
        }
    }
}
