/*
 * Wraps the native preflight certificate exports: embedding from a result id, validating a
 * document through a callback, and removing a certificate into a destination file. Validation
 * stores the caller's delegate in a static field. It then gives the native code a Cdecl delegate
 * bound to a static wrapper, which wraps each of the seven UInt64 string ids in a TStringID before
 * calling that delegate. The two enums carry the integer values the native callback passes for
 * status and result.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine
{
    /// <summary>
    /// Class to embed or remove or validate a preflight certificate in a pdf.
    /// </summary>
    public class CCertify: CProgress
    {
        // prototype for custom visit callback
        public enum PTB_EPCertStatus
        {
            /// <summary>
            /// Only the first two members have explicit values; the rest count up from 1, so
            /// PTB_ecsInvalidDocUnchanged is 4. The numbers must match what the native callback
            /// sends.
            /// </summary>
            PTB_ecsError = 0,
            PTB_ecsValidDocChanged = 1,
            PTB_ecsValidDocUnchanged,
            PTB_ecsInvalidDocChanged,
            PTB_ecsInvalidDocUnchanged
        }
        public enum PTB_EPCertResults
        {
            /// <summary>
            /// The values are implicit: errors 0, warnings 1, infos 2.
            /// </summary>
            PTB_ecrErrors = 0,
            PTB_ecrWarnings,
            PTB_ecrInfos
        }
        /// <summary>
        /// Native callback signature, in which the seven text fields arrive as UInt64 string ids
        /// and are not yet wrapped.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        delegate void PTB_PCertCB(PTB_EPCertStatus status, UInt64 profile_name, UInt64 profile_creator, UInt64 profile_creator_version, UInt64 profile_fingerprint, PTB_EPCertResults result, UInt64 preflight_results_string, UInt64 preflight_results_description, UInt64 preflight_executed_date, IntPtr userData);
        public delegate void PTB_PCertCB_Net(PTB_EPCertStatus status, TStringID profile_name, TStringID profile_creator, TStringID profile_creator_version, TStringID profile_fingerprint, PTB_EPCertResults result, TStringID preflight_results_string, TStringID preflight_results_description, TStringID preflight_executed_date, IntPtr userData);

        /* custom visit callback. it has to be declared static in this class and used internally only. otherwise the c++ backtracking will not work. */
        static PTB_PCertCB_Net _pcertCB;
        /// <summary>
        /// Converts the seven ids into TStringID objects; status, result and userData go to the
        /// user delegate as they came.
        /// </summary>
        static void PTB_PCertCB_Wrapper(PTB_EPCertStatus status, UInt64 profile_name, UInt64 profile_creator, UInt64 profile_creator_version, UInt64 profile_fingerprint, PTB_EPCertResults result, UInt64 preflight_results_string, UInt64 preflight_results_description, UInt64 preflight_executed_date, IntPtr userData)
        {
            // Without a stored delegate the callback does nothing, which happens only if native
            // code calls back after a null was passed.
            if (_pcertCB != null)
            {
                TStringID profileName = new TStringID(profile_name);
                TStringID profileCreator = new TStringID(profile_creator);
                TStringID profileCreatorVersion = new TStringID(profile_creator_version);
                TStringID profileFingerprint = new TStringID(profile_fingerprint);
                TStringID preflightResultsString = new TStringID(preflight_results_string);
                TStringID preflightResultsDescription = new TStringID(preflight_results_description);
                TStringID preflightExecutedDate = new TStringID(preflight_executed_date);
                _pcertCB(status, profileName, profileCreator, profileCreatorVersion, profileFingerprint, result, preflightResultsString, preflightResultsDescription, preflightExecutedDate, userData);
            }
        }

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_PCertEmbed(UInt64 idResult, [MarshalAs(UnmanagedType.LPWStr)] string dest);
        /// <summary>
        /// Unwraps the TResultID to its raw UInt64 id for the native export.
        /// </summary>
        public static CError.PTB_EError PTB_PCertEmbed(TResultID idResult, string dest)
        {
            return PTB_PCertEmbed(idResult.id, dest);
        }

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_PCertValidate([MarshalAs(UnmanagedType.LPWStr)] string doc, PTB_PCertCB cbCertify, IntPtr cbCertifyUserData);
        public static CError.PTB_EError PTB_PCertValidate(string doc, PTB_PCertCB_Net cbCertify, IntPtr cbCertifyUserData)
        {
            // Stored before the native call so the wrapper finds it when validation reports back.
            _pcertCB = cbCertify;

            PTB_PCertCB cb = null;
            if (cbCertify != null) { cb = new PTB_PCertCB(PTB_PCertCB_Wrapper); }

            return PTB_PCertValidate(doc, cb, cbCertifyUserData);
        }

        /// <summary>
        /// The EntryPoint rename is required because a public method named PTB_PCertRemove with the
        /// same (string, string) parameters could not coexist with an extern of that name.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PCertRemove", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe CError.PTB_EError PTB_PCertRemoveNative([MarshalAs(UnmanagedType.LPWStr)] string doc, [MarshalAs(UnmanagedType.LPWStr)] string dest);
        public static CError.PTB_EError PTB_PCertRemove(string doc, string dest)
        {
            return PTB_PCertRemoveNative(doc, dest);
        }
    }
}
