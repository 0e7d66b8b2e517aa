/*
 * Relays progress reports from native code to handlers supplied by the host application. Each
 * static field holds at most one .NET handler per callback kind, shared by the whole process. The
 * wrapper methods have the same shape as the Cdecl delegates that native code can call. Each
 * wrapper forwards the counts to the stored handler and wraps the raw uint string id in a
 * TStringID. A wrapper returns the handler's answer, or true when no handler is stored.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ValdeVo.PDFEngine
{
    public partial class CProgress
    {
        /// <summary>
        /// These fields are static, so setting one replaces the handler for every CProgress
        /// instance. A null field makes the matching wrapper report true without calling anything.
        /// </summary>
        protected static PTB_PreflightCB_Net _progressPreflightCB;

        protected static PTB_PRCCB_Net _progressPRCCB;

        protected static PTB_CommonCB_Net _progressCommonCB;

        [return: MarshalAs(UnmanagedType.U1)]
        protected static bool PTB_PreflightCB_Wrapper(uint max, uint current, PTB_EPreflightPart part, uint idStr, IntPtr userData)
        {
            // Starting at true means that when no handler is stored, native code is never told to
            // stop.
            bool result = true;
            if (CProgress._progressPreflightCB != null)
            {
                // The native string id arrives as a uint and is widened to ulong. The value is
                // unchanged, so 42 becomes id 42. A false result from the host handler goes back to
                // native code as a request to cancel.
                result = CProgress._progressPreflightCB(max, current, part, new TStringID(idStr), userData);
            }
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected static bool PTB_PRCCB_Wrapper(uint max, uint current, uint idStr, IntPtr userData)
        {
            bool result = true;
            if (CProgress._progressPRCCB != null)
            {
                // Same flow as the preflight wrapper, but without a part value; for example idStr
                // 7 reaches the handler as a TStringID whose id is 7.
                result = CProgress._progressPRCCB(max, current, new TStringID(idStr), userData);
            }
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected static bool PTB_CommonCB_Wrapper(uint max, uint current, IntPtr userData)
        {
            // This variant carries only the max and current counts, with no string id to wrap.
            bool result = true;
            if (CProgress._progressCommonCB != null)
            {
                result = CProgress._progressCommonCB(max, current, userData);
            }
            return result;
        }

        /// <summary>
        /// The native-facing delegates keep idStr as a raw uint and return bool marshalled as a
        /// single byte, so their signatures line up with the Cdecl callback layout.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected delegate bool PTB_PreflightCB(uint max, uint current, PTB_EPreflightPart part, uint idStr, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected delegate bool PTB_PRCCB(uint max, uint current, uint idStr, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected delegate bool PTB_CommonCB(uint max, uint current, IntPtr userData);

        /// <summary>
        /// These host-facing types differ from the native ones only in receiving a TStringID object
        /// instead of the raw uint.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool PTB_PreflightCB_Net(uint max, uint current, PTB_EPreflightPart part, TStringID idStr, IntPtr userData);

        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool PTB_PRCCB_Net(uint max, uint current, TStringID idStr, IntPtr userData);

        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool PTB_CommonCB_Net(uint max, uint current, IntPtr userData);

        /// <summary>
        /// The part value passes through the wrappers unchanged, so each member's explicit number
        /// decides which stage a handler sees. Reordering the declarations changes nothing, but
        /// renumbering a member changes its meaning.
        /// </summary>
        public enum PTB_EPreflightPart
        {
            PTB_eppExternalCheck = 11,
            PTB_eppFixupNotRequired = 10,
            PTB_eppFixupFailure = 9,
            PTB_eppFixupSuccess = 8,
            PTB_eppPostCheckDone = 7,
            PTB_eppPostCheck = 6,
            PTB_eppFixupDone = 5,
            PTB_eppFixup = 4,
            PTB_eppPreCheckHitProblems = 3,
            PTB_eppPreCheckDone = 2,
            PTB_eppPreCheck = 1,
            PTB_eppPrepare = 0
        }
    }
}
