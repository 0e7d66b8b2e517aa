/*
 * Wraps the native PDF engine's preflight, meta profile, PDF/A check and convert, report and
 * dynamic parameter entry points in static methods that take managed strings, typed ids and
 * managed callbacks. The preflight, meta profile, check and convert methods each run their native
 * call inside PTB_WithProfile. That helper creates a PRC engine, imports the profile file, finds
 * the profile or meta profile id and disposes the engine after the body returns. Managed callbacks
 * are kept in static fields, and the engine gets private Cdecl wrappers that read those fields,
 * turn raw ids into TResultID, THitID or TStringID objects and names into text, and then call
 * them. Because the fields are static, each call replaces the callbacks stored by the one before
 * it. Results come back as a raw id in idResult.id, which the report methods and
 * PTB_PreflightRelease take.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine
{
    public partial class CPreflight : CProgress
    {
        /// <summary>
        /// Bit flags that the bool overloads of PTB_Preflight OR into the UInt32 flags they hand
        /// on. PTB_epfNone is 0, so with no option set the engine gets 0; FontQuickEmbed together
        /// with UncompressImages gives 2 | 4 = 6.
        /// </summary>
        public enum PTB_EPreflightFlags
        {
            PTB_epfNone,
            PTB_epfNoOptimization = 1 << 0,
            PTB_epfFontQuickEmbed = 1 << 1,
            PTB_epfUncompressImages = 1 << 2,
            PTB_epfAnalyzeOnly = 1 << 3,
            PTB_epfCertify = 1 << 4,
        };
        /// <summary>
        /// Bit flags for the UInt32 flags of PTB_ConvertPDFA. The bool overload sets
        /// NoXMPMetadataRemoval and NoFlattenTransparency when its removexmpmetadata and
        /// flattentransparency arguments are false, so passing both as false yields 2 | 4 = 6 and
        /// passing both as true yields 0.
        /// </summary>
        public enum PTB_EConvertPDFAFlags
        {
            PTB_ecpfNone,
            PTB_ecpfNoOptimization = 1 << 0,
            PTB_ecpfNoXMPMetadataRemoval = 1 << 1,
            PTB_ecpfNoFlattenTransparency = 1 << 2,
            PTB_ecpfForceConvRedistill = 1 << 3,
            PTB_ecpfForceConvPageToImage = 1 << 4,
            PTB_ecpfForceConvDocToImage = 1 << 5,
        };
        /// <summary>
        /// Members are numbered 0 to 7 in declaration order and cross to the engine as plain
        /// integers. Both the check and convert calls take them, and the save callback gets them
        /// back, so reordering the members changes what the engine reads.
        /// </summary>
        public enum PTB_EPDFAVersion
        {
            PTB_epdfa1a_2005,
            PTB_epdfa1b_2005,
            PTB_epdfa2a,
            PTB_epdfa2b,
            PTB_epdfa2u,
            PTB_epdfa3a,
            PTB_epdfa3b,
            PTB_epdfa3u,
        };
        /// <summary>
        /// Detail level handed unchanged to the native PTB_Report as its details argument, numbered
        /// 0 to 2 in declaration order.
        /// </summary>
        public enum PTB_EResultDetails
        {
            PTB_eNoDetails,
            PTB_eImportantDetails,
            PTB_eAllDetails,
        };
        /// <summary>
        /// The explicit values fall into blocks: 0–1, 256–259, 512–518, 768 and 1024. The value is
        /// passed to the native PTB_Report as it stands, so renumbering a member changes the report
        /// the engine is asked for.
        /// </summary>
        public enum PTB_EReportType
        {
            PTB_eTextSummary = 0,
            PTB_eTextResults = 1,
            PTB_eXMLResults = 256,
            PTB_eXMLResults_V2 = 257,
            PTB_eXSLT = 258,
            PTB_eXMLMetadata = 259,
            PTB_ePDFBreakout = 512,
            PTB_ePDFSummary = 513,
            PTB_ePDFResult = 514,
            PTB_ePDFImageMask = 515,
            PTB_ePDFComment = 516,
            PTB_ePDFLayer = 517,
            PTB_eInventory = 518,
            PTB_eHTML = 768,
            PTB_eCChip = 1024,
        };
        /// <summary>
        /// Bit masks combined with | into the UInt32 parts of PTB_Report, which needs a cast to
        /// uint. For example, PTB_eHits | PTB_ePage | PTB_eDoc is 0x7. The masks from 0x100 to
        /// 0x1000000 each hold a single distinct bit, so any combination of them can be told apart.
        /// </summary>
        public enum PTB_EResultParts
        {
            PTB_eHits = 0x00000001,
            PTB_ePage = 0x00000002,
            PTB_eDoc = 0x00000004,
            PTB_eICCNames = 0x00000008,
            PTB_eSpotNames = 0x00000010,
            PTB_eFontNames = 0x00000020,
            PTB_eWithSummary = 0x00000040,
            PTB_eExtImgMask = 0x00000080,

            PTB_eInvFonts = 0x00000100,
            PTB_eInvColors = 0x00000200,
            PTB_eInvSmoothShades = 0x00000400,
            PTB_eInvPattern = 0x00000800,
            PTB_eInvImages = 0x00001000,
            PTB_eInvFormXObjects = 0x00002000,
            PTB_eInvXMP = 0x00004000,
            PTB_eInvAdvancedXMP = 0x00008000,

            PTB_eHTMLasMHT = 0x00010000,
            PTB_eHTMLNoIcons = 0x00020000,
            PTB_eHTMLNoExplanations = 0x00040000,
            PTB_eHTMLNoCorrections = 0x00080000,
            PTB_eHTMLNoDetails = 0x00100000,
            PTB_eHTMLOpenResults = 0x00200000,

            PTB_eHideInfos = 0x00400000,
            PTB_eHideWarnings = 0x00800000,
            PTB_eHideErrors = 0x01000000
        };
        /// <summary>
        /// Return value of the hit callback that decides how the engine goes on. The values are 0,
        /// 1 and 3, and no member has the value 2. PTB_HitCB_Wrapper returns PTB_ehcbrContinue when
        /// no managed callback is stored.
        /// </summary>
        public enum PTB_EHitCBResult
        {
            PTB_ehcbrCancel,
            PTB_ehcbrContinue,
            PTB_ehcbrSkipDetails = 3,
        };
        /// <summary>
        /// State of a fixup, handed through PTB_FixupCB_Wrapper to the managed fixup callback
        /// unchanged, numbered 0 to 2.
        /// </summary>
        public enum PTB_EFixupState
        {
            PTB_efsFixupSuccess,
            PTB_efsFixupFailure,
            PTB_efsFixupNotRequired,
        };
        /// <summary>
        /// State passed unchanged to the managed sequence callback, numbered 0 to 7 in declaration
        /// order, with PTB_essBegin as 0.
        /// </summary>
        public enum PTB_ESequenceState
        {
            PTB_essBegin,
            PTB_essNone,
            PTB_essInfo,
            PTB_essWarning,
            PTB_essError,
            PTB_essSuccess,
            PTB_essFailure,
            PTB_essEnd,
        };
        /// <summary>
        /// Reason given to the sequence save callback, which then chooses the path where the engine
        /// writes the document.
        /// </summary>
        public enum PTB_ESequenceReason
        {
            PTB_esrSequenceStep,
            PTB_esrSequenceReport,
            PTB_esrSequenceAction,
        };
        /// <summary>
        /// Line ending choice for text reports, passed unchanged to the native PTB_Report.
        /// </summary>
        public enum PTB_ETextLineEndings
        {
            PTB_eCR,
            PTB_eLF,
            PTB_eCRLF,
        };
        /// <summary>
        /// Text encoding for reports, passed unchanged to the native PTB_Report, numbered 0 to 2.
        /// </summary>
        public enum PTB_ETextEncoding
        {
            PTB_eUTF8,
            PTB_eUTF16BE,
            PTB_eUTF16LE,
        };
        /// <summary>
        /// Reason the save callback is asked for a path, with explicit values 0 to 4, handed
        /// through PTB_SaveCB_Wrapper unchanged.
        /// </summary>
        public enum PTB_ESaveAsReason
        {
            PTB_esarDirty = 0,
            PTB_esarReadOnly = 1,
            PTB_esarAlways = 2,
            PTB_esarFixupSuccess = 3,
            PTB_esarFixupError = 4,
        };
        /// <summary>
        /// PDF/X outcome given to the save callback; PTB_esarxNone is 0 and the rest follow as 1
        /// and 2.
        /// </summary>
        public enum PTB_ESaveAsReasonPDFX
        {
            PTB_esarxNone = 0,
            PTB_esarxSuccess,
            PTB_esarxError,
        };
        /// <summary>
        /// PDF/X version given to the save callback together with the PDF/X reason, with explicit
        /// values 0 to 4.
        /// </summary>
        public enum PTB_EPDFXVersion
        {
            PTB_epdfx1a_2001 = 0,
            PTB_epdfx3_2002 = 1,
            PTB_epdfx1a_2003 = 2,
            PTB_epdfx3_2003 = 3,
            PTB_epdfx4 = 4,
        };
        /// <summary>
        /// PDF/A outcome given to the save callback; PTB_esaraNone is 0 and the rest follow as 1
        /// and 2.
        /// </summary>
        public enum PTB_ESaveAsReasonPDFA
        {
            PTB_esaraNone = 0,
            PTB_esaraSuccess,
            PTB_esaraError,
        };
        /// <summary>
        /// Rule severity handed to the hit callback. It starts at 1, so a 0 from the engine would
        /// arrive with no named member.
        /// </summary>
        public enum PTB_PRCERuleCheckSeverity
        {
            PTB_PRCErcsInfo = 1,
            PTB_PRCErcsWarning = 2,
            PTB_PRCErcsError = 3,
        };

        /// <summary>
        /// These are public static fields, not constants, so they can be reassigned. The overloads
        /// below pass uint.MaxValue literally for hit limits and the last page, so changing these
        /// fields does not change what the overloads send.
        /// </summary>
        public static uint PTB_MAX_END_PAGE = uint.MaxValue;
        public static uint PTB_MAX_REPORT_NUM = uint.MaxValue;
        public static uint PTB_MAX_HIT_NUM = uint.MaxValue;


        /// <summary>
        /// Native form of the fixup callback. It carries raw engine, fixup and reason ids, and its
        /// Cdecl attribute must match how the engine calls it; PTB_FixupCB_Wrapper is the only
        /// method of this shape handed to the engine.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void PTB_FixupCB(UInt64 idEng, UInt64 idFxup, PTB_EFixupState state, UInt64 idReason, IntPtr userData);
        /// <summary>
        /// Managed form that PTB_FixupCB_Wrapper calls. It receives the fixup's name as text, while
        /// the reason stays a TStringID whose text is not read here.
        /// </summary>
        public delegate void PTB_FixupCB_Net(string fixupName, PTB_EFixupState state, TStringID idReason, IntPtr userData);

        /// <summary>
        /// Native hit callback with raw ids. Its return value tells the engine whether to cancel,
        /// continue or skip details.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate PTB_EHitCBResult PTB_HitCB(UInt64 idEng, UInt64 idProf, UInt64 idRule, UInt64 idResult, UInt64 idHit, PTB_PRCERuleCheckSeverity ruleSev, UInt32 pageNum, IntPtr userData);
        /// <summary>
        /// Managed hit callback. The wrapper replaces the engine and profile ids with nothing and
        /// replaces the rule id with the rule's name.
        /// </summary>
        public delegate PTB_EHitCBResult PTB_HitCB_Net(TResultID idResult, string ruleName, THitID idHit, PTB_PRCERuleCheckSeverity ruleSev, UInt32 pageNum, IntPtr userData);

        /// <summary>
        /// Native dynamic parameter callback that passes a raw parameter id;
        /// PTB_PRCDynParamCB_Wrapper matches it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void PTB_PRCDynParamCB(UInt64 idParam, IntPtr userData);
        /// <summary>
        /// Managed form that gets the parameter id as a TDynParamID, ready for
        /// PTB_PRCGetDynParamData and PTB_PRCSetDynParamValueString.
        /// </summary>
        public delegate void PTB_PRCDynParamCB_Net(TDynParamID idParam, IntPtr userData);

        /// <summary>
        /// The underlying type is uint because 0xA0u &lt;&lt; 24 is 0xA0000000 = 2684354560, which
        /// is above int.MaxValue. PTB_PRCEdtName is (1 &lt;&lt; 24) + 1 = 16777217, and the three
        /// dynamic parameter members are 0xA0000001 to 0xA0000003.
        /// </summary>
        public enum PTB_PRCEDataType : uint
        {
            PTB_PRCEdtName = (1 << 24) + 1,
            PTB_PRCEdtDynParamKey = (0xA0u << 24) + 1,
            PTB_PRCEdtDynParamDefValue = (0xA0u << 24) + 2,
            PTB_PRCEdtDynParamName = (0xA0u << 24) + 3,
        };
        /// <summary>
        /// Dynamic parameter callback of the latest PTB_Preflight or PTB_PreflightMetaProfile call,
        /// read by PTB_PRCDynParamCB_Wrapper while the engine runs. It is set to the argument even
        /// when that is null.
        /// </summary>
        private static PTB_PRCDynParamCB_Net _dynParamCB = null;

        /// <summary>
        /// Called by PTB_PRCEnumProfiles with each profile id; PTB_PRCEnumProfCallback_Net stores
        /// the id into a GCHandle passed as userDat.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void PTB_PRCEnumProfCallback(UInt64 idEng, UInt64 idProf, IntPtr userDat);

        /// <summary>
        /// Meta profile counterpart of PTB_PRCEnumProfCallback, used by PTB_WithProfile when meta
        /// is true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void PTB_PRCEnumMPrfCallback(UInt64 idEng, UInt64 idMPrf, IntPtr userDat);

        /// <summary>
        /// Native sequence callback. Any of the profile, rule, fixup and action ids may be 0, and
        /// PTB_SequenceCB_Wrapper skips the name lookup for those.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void PTB_SequenceCB(UInt64 idEng, UInt64 idProf, UInt64 idRule, UInt64 idFxup, UInt64 idActn, PTB_ESequenceState state, IntPtr userData);
        public delegate void PTB_SequenceCB_Net(string profile, string rule, string fixup, string action, PTB_ESequenceState state, IntPtr userData);
        /// <summary>
        /// Sequence callback of the latest PTB_PreflightMetaProfile call, read by
        /// PTB_SequenceCB_Wrapper.
        /// </summary>
        private static PTB_SequenceCB_Net _sequenceCB = null;

        /// <summary>
        /// Native sequence save callback. It returns a UTF-8 path as byte*, which
        /// PTB_SequenceSaveCB_Wrapper gets from UTF8String.Alloc.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate byte* PTB_SequenceSaveCB(PTB_ESequenceReason reason, UInt64 idCurrentPath, IntPtr userData);
        public delegate string PTB_SequenceSaveCB_Net(PTB_ESequenceReason reason, TStringID idCurrentPath, IntPtr userData);
        /// <summary>
        /// Sequence save callback of the latest PTB_PreflightMetaProfile call, read by
        /// PTB_SequenceSaveCB_Wrapper.
        /// </summary>
        private static PTB_SequenceSaveCB_Net _sequenceSaveCB = null;

        /// <summary>
        /// Native save callback. The engine passes the result id, the general, PDF/X and PDF/A
        /// reasons and versions, and the current path as a string id, and it takes back a path as
        /// byte*.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate byte* PTB_SaveCB(UInt64 idResult, PTB_ESaveAsReason reason, PTB_ESaveAsReasonPDFX reasonPDFX, PTB_EPDFXVersion versionPDFX, PTB_ESaveAsReasonPDFA reasonPDFA, PTB_EPDFAVersion versionPDFA, UInt64 currentPath, IntPtr userData);
        /// <summary>
        /// Managed save callback. Its string return value goes through UTF8String.Alloc in
        /// PTB_SaveCB_Wrapper before the engine sees it.
        /// </summary>
        public delegate string PTB_SaveCB_Net(TResultID idResult, PTB_ESaveAsReason reason, PTB_ESaveAsReasonPDFX reasonPDFX, PTB_EPDFXVersion versionPDFX, PTB_ESaveAsReasonPDFA reasonPDFA, PTB_EPDFAVersion versionPDFA, TStringID idCurrentPath, IntPtr userData);

        /// <summary>
        /// Native PDF/A check. It takes doc as a UTF-8 byte* and writes the result id through
        /// idResult. CharSet has no effect on these arguments, since no string is marshaled.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_CheckPDFA", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_CheckPDFA(byte* doc, PTB_EPDFAVersion version, PTB_HitCB cbHit, IntPtr cbHitUserData, PTB_PreflightCB cbProgress, IntPtr cbProgressUserData, UInt64 idEng, UInt64 idProf, UInt64* idResult, IntPtr reserved);

        /// <summary>
        /// Checks the document against the PDF/A version; a custom profile, when given, is imported
        /// into a PRC engine as PTB_Preflight does and its rules run too.
        /// </summary>
        public static unsafe CError.PTB_EError PTB_CheckPDFA(string doc, PTB_EPDFAVersion version, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, string customProfilePath, TResultID idResult, IntPtr reserved)
        {
            // With customProfilePath null, PTB_WithProfile creates no engine and the lambda gets 0
            // for both idEng and idProf, which the native check then receives.
            return PTB_WithProfile(customProfilePath, false, false, (idEng, idProf) =>
            {
                // Fixup and save are passed as null, so this call also clears any _fixupCB and
                // _saveCB stored by an earlier preflight or convert. cbF and cbS come back null
                // and are not used.
                PTB_StoreCallbacks(null, cbHit, cbProgress, null, out PTB_FixupCB cbF, out PTB_HitCB cbH, out PTB_PreflightCB cbP, out PTB_SaveCB cbS);

                UInt64 idRes = 0;
                // doc goes through UTF8String.Alloc because the native side takes a byte*. The
                // wrapper delegates set up above are handed over only if a managed callback was
                // given.
                CError.PTB_EError err = PTB_CheckPDFA(UTF8String.Alloc(doc), version, cbH, cbHitUserData, cbP, cbProgressUserData, idEng, idProf, &idRes, reserved);
                // The result id is copied even when err is not PTB_eerrNone, so idResult.id is
                // whatever the engine left in idRes, or 0 if it wrote nothing.
                idResult.id = idRes;
                return err;
            });
        }

        /// <summary>
        /// Native report writer. It takes the result id, the destination and an external resource
        /// as UTF-8 byte*, and a page range.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_Report", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_Report(UInt64 idResult, byte* dest, PTB_EReportType type, PTB_ETextLineEndings txtending, PTB_ETextEncoding txtencode, UInt32 parts, PTB_EResultDetails details, byte* externalResource, PTB_PreflightCB cbProgress, IntPtr cbProgressUserData, UInt32 firstPage, UInt32 lastPage, IntPtr reserved);

        /// <summary>
        /// Native XML report. It takes upper limits on how many pages, images, fonts, color spaces,
        /// smooth shades, patterns and form XObjects are listed.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_ReportXML", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_ReportXML(UInt64 idResult, byte* dest, UInt32 maxNumPages, UInt32 maxNumImages, UInt32 maxNumFonts, UInt32 maxNumColorSpaces, UInt32 maxNumSmoothShades, UInt32 maxNumPatterns, UInt32 maxNumFormXObjects, PTB_PreflightCB cbProgress, IntPtr cbProgressUserData, UInt32 firstPage, UInt32 lastPage, IntPtr reserved);

        /// <summary>
        /// Native release of a result id produced by the check, preflight, meta profile or convert
        /// calls.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PreflightRelease", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern static CError.PTB_EError PTB_PreflightRelease(UInt64 idResult, IntPtr reserved);

        /// <summary>
        /// Native enumeration of a profile's dynamic parameters. It takes a PTB_PRCDynParamCB such
        /// as PTB_PRCDynParamCB_Wrapper.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCEngineProfileEnumDynParams", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern static CError.PTB_EError PTB_PRCEngineProfileEnumDynParams(UInt64 idEng, UInt64 idProf, PTB_PRCDynParamCB cb, IntPtr userData);

        /// <summary>
        /// Native lookup that writes a new string id for the requested part of a parameter through
        /// idStr.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCGetDynParamData", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_PRCGetDynParamData(UInt64 idParam, PTB_PRCEDataType edt, UInt64* idStr);

        /// <summary>
        /// Native setter that takes the value as UTF-8 byte*.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCSetDynParamValueString", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_PRCSetDynParamValueString(UInt64 idParam, byte* strValue);

        /// <summary>
        /// Native preflight with per-page and per-document hit limits. The public overloads without
        /// those limits pass uint.MaxValue for both.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_Preflight6", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_Preflight6(byte* doc, UInt64 idEng, UInt64 idProf, PTB_PRCDynParamCB cbDynParam, IntPtr cbDynParamUserData, PTB_FixupCB cbFixup, IntPtr cbFixupUserData, PTB_HitCB cbHit, IntPtr cbHitUserData, PTB_PreflightCB cbProgress, IntPtr cbProgressUserData, PTB_SaveCB cbSave, IntPtr cbSaveUserData, UInt32 flags, UInt32 hitsperpage, UInt32 hitsperdoc, UInt32 firstPage, UInt32 lastPage, UInt64* idResult, IntPtr reserved);
        /// <summary>
        /// The fullest overload, which the others call. It imports the profile into a new PRC engine,
        /// runs PTB_Preflight6 with it and disposes the engine; an error on the way is returned as
        /// it came.
        /// </summary>
        public static unsafe CError.PTB_EError PTB_Preflight(string doc, string profilePath, PTB_PRCDynParamCB_Net cbDynParam, IntPtr cbDynParamUserData, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, [MarshalAs(UnmanagedType.U1)] bool ignoreHash, UInt32 flags, UInt32 hitsperpage, UInt32 hitsperdoc, UInt32 firstPage, UInt32 lastPage, TResultID idResult, IntPtr reserved)
        {
            // meta is false here, so PTB_WithProfile looks up the ordinary profile. ignoreHash
            // goes only to the package import, not into flags.
            return PTB_WithProfile(profilePath, ignoreHash, false, (idEng, idProf) =>
            {
                // Set before the native call so PTB_PRCDynParamCB_Wrapper finds the callback when
                // the engine calls back during PTB_Preflight6.
                _dynParamCB = cbDynParam;
                PTB_PRCDynParamCB cbD = null;
                if (cbDynParam != null) { cbD = PTB_PRCDynParamCB_Wrapper; }
                PTB_StoreCallbacks(cbFixup, cbHit, cbProgress, cbSave, out PTB_FixupCB cbF, out PTB_HitCB cbH, out PTB_PreflightCB cbP, out PTB_SaveCB cbS);

                UInt64 idRes = 0;
                // The lambda's idEng and idProf are 0 and 0 only if profilePath was null;
                // otherwise they come from the imported package.
                CError.PTB_EError err = PTB_Preflight6(UTF8String.Alloc(doc), idEng, idProf, cbD, cbDynParamUserData, cbF, cbFixupUserData, cbH, cbHitUserData, cbP, cbProgressUserData, cbS, cbSaveUserData, flags, hitsperpage, hitsperdoc, firstPage, lastPage, &idRes, reserved);
                // Written whatever err is, as in PTB_CheckPDFA.
                idResult.id = idRes;
                return err;
            });
        }
        /// <summary>
        /// Passes uint.MaxValue as both hitsperpage and hitsperdoc, the same value as
        /// PTB_MAX_HIT_NUM, and keeps the caller's flags.
        /// </summary>
        public static CError.PTB_EError PTB_Preflight(string doc, string profilePath, PTB_PRCDynParamCB_Net cbDynParam, IntPtr cbDynParamUserData, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, [MarshalAs(UnmanagedType.U1)] bool ignoreHash, UInt32 flags, UInt32 firstPage, UInt32 lastPage, TResultID idResult, IntPtr reserved)
        {
            return PTB_Preflight(doc, profilePath, cbDynParam, cbDynParamUserData, cbFixup, cbFixupUserData, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, ignoreHash, flags, uint.MaxValue, uint.MaxValue, firstPage, lastPage, idResult, reserved);
        }
        /// <summary>
        /// Builds flags from two bools. With fontquickembed true and uncompressimages false, flags
        /// is 0 | 2 = 2. ignoreHash is not a flag and is passed on by itself.
        /// </summary>
        public static CError.PTB_EError PTB_Preflight(string doc, string profilePath, PTB_PRCDynParamCB_Net cbDynParam, IntPtr cbDynParamUserData, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, [MarshalAs(UnmanagedType.U1)] bool fontquickembed, [MarshalAs(UnmanagedType.U1)] bool ignoreHash, [MarshalAs(UnmanagedType.U1)] bool uncompressimages, UInt32 firstPage, UInt32 lastPage, TResultID idResult, IntPtr reserved)
        {
            UInt32 flags = Convert.ToUInt32(PTB_EPreflightFlags.PTB_epfNone);
            if (fontquickembed)
            {
                flags |= Convert.ToUInt32(PTB_EPreflightFlags.PTB_epfFontQuickEmbed);
            }
            if (uncompressimages)
            {
                flags |= Convert.ToUInt32(PTB_EPreflightFlags.PTB_epfUncompressImages);
            }

            return PTB_Preflight(doc, profilePath, cbDynParam, cbDynParamUserData, cbFixup, cbFixupUserData, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, ignoreHash, flags, uint.MaxValue, uint.MaxValue, firstPage, lastPage, idResult, reserved);
        }
        /// <summary>
        /// Fixes uncompressimages at false and forwards to the bool overload, so only
        /// PTB_epfFontQuickEmbed can end up set.
        /// </summary>
        public static CError.PTB_EError PTB_Preflight(string doc, string profilePath, PTB_PRCDynParamCB_Net cbDynParam, IntPtr cbDynParamUserData, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, [MarshalAs(UnmanagedType.U1)] bool fontquickembed, [MarshalAs(UnmanagedType.U1)] bool ignoreHash, UInt32 firstPage, UInt32 lastPage, TResultID idResult, IntPtr reserved)
        {
            return PTB_Preflight(doc, profilePath, cbDynParam, cbDynParamUserData, cbFixup, cbFixupUserData, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, fontquickembed, ignoreHash, false, firstPage, lastPage, idResult, reserved);
        }
        /// <summary>
        /// Uses no flags and does not ignore the hash, so the engine sees flags 0, ignoreHash false
        /// and unlimited hits.
        /// </summary>
        public static CError.PTB_EError PTB_Preflight(string doc, string profilePath, PTB_PRCDynParamCB_Net cbDynParam, IntPtr cbDynParamUserData, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, UInt32 firstPage, UInt32 lastPage, TResultID idResult, IntPtr reserved)
        {
            UInt32 flags = Convert.ToUInt32(PTB_EPreflightFlags.PTB_epfNone);

            return PTB_Preflight(doc, profilePath, cbDynParam, cbDynParamUserData, cbFixup, cbFixupUserData, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, false, flags, uint.MaxValue, uint.MaxValue, firstPage, lastPage, idResult, reserved);
        }

        /// <summary>
        /// Native run of a meta profile. Compared with PTB_Preflight6 it adds a sequence callback
        /// and a sequence save callback, has no per-page or per-document hit limits, and takes no
        /// plain save callback.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PreflightMetaProfile", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Unicode, ExactSpelling = true)]
        private unsafe extern static CError.PTB_EError PTB_PreflightMetaProfile(byte* doc, UInt64 idEng, UInt64 idProf, PTB_PRCDynParamCB cbDynParam, IntPtr cbDynParamUserData, PTB_SequenceCB cbSequence, IntPtr cbSequenceUserData, PTB_FixupCB cbFixup, IntPtr cbFixupUserData, PTB_HitCB cbHit, IntPtr cbHitUserData, PTB_PreflightCB cbProgress, IntPtr cbProgressUserData, PTB_SequenceSaveCB cbSequenceSave, IntPtr cbSequenceSaveUserData, UInt32 flags, UInt32 firstPage, UInt32 lastPage, UInt64* idResult, IntPtr reserved);

        /// <summary>
        /// Runs the meta profile of the profile file step by step, as PTB_Preflight runs a profile;
        /// the sequence callbacks report each step and ask where a changed document goes.
        /// </summary>
        public static unsafe CError.PTB_EError PTB_PreflightMetaProfile(string doc, string profilePath, PTB_PRCDynParamCB_Net cbDynParam, IntPtr cbDynParamUserData, PTB_SequenceCB_Net cbSequence, IntPtr cbSequenceUserData, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SequenceSaveCB_Net cbSequenceSave, IntPtr cbSequenceSaveUserData, [MarshalAs(UnmanagedType.U1)] bool ignoreHash, UInt32 flags, UInt32 firstPage, UInt32 lastPage, TResultID idResult, IntPtr reserved)
        {
            // meta is true, so the second id given to the lambda is the last meta profile id
            // enumerated, not a profile id.
            return PTB_WithProfile(profilePath, ignoreHash, true, (idEng, idMPrf) =>
            {
                _dynParamCB = cbDynParam;
                PTB_PRCDynParamCB cbD = null;
                if (cbDynParam != null) { cbD = PTB_PRCDynParamCB_Wrapper; }
                // The sequence and sequence save callbacks are stored before the call in the same
                // way as _dynParamCB, because their wrappers read the static fields while the
                // engine runs.
                _sequenceCB = cbSequence;
                PTB_SequenceCB cbQ = null;
                if (cbSequence != null) { cbQ = PTB_SequenceCB_Wrapper; }
                _sequenceSaveCB = cbSequenceSave;
                PTB_SequenceSaveCB cbQS = null;
                if (cbSequenceSave != null) { cbQS = PTB_SequenceSaveCB_Wrapper; }
                // The save callback is passed as null, which clears _saveCB; in this path, paths
                // for saving come through cbQS instead.
                PTB_StoreCallbacks(cbFixup, cbHit, cbProgress, null, out PTB_FixupCB cbF, out PTB_HitCB cbH, out PTB_PreflightCB cbP, out PTB_SaveCB cbS);

                UInt64 idRes = 0;
                CError.PTB_EError err = PTB_PreflightMetaProfile(UTF8String.Alloc(doc), idEng, idMPrf, cbD, cbDynParamUserData, cbQ, cbSequenceUserData, cbF, cbFixupUserData, cbH, cbHitUserData, cbP, cbProgressUserData, cbQS, cbSequenceSaveUserData, flags, firstPage, lastPage, &idRes, reserved);
                idResult.id = idRes;
                return err;
            });
        }

        /// <summary>
        /// Native PDF/A conversion. Every file and folder argument is a UTF-8 byte*, and the engine
        /// and profile ids come last.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_ConvertPDFA8", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private unsafe extern static CError.PTB_EError PTB_ConvertPDFA8(byte* doc, PTB_EPDFAVersion version, PTB_FixupCB cbFixup, IntPtr cbFixupUserData, PTB_HitCB cbHit, IntPtr cbHitUserData, PTB_PreflightCB cbProgress, IntPtr cbProgressUserData, PTB_SaveCB cbSave, IntPtr cbSaveUserData, UInt32 flags, byte* fontfolder, byte* fontcachefolder, byte* fontsubstitutionfile, byte* outputintentfile, byte* defaultprofile_gray, byte* defaultprofile_rgb, byte* defaultprofile_cmyk, byte* bookmarkfile, byte* xmpfile, UInt32 forceconv_resolution, [MarshalAs(UnmanagedType.U1)] bool topdf_print, UInt32 topdf_firstPage, UInt32 topdf_lastPage, UInt64 idEng, UInt64 idProf, UInt64* idResult, IntPtr reserved);
        /// <summary>
        /// The fullest overload, which the others call. A custom profile is imported into a PRC
        /// engine as PTB_Preflight does; without one the engine and profile ids are 0.
        /// </summary>
        public static unsafe CError.PTB_EError PTB_ConvertPDFA(string doc, PTB_EPDFAVersion version, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, UInt32 flags, string fontfolder, string fontcachefolder, string fontsubstitutionfile, string outputintentfile, string defaultprofile_gray, string defaultprofile_rgb, string defaultprofile_cmyk, string bookmarkfile, string xmpfile, UInt32 forceconv_resolution, [MarshalAs(UnmanagedType.U1)] bool topdf_print, UInt32 topdf_firstPage, UInt32 topdf_lastPage, string customProfilePath, TResultID idResult, IntPtr reserved)
        {
            // The custom profile is imported with ignoreHash false. With no custom profile path, 0
            // and 0 reach PTB_ConvertPDFA8.
            return PTB_WithProfile(customProfilePath, false, false, (idEng, idProf) =>
            {
                PTB_StoreCallbacks(cbFixup, cbHit, cbProgress, cbSave, out PTB_FixupCB cbF, out PTB_HitCB cbH, out PTB_PreflightCB cbP, out PTB_SaveCB cbS);

                UInt64 idRes = 0;
                // Each of the nine path strings goes through UTF8String.Alloc separately, in the
                // same order as the native parameters.
                CError.PTB_EError err = PTB_ConvertPDFA8(UTF8String.Alloc(doc), version, cbF, cbFixupUserData, cbH, cbHitUserData, cbP, cbProgressUserData, cbS, cbSaveUserData, flags, UTF8String.Alloc(fontfolder), UTF8String.Alloc(fontcachefolder), UTF8String.Alloc(fontsubstitutionfile), UTF8String.Alloc(outputintentfile), UTF8String.Alloc(defaultprofile_gray), UTF8String.Alloc(defaultprofile_rgb), UTF8String.Alloc(defaultprofile_cmyk), UTF8String.Alloc(bookmarkfile), UTF8String.Alloc(xmpfile), forceconv_resolution, topdf_print, topdf_firstPage, topdf_lastPage, idEng, idProf, &idRes, reserved);
                idResult.id = idRes;
                return err;
            });
        }
        /// <summary>
        /// Passes 100 as forceconv_resolution and forwards everything else unchanged.
        /// </summary>
        public static CError.PTB_EError PTB_ConvertPDFA(string doc, PTB_EPDFAVersion version, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, UInt32 flags, string fontfolder, string fontcachefolder, string fontsubstitutionfile, string outputintentfile, string defaultprofile_gray, string defaultprofile_rgb, string defaultprofile_cmyk, string bookmarkfile, string xmpfile, [MarshalAs(UnmanagedType.U1)] bool topdf_print, UInt32 topdf_firstPage, UInt32 topdf_lastPage, string customProfilePath, TResultID idResult, IntPtr reserved)
        {
            return PTB_ConvertPDFA(doc, version, cbFixup, cbFixupUserData, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, flags, fontfolder, fontcachefolder, fontsubstitutionfile, outputintentfile, defaultprofile_gray, defaultprofile_rgb, defaultprofile_cmyk, bookmarkfile, xmpfile, 100, topdf_print, topdf_firstPage, topdf_lastPage, customProfilePath, idResult, reserved);
        }
        /// <summary>
        /// Builds flags from two inverted bools. removexmpmetadata false sets NoXMPMetadataRemoval
        /// (2), flattentransparency false sets NoFlattenTransparency (4), so both false gives 6 and
        /// both true gives 0.
        /// </summary>
        public static CError.PTB_EError PTB_ConvertPDFA(string doc, PTB_EPDFAVersion version, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, string fontfolder, string fontcachefolder, string fontsubstitutionfile, string outputintentfile, [MarshalAs(UnmanagedType.U1)] bool removexmpmetadata, [MarshalAs(UnmanagedType.U1)] bool flattentransparency, string defaultprofile_gray, string defaultprofile_rgb, string defaultprofile_cmyk, string bookmarkfile, string xmpfile, [MarshalAs(UnmanagedType.U1)] bool topdf_print, UInt32 topdf_firstPage, UInt32 topdf_lastPage, string customProfilePath, TResultID idResult, IntPtr reserved)
        {
            UInt32 flags = Convert.ToUInt32(PTB_EConvertPDFAFlags.PTB_ecpfNone);
            if (!removexmpmetadata)
            {
                flags |= Convert.ToUInt32(PTB_EConvertPDFAFlags.PTB_ecpfNoXMPMetadataRemoval);
            }
            if (!flattentransparency)
            {
                flags |= Convert.ToUInt32(PTB_EConvertPDFAFlags.PTB_ecpfNoFlattenTransparency);
            }

            return PTB_ConvertPDFA(doc, version, cbFixup, cbFixupUserData, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, flags, fontfolder, fontcachefolder, fontsubstitutionfile, outputintentfile, defaultprofile_gray, defaultprofile_rgb, defaultprofile_cmyk, bookmarkfile, xmpfile, topdf_print, topdf_firstPage, topdf_lastPage, customProfilePath, idResult, reserved);
        }
        /// <summary>
        /// Passes null for the gray, RGB and CMYK default profiles and for the bookmark and XMP
        /// files, topdf_print false, and the page range 0 to uint.MaxValue.
        /// </summary>
        public static CError.PTB_EError PTB_ConvertPDFA(string doc, PTB_EPDFAVersion version, PTB_FixupCB_Net cbFixup, IntPtr cbFixupUserData, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, string fontfolder, string fontcachefolder, string fontsubstitutionfile, string outputintentfile, [MarshalAs(UnmanagedType.U1)] bool removexmpmetadata, [MarshalAs(UnmanagedType.U1)] bool flattentransparency, string customProfilePath, TResultID idResult, IntPtr reserved)
        {
            return PTB_ConvertPDFA(doc, version, cbFixup, cbFixupUserData, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, fontfolder, fontcachefolder, fontsubstitutionfile, outputintentfile, removexmpmetadata, flattentransparency, null, null, null, null, null, false, 0, uint.MaxValue, customProfilePath, idResult, reserved);
        }
        /// <summary>
        /// No fixup callback (null with IntPtr.Zero) and flags 0. The bool overloads instead set
        /// flags from false bools, so the two kinds of overload differ in the flags they send.
        /// </summary>
        public static CError.PTB_EError PTB_ConvertPDFA(string doc, PTB_EPDFAVersion version, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, string fontfolder, string fontcachefolder, string fontsubstitutionfile, string outputintentfile, string customProfilePath, TResultID idResult, IntPtr reserved)
        {
            UInt32 flags = Convert.ToUInt32(PTB_EConvertPDFAFlags.PTB_ecpfNone);
            return PTB_ConvertPDFA(doc, version, null, IntPtr.Zero, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, flags, fontfolder, fontcachefolder, fontsubstitutionfile, outputintentfile, null, null, null, null, null, 100, false, 0, uint.MaxValue, customProfilePath, idResult, reserved);
        }
        /// <summary>
        /// Like the overload above, with outputintentfile passed as null as well.
        /// </summary>
        public static CError.PTB_EError PTB_ConvertPDFA(string doc, PTB_EPDFAVersion version, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, string fontfolder, string fontcachefolder, string fontsubstitutionfile, string customProfilePath, TResultID idResult, IntPtr reserved)
        {
            UInt32 flags = Convert.ToUInt32(PTB_EConvertPDFAFlags.PTB_ecpfNone);
            return PTB_ConvertPDFA(doc, version, null, IntPtr.Zero, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, flags, fontfolder, fontcachefolder, fontsubstitutionfile, null, null, null, null, null, null, 100, false, 0, uint.MaxValue, customProfilePath, idResult, reserved);
        }
        /// <summary>
        /// Every path argument is null, so only the callbacks, the version and the custom profile
        /// reach the converter.
        /// </summary>
        public static CError.PTB_EError PTB_ConvertPDFA(string doc, PTB_EPDFAVersion version, PTB_HitCB_Net cbHit, IntPtr cbHitUserData, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, PTB_SaveCB_Net cbSave, IntPtr cbSaveUserData, string customProfilePath, TResultID idResult, IntPtr reserved)
        {
            UInt32 flags = Convert.ToUInt32(PTB_EConvertPDFAFlags.PTB_ecpfNone);
            return PTB_ConvertPDFA(doc, version, null, IntPtr.Zero, cbHit, cbHitUserData, cbProgress, cbProgressUserData, cbSave, cbSaveUserData, flags, null, null, null, null, null, null, null, null, null, 100, false, 0, uint.MaxValue, customProfilePath, idResult, reserved);
        }

        /// <summary>
        /// Native lookups used by the wrappers with PTB_PRCEdtName to fetch names; they write an
        /// integer and a string id through the two pointers.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCGetProfileData", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_PRCGetProfileData(UInt64 idEng, UInt64 idProf, PTB_PRCEDataType edt, UInt32* intData, UInt64* idStr);

        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCGetRuleData", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_PRCGetRuleData(UInt64 idEng, UInt64 idRule, PTB_PRCEDataType edt, UInt32* intData, UInt64* idStr);

        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCGetFixupData", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_PRCGetFixupData(UInt64 idEng, UInt64 idFixup, PTB_PRCEDataType edt, UInt32* intData, UInt64* idStr);

        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCGetActionData", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_PRCGetActionData(UInt64 idEng, UInt64 idAction, PTB_PRCEDataType edt, UInt32* intData, UInt64* idStr);

        /// <summary>
        /// The engine id written here is used by the import, enumeration and name lookups, and it
        /// is passed to PTB_PRCEngineDispose when PTB_WithProfile is done.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCEngineCreate", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_PRCEngineCreate(UInt64* idEng);

        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCEngineDispose", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern static CError.PTB_EError PTB_PRCEngineDispose(UInt64 idEng);

        /// <summary>
        /// The only call shown passes no progress callback (null with IntPtr.Zero). The bool
        /// crosses as one byte because of the U1 marshaling.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCEngineImportPackageFromFile2", CallingConvention = CallingConvention.Cdecl,
               CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern unsafe static CError.PTB_EError PTB_PRCEngineImportPackageFromFile2(UInt64 idEng, byte* file, [MarshalAs(UnmanagedType.U1)] bool ignoreHash, PTB_PRCCB cb, IntPtr userData);

        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCEnumProfiles", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern static CError.PTB_EError PTB_PRCEnumProfiles(UInt64 idEng, PTB_PRCEnumProfCallback cb, IntPtr userData);
        /// <summary>
        /// userDat is the IntPtr form of a GCHandle that PTB_WithProfile allocated. Each call
        /// overwrites the target with the boxed id, so after enumeration the handle holds the last
        /// profile id reported, or 0 if none was.
        /// </summary>
        private static void PTB_PRCEnumProfCallback_Net(UInt64 idEng, UInt64 idProf, System.IntPtr userDat)
        {
            GCHandle gch = (GCHandle)userDat;
            gch.Target = idProf;
        }

        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCEnumMetaProfiles", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern static CError.PTB_EError PTB_PRCEnumMetaProfiles(UInt64 idEng, PTB_PRCEnumMPrfCallback cb, IntPtr userData);
        /// <summary>
        /// Same as PTB_PRCEnumProfCallback_Net but for meta profile ids. A package with several
        /// meta profiles leaves only the last one in the handle.
        /// </summary>
        private static void PTB_PRCEnumMPrfCallback_Net(UInt64 idEng, UInt64 idMPrf, System.IntPtr userDat)
        {
            GCHandle gch = (GCHandle)userDat;
            gch.Target = idMPrf;
        }

        /// <summary>
        /// Native enumeration of a meta profile's dynamic parameters, taking the same callback type
        /// as the profile version.
        /// </summary>
        [DllImport("pdfEngine.dll", EntryPoint = "PTB_PRCEngineMetaProfileEnumDynParams", CallingConvention = CallingConvention.Cdecl,
              CharSet = CharSet.Unicode, ExactSpelling = true)]
        private extern static CError.PTB_EError PTB_PRCEngineMetaProfileEnumDynParams(UInt64 idEng, UInt64 idMPrf, PTB_PRCDynParamCB cb, IntPtr userData);

        /// <summary>
        /// Same as PTB_Report with externalResource passed as null.
        /// </summary>
        public static CError.PTB_EError PTB_PreflightReport(TResultID idResult, string dest, PTB_EReportType type, PTB_ETextLineEndings txtending, PTB_ETextEncoding txtencode, UInt32 parts, PTB_EResultDetails details, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, UInt32 firstPage, UInt32 lastPage, IntPtr reserved)
        {
            return PTB_Report(idResult, dest, type, txtending, txtencode, parts, details, null, cbProgress, cbProgressUserData, firstPage, lastPage, reserved);
        }
        /// <summary>
        /// Resolves against the private extern of the same name by its TResultID and string
        /// parameters, and unwraps them to a raw id and UTF-8 bytes.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_Report(TResultID idResult, string dest, PTB_EReportType type, PTB_ETextLineEndings txtending, PTB_ETextEncoding txtencode, UInt32 parts, PTB_EResultDetails details, string externalResource, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, UInt32 firstPage, UInt32 lastPage, IntPtr reserved)
        {
            // Only the progress callback is replaced here; the fixup, hit and save callbacks
            // stored by an earlier preflight stay as they were.
            _progressPreflightCB = cbProgress;

            PTB_PreflightCB cbP = null;
            if (cbProgress != null)
            {
                cbP = PTB_PreflightCB_Wrapper;
            }

            return PTB_Report(idResult.id, UTF8String.Alloc(dest), type, txtending, txtencode, parts, details, UTF8String.Alloc(externalResource), cbP, cbProgressUserData, firstPage, lastPage, reserved);
        }

        /// <summary>
        /// Each maxNum argument is handed on unchanged; the progress callback is stored in the same
        /// way as in PTB_Report.
        /// </summary>
        public static unsafe CError.PTB_EError PTB_ReportXML(TResultID idResult, string dest, UInt32 maxNumPages, UInt32 maxNumImages, UInt32 maxNumFonts, UInt32 maxNumColorSpaces, UInt32 maxNumSmoothShades, UInt32 maxNumPatterns, UInt32 maxNumFormXObjects, PTB_PreflightCB_Net cbProgress, IntPtr cbProgressUserData, UInt32 firstPage, UInt32 lastPage, IntPtr reserved)
        {
            _progressPreflightCB = cbProgress;

            PTB_PreflightCB cbP = null;
            if (cbProgress != null)
            {
                cbP = PTB_PreflightCB_Wrapper;
            }

            return PTB_ReportXML(idResult.id, UTF8String.Alloc(dest), maxNumPages, maxNumImages, maxNumFonts, maxNumColorSpaces, maxNumSmoothShades, maxNumPatterns, maxNumFormXObjects, cbP, cbProgressUserData, firstPage, lastPage, reserved);
        }
        /// <summary>
        /// Hands the raw id to the native release. Any report on this idResult should run before
        /// this call.
        /// </summary>
        public static CError.PTB_EError PTB_PreflightRelease(TResultID idResult, IntPtr reserved)
        {
            return PTB_PreflightRelease(idResult.id, reserved);
        }

        /// <summary>
        /// Gives the parameter's key, default value or name as a new string id.
        /// </summary>
        public static unsafe CError.PTB_EError PTB_PRCGetDynParamData(TDynParamID idParam, PTB_PRCEDataType edt, TStringID idStr)
        {
            // The native call writes a raw string id, which is copied into idStr.id whatever err
            // is; the text can then be read with the CStrings functions.
            UInt64 id = 0;
            CError.PTB_EError err = PTB_PRCGetDynParamData(idParam.id, edt, &id);
            idStr.id = id;
            return err;
        }

        /// <summary>
        /// strValue is converted with UTF8String.Alloc before the call. The TDynParamID is the kind
        /// that PTB_PRCDynParamCB_Wrapper hands the managed callback.
        /// </summary>
        public static unsafe CError.PTB_EError PTB_PRCSetDynParamValueString(TDynParamID idParam, string strValue)
        {
            return PTB_PRCSetDynParamValueString(idParam.id, UTF8String.Alloc(strValue));
        }
        /// <summary>
        /// Reads _dynParamCB at the time of the call. The preflight methods hand over this wrapper
        /// only when a callback was given, and the null check covers the field being replaced in
        /// the meantime.
        /// </summary>
        private static void PTB_PRCDynParamCB_Wrapper(UInt64 idParam, IntPtr userData)
        {
            if (_dynParamCB != null)
            {
                TDynParamID dynParamID = new TDynParamID(idParam);
                _dynParamCB(dynParamID, userData);
            }
        }

        /// <summary>
        /// With no stored callback, returnValue stays null and is still passed through UTF8String.Alloc,
        /// so the engine always gets that conversion's result for null.
        /// </summary>
        private static unsafe byte* PTB_SequenceSaveCB_Wrapper(PTB_ESequenceReason reason, ulong idCurrentPath, IntPtr userData)
        {
            // The current path id is wrapped as a TStringID and not read here; the managed
            // callback decides what to do with it.
            string returnValue = null;
            if (_sequenceSaveCB != null)
            {
                TStringID idPath = new TStringID(idCurrentPath);
                returnValue = _sequenceSaveCB(reason, idPath, userData);
            }
            return UTF8String.Alloc(returnValue);
        }

        /// <summary>
        /// Same pattern as PTB_SequenceSaveCB_Wrapper. The raw result and path ids are wrapped, the
        /// reasons and versions pass through unchanged, and the returned path goes through
        /// UTF8String.Alloc, including when it is null.
        /// </summary>
        private static unsafe byte* PTB_SaveCB_Wrapper(ulong idResult, PTB_ESaveAsReason reason, PTB_ESaveAsReasonPDFX reasonPDFX, PTB_EPDFXVersion versionPDFX, PTB_ESaveAsReasonPDFA reasonPDFA, PTB_EPDFAVersion versionPDFA, ulong currentPath, IntPtr userData)
        {
            string returnValue = null;
            if (_saveCB != null)
            {
                TResultID idRes = new TResultID(idResult);
                TStringID idPath = new TStringID(currentPath);
                returnValue = _saveCB(idRes, reason, reasonPDFX, versionPDFX, reasonPDFA, versionPDFA, idPath, userData);
            }
            return UTF8String.Alloc(returnValue);
        }

        /// <summary>
        /// Runs body with the ids of a new PRC engine holding the imported profile file and of its
        /// profile, or of its meta profile, and disposes the engine after; without a profile file
        /// body gets 0 and 0. An error on the way is returned as it came.
        /// </summary>
        private static unsafe CError.PTB_EError PTB_WithProfile(string profilePath, bool ignoreHash, bool meta, Func<UInt64, UInt64, CError.PTB_EError> body)
        {
            // A null path skips engine creation completely, so there is nothing to dispose and
            // body runs with 0 and 0.
            if (profilePath == null)
            {
                return body(0, 0);
            }
            UInt64 idEng = 0;
            // If creation fails, the method returns before any dispose, because no engine id was
            // obtained.
            CError.PTB_EError err = PTB_PRCEngineCreate(&idEng);
            if (err != CError.PTB_EError.PTB_eerrNone)
            {
                return err;
            }
            // The import's error replaces err. On failure, enumeration and body are skipped, but
            // the engine is still disposed below.
            err = PTB_PRCEngineImportPackageFromFile2(idEng, UTF8String.Alloc(profilePath), ignoreHash, null, IntPtr.Zero);
            if (err == CError.PTB_EError.PTB_eerrNone)
            {
                // The enumeration callbacks write each id they are given into the handle's target.
                GCHandle gch = GCHandle.Alloc((UInt64)0);
                // meta picks the enumeration, and with it the kind of id, that body receives as
                // its second argument.
                if (meta)
                {
                    err = PTB_PRCEnumMetaProfiles(idEng, PTB_PRCEnumMPrfCallback_Net, (IntPtr)gch);
                }
                else
                {
                    err = PTB_PRCEnumProfiles(idEng, PTB_PRCEnumProfCallback_Net, (IntPtr)gch);
                }
                // Unboxing is done before gch.Free, since after Free the target can no longer be
                // read. If enumeration reported nothing, the boxed 0 from Alloc stays.
                UInt64 idProf = (UInt64)gch.Target;
                gch.Free();
                // body runs only after a clean import and enumeration. An enumeration that
                // succeeds but finds nothing still runs body with idProf 0.
                if (err == CError.PTB_EError.PTB_eerrNone)
                {
                    err = body(idEng, idProf);
                }
            }
            // The dispose result is ignored, so the caller gets the error from creation, import,
            // enumeration or body, not from disposal.
            PTB_PRCEngineDispose(idEng);
            return err;
        }

        /// <summary>
        /// Stores the managed callbacks for the wrappers and gives the wrappers to hand the engine,
        /// null where no callback was given.
        /// </summary>
        private static unsafe void PTB_StoreCallbacks(PTB_FixupCB_Net cbFixup, PTB_HitCB_Net cbHit, PTB_PreflightCB_Net cbProgress, PTB_SaveCB_Net cbSave, out PTB_FixupCB cbF, out PTB_HitCB cbH, out PTB_PreflightCB cbP, out PTB_SaveCB cbS)
        {
            // Each stored field is assigned even when the argument is null, so a callback from a
            // previous call never fires in this one.
            _fixupCB = cbFixup;
            cbF = null;
            if (cbFixup != null) { cbF = PTB_FixupCB_Wrapper; }
            _hitCB = cbHit;
            cbH = null;
            if (cbHit != null) { cbH = PTB_HitCB_Wrapper; }
            _progressPreflightCB = cbProgress;
            cbP = null;
            if (cbProgress != null) { cbP = PTB_PreflightCB_Wrapper; }
            _saveCB = cbSave;
            cbS = null;
            // Each wrapper is handed over only when its managed callback exists; otherwise the
            // engine gets null for that slot.
            if (cbSave != null) { cbS = PTB_SaveCB_Wrapper; }
        }

        /// <summary>
        /// The text of a string id that the engine handed out, which is released on the way; null
        /// for an id of 0.
        /// </summary>
        private static string PTB_StringText(UInt64 idStr)
        {
            // str stays null for an id of 0 or when PTB_StringLength fails; in those cases
            // PTB_StringGetAndRelease is not called.
            string str = null;
            TStringID id = new TStringID(idStr);
            TSizeType size = new TSizeType();
            // The length is read first so that PTB_StringGetAndRelease gets a size for the text it
            // returns; the same size object is passed on to it.
            if (idStr != 0 && CStrings.PTB_StringLength(id, size) == CError.PTB_EError.PTB_eerrNone)
            {
                CStrings.PTB_StringGetAndRelease(id, out str, size);
            }
            return str;
        }

        /// <summary>
        /// Hands the stored callback the fixup's name and the reason as a TStringID.
        /// </summary>
        private static unsafe void PTB_FixupCB_Wrapper(UInt64 idEng, UInt64 idFxup, PTB_EFixupState state, UInt64 idReason, IntPtr userData)
        {
            // When no fixup callback is stored, the fixup's name is not looked up at all.
            if (_fixupCB != null)
            {
                UInt32 intData = 0;
                UInt64 idName = 0;
                // intData is required by the native signature and is then ignored. The error code
                // is not checked; if idName stays 0, the callback gets null as the name.
                PTB_PRCGetFixupData(idEng, idFxup, PTB_PRCEDataType.PTB_PRCEdtName, &intData, &idName);
                _fixupCB(PTB_StringText(idName), state, new TStringID(idReason), userData);
            }
        }

        /// <summary>
        /// Hands the stored callback the result, the rule's name, the hit, the severity and the page;
        /// with no callback the engine is told to continue.
        /// </summary>
        private static unsafe PTB_EHitCBResult PTB_HitCB_Wrapper(UInt64 idEng, UInt64 idProf, UInt64 idRule, UInt64 idResult, UInt64 idHit, PTB_PRCERuleCheckSeverity ruleSev, UInt32 pageNum, IntPtr userData)
        {
            // Continue is the default, so a hit with no managed callback never stops the engine.
            PTB_EHitCBResult result = PTB_EHitCBResult.PTB_ehcbrContinue;
            if (_hitCB != null)
            {
                UInt32 intData = 0;
                UInt64 idName = 0;
                // Only the rule's name is fetched; the profile id that the engine passes is not
                // handed to the managed callback.
                PTB_PRCGetRuleData(idEng, idRule, PTB_PRCEDataType.PTB_PRCEdtName, &intData, &idName);
                result = _hitCB(new TResultID(idResult), PTB_StringText(idName), new THitID(idHit), ruleSev, pageNum, userData);
            }
            return result;
        }

        /// <summary>
        /// Hands the stored callback the names of profile, rule, fixup and action (null for an id of
        /// 0) and the state.
        /// </summary>
        private static unsafe void PTB_SequenceCB_Wrapper(UInt64 idEng, UInt64 idProf, UInt64 idRule, UInt64 idFxup, UInt64 idActn, PTB_ESequenceState state, IntPtr userData)
        {
            // The four names are looked up only when a sequence callback is stored.
            if (_sequenceCB != null)
            {
                // One intData slot is shared by all four lookups, since only the string ids are
                // used.
                UInt32 intData = 0;
                UInt64 idProfName = 0;
                UInt64 idRuleName = 0;
                UInt64 idFxupName = 0;
                UInt64 idActnName = 0;
                // Each id of 0 skips its lookup, so the matching name id stays 0 and
                // PTB_StringText turns it into null for the callback.
                if (idProf != 0) { PTB_PRCGetProfileData(idEng, idProf, PTB_PRCEDataType.PTB_PRCEdtName, &intData, &idProfName); }
                if (idRule != 0) { PTB_PRCGetRuleData(idEng, idRule, PTB_PRCEDataType.PTB_PRCEdtName, &intData, &idRuleName); }
                if (idFxup != 0) { PTB_PRCGetFixupData(idEng, idFxup, PTB_PRCEDataType.PTB_PRCEdtName, &intData, &idFxupName); }
                if (idActn != 0) { PTB_PRCGetActionData(idEng, idActn, PTB_PRCEDataType.PTB_PRCEdtName, &intData, &idActnName); }
                // Each name string is read and released through PTB_StringText before the callback
                // runs, so the callback gets plain strings and no ids to release.
                _sequenceCB(PTB_StringText(idProfName), PTB_StringText(idRuleName), PTB_StringText(idFxupName), PTB_StringText(idActnName), state, userData);
            }
        }

        /// <summary>
        /// Stored by PTB_StoreCallbacks and read by PTB_FixupCB_Wrapper during an engine call.
        /// </summary>
        private static PTB_FixupCB_Net _fixupCB = null;
        /// <summary>
        /// Stored by PTB_StoreCallbacks and read by PTB_HitCB_Wrapper. PTB_CheckPDFA,
        /// PTB_Preflight, PTB_PreflightMetaProfile and PTB_ConvertPDFA all replace it.
        /// </summary>
        private static PTB_HitCB_Net _hitCB = null;
        /// <summary>
        /// Stored by PTB_StoreCallbacks. PTB_CheckPDFA and PTB_PreflightMetaProfile always set it
        /// to null.
        /// </summary>
        private static PTB_SaveCB_Net _saveCB = null;
    }
}
