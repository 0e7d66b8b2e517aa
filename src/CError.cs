/*
 * Defines the PTB_EError codes that every pdfEngine call here returns, and a wrapper that fetches
 * message string ids for one code. Codes are grouped in bands. Each band starts at an
 * underscore-suffixed marker member, and its specific codes lie above it. For example,
 * PTB_eerrFileSourceRead is 8201, which is 8192 + 9 and lies below the Lib band at 10240. The
 * wrapper receives two UInt64 ids through pointers to locals and copies them into the caller's
 * objects.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine
{
    public class CError
    {
        /// <summary>
        /// The underlying type is the default int, so values must match the native 32-bit codes
        /// exactly.
        /// </summary>
        public enum PTB_EError
        {
            /// <summary>
            /// Success. Every wrapper passes the native value through, so callers compare against
            /// this value.
            /// </summary>
            PTB_eerrNone = 0,

            /// <summary>
            /// Band markers such as this one name the start of a group and are separate codes from
            /// the specific errors that follow them.
            /// </summary>
            PTB_eerr_ = 4096,
            PTB_eerrUnknown = 4097,
            PTB_eerrInternal = 4098,
            PTB_eerrUnknownErrCode = 4099,
            PTB_eerrMemoryErr = 4100,
            PTB_eerrDataSize = 4101,
            PTB_eerrParamFailure = 4102,
            PTB_eerrIsBusy = 4103,
            PTB_eerrCancel = 4104,
            PTB_eerrKeyCodeFail = 4105,
            PTB_eerrKeyCodeExpire = 4106,
            PTB_eerrNotSupported = 4107,
            PTB_eerrSystemOverload = 4108,
            PTB_eerrProcessCommunication = 4109,

            PTB_eerrStr_ = 6144,
            PTB_eerrInvalidStringID = 6145,
            PTB_eerrStrBufferTooSmall = 6146,

            PTB_eerrFile_ = 8192,
            PTB_eerrFileNameInvalid = 8193,
            PTB_eerrFileDestVolumeExist = 8194,
            PTB_eerrFileDestFolderExist = 8195,
            PTB_eerrFileDestFolderCreate = 8196,
            PTB_eerrFileDestWrite = 8197,
            PTB_eerrFileSourceVolumeExist = 8198,
            PTB_eerrFileSourceFolderExist = 8199,
            PTB_eerrFileSourceFileExist = 8200,
            PTB_eerrFileSourceRead = 8201,

            PTB_eerrLib_ = 10240,
            PTB_eerrLibIncompatibleVersion = 10241,
            PTB_eerrLibAlreadyInitalized = 10242,
            PTB_eerrLibNotInitialized = 10243,
            PTB_eerrLibFileExist = 10244,

            PTB_eerrLog_ = 12288,
            PTB_eerrLogInvalidLoggingID = 12289,
            PTB_eerrLogInvalidLevel = 12290,

            PTB_eerrLang_ = 14336,
            PTB_eerrLangInvalidFile = 14337,
            PTB_eerrLangInvalidID = 14338,
            PTB_eerrLangInUse = 14339,
            PTB_eerrLangFileExist = 14340,

            PTB_eerrOI_ = 16384,
            PTB_eerrOIInvalidOutIntID = 16385,
            PTB_eerrOIInvalidDataType = 16386,
            PTB_eerrOIInvalidFile = 16387,

            PTB_eerrPreflight_ = 18432,
            PTB_eerrPreflightInvalidID = 18433,
            PTB_eerrPreflightNoPDFFile = 18434,
            PTB_eerrPreflightPDFHasNoPages = 18435,
            PTB_eerrPreflightOpenFileErr = 18436,
            PTB_eerrPreflightEncrypted = 18437,
            PTB_eerrPreflightContStrmFailure = 18438,
            PTB_eerrPreflightPDFACreateFail = 18439,
            /// <summary>
            /// This member shares 18439 with PTB_eerrPreflightPDFACreateFail, so a returned 18439
            /// matches both names and ToString yields only one of them.
            /// </summary>
            PTB_eerrPreflightPDFxCreateFail = 18439,
            PTB_eerrPreflightFileError = 18440,
            /// <summary>
            /// From here on, each later preflight code is one higher than the member before it,
            /// ending at 18450.
            /// </summary>
            PTB_eerrPreflightFirst = 18441,
            PTB_eerrPreflightTooManyProblems = 18442,
            PTB_eerrPreflightPDFCorrupt = 18443,
            PTB_eerrPreflightReportType = 18444,
            PTB_eerrPreflightOINotFound = 18445,
            PTB_eerrPreflightOfficeError = 18446,
            PTB_eerrPreflightCertificateError = 18447,
            PTB_eerrPreflightFixupFailure = 18448,
            PTB_eerrPreflightZUGFeRDFailure = 18449,
            PTB_eerrPreflightEmailFailure = 18450,

            /// <summary>
            /// The PRC codes are not contiguous; they run from 21001 to 22540, all still below the
            /// Resource marker at 24576.
            /// </summary>
            PTB_eerrPRC_ = 20480,
            PTB_eerrPRCNoRepository = 21001,
            PTB_eerrPRCRepositoryIncomplete = 21002,
            PTB_eerrPRCRepositoryDefect = 21003,
            PTB_eerrPRCInvalidEngineID = 21512,
            PTB_eerrPRCEngineOpNotSupported = 21513,
            PTB_eerrPRCEngineInUse = 21536,
            PTB_eerrPRCLocked = 21552,
            PTB_eerrPRCInvalidDataType = 22032,
            PTB_eerrPRCInvalidCondID = 22088,
            PTB_eerrPRCInvalidCondDataType = 22104,
            PTB_eerrPRCInvalidRuleID = 22152,
            PTB_eerrPRCInvalidRSetID = 22216,
            PTB_eerrPRCInvalidRuleCheckSev = 22233,
            PTB_eerrPRCInvalidFxupID = 22280,
            PTB_eerrPRCInvalidFSetID = 22408,
            PTB_eerrPRCWizardCheckData = 22417,
            PTB_eerrPRCInvalidProfID = 22472,
            PTB_eerrPRCInvalidActnID = 22474,
            PTB_eerrPRCInvalidMPrfID = 22475,
            PTB_eerrPRCInvalidPGrpID = 22536,
            PTB_eerrPRCInvalidMetaDataID = 22537,
            PTB_eerrPRCInvalidMetaDataIdx = 22538,
            PTB_eerrPRCInvalidDictkey = 22539,
            PTB_eerrPRCInvalidDynParamID = 22540,

            PTB_eerrResource_ = 24576,
            PTB_eerrResourcePDFX = 24577,

            /// <summary>
            /// The Plugin band starts at 25088, only 512 above the Resource marker, so the Resource
            /// band holds just PTB_eerrResourcePDFX.
            /// </summary>
            PTB_eerrPlugin_ = 25088,
            PTB_eerrPluginHFT = 25089,
            PTB_eerrPluginDocFail = 25090,

            PTB_eerrFixup_ = 28672,
            PTB_eerrFixupCfgFileNotFound = 28673,
            PTB_eerrFixupCfgFileWrongFormat = 28674,
            PTB_eerrFixupFeatureWrongFormat = 28675,

            /// <summary>
            /// Upper bound of the numbering; every defined code lies between 0 and 65535.
            /// </summary>
            PTB_eerr_Max = 65535
        }

        /// <summary>
        /// Both outputs are raw UInt64 pointers, which is why the extern and its wrapper are
        /// unsafe.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe PTB_EError PTB_GetErrorMessage2(PTB_EError eerr, UInt64* idStr, UInt64* idLastErr);

        /// <summary>
        /// Fills idStr with the message for the code and idLastErr with the detail of the last
        /// failing call, both as new string ids.
        /// </summary>
        public static unsafe PTB_EError PTB_GetErrorMessage2(PTB_EError eerr, TStringID idStr, TStringID idLastErr)
        {
            // Both locals start at 0 and keep that value if the native side does not write them.
            UInt64 str = 0;
            UInt64 lastErr = 0;
            // The addresses of stack locals can be taken without fixed, because locals do not move
            // during the call.
            PTB_EError err = PTB_GetErrorMessage2(eerr, &str, &lastErr);
            // Both ids are copied into the id members whatever err is, so callers check the
            // returned code before using them.
            idStr.id = str;
            idLastErr.id = lastErr;
            return err;
        }
    }
}
