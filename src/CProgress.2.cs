using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace ValdeVo.PDFEngine
{
    public class CProgress
    {
        internal CProgress() { }

        /// <summary>
        /// Returned from the progress callback to the native engine; member order fixes the integer
        /// values, so it must not be reordered.
        /// </summary>
        public enum PTB_ECommonCBStatus
        {
            PTB_eCommonCBStatusRestart,
            PTB_eCommonCBStatusOK,
            PTB_eCommonCBStatusAbort
        }

        /// <summary>
        /// msg arrives as an untyped native pointer and is converted to a managed string only in
        /// the wrapper.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate PTB_ECommonCBStatus PTB_CommonCB(float progress, void* msg, IntPtr userData);

        public delegate PTB_ECommonCBStatus PTB_CommonCB_Net(float progress, string msg, IntPtr userData);
        internal static PTB_CommonCB_Net _progressCommonCB;
		internal unsafe static PTB_ECommonCBStatus PTB_CommonCB_Wrapper(float progress, void* msg, IntPtr userData)
        {
            // With no managed callback registered the wrapper returns OK, so the native engine
            // continues rather than aborting.
            if (_progressCommonCB != null)
            {
                string msgConv = Module1.jD((sbyte*)msg);
                return _progressCommonCB(progress, msgConv, userData);
            }
            else
                return PTB_ECommonCBStatus.PTB_eCommonCBStatusOK;
        }
	}
}
