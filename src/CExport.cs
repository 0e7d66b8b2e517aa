/*
 * Wraps pdfEngine.dll export functions as static methods that take managed strings and delegates
 * and return the native CError.PTB_EError code unchanged. Each public entry point converts its
 * strings to byte pointers with UTF8String.Alloc, stores any managed callback in a static field,
 * and gives native code a Cdecl delegate bound to a static wrapper rather than the caller's
 * delegate. When native code calls back, the wrapper reads that static field, turns uint string
 * ids into TStringID values and forwards the page number as int. Shorter overloads fill in
 * defaults and forward to the fullest overload for their format. Because the callback fields are
 * static, a wrapper forwards to whatever callback the latest call of its kind stored.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace ValdeVo.PDFEngine
{
    public partial class CExport : CProgress
    {
        /// <summary>
        /// All export entry points below are static, so an instance holds no export state of its
        /// own; the constructor only exists to make the class instantiable.
        /// </summary>
        public CExport() { }

        /// <summary>
        /// Holds uint.MaxValue (4294967295), the largest value the UInt32 firstPage and lastPage
        /// parameters can carry; it is a mutable static field, not a constant.
        /// </summary>
        public static uint PTB_MAX_END_PAGE = uint.MaxValue;

        /// <summary>
        /// Bit flags meant to be ORed together and passed as the UInt32 flags argument of the EPS
        /// and PostScript exports, e.g. page info plus cut marks gives 0x01 | 0x08 = 0x09.
        /// </summary>
        public enum PTB_EPostScriptFlags
        {
            PTB_ePSNone = 0x00,
            PTB_ePSAddPageInfo = 0x01,
            PTB_ePSAddColorBars = 0x02,
            PTB_ePSAddRegistrationMarks = 0x04,
            PTB_ePSAddCutMarks = 0x08,
            /// <summary>
            /// 0x010 is the same value as 0x10, the fifth single bit.
            /// </summary>
            PTB_ePSApplyColormanagement = 0x010,
            PTB_ePSApplyOutputPreview = 0x20,
            PTB_ePSSimulateOverprint = 0x40,
            PTB_ePSWriteASCII = 0x80,
            /// <summary>
            /// This bit has no counterpart in PTB_EEPSFlags, whose members otherwise share the same
            /// values.
            /// </summary>
            PTB_ePSSPD = 0x100,
        }

        /// <summary>
        /// Same bit layout as the PostScript flags up to 0x80, used for the EPS export's UInt32
        /// flags argument.
        /// </summary>
        public enum PTB_EEPSFlags
        {
            PTB_eEPSNone = 0x00,
            PTB_eEPSAddPageInfo = 0x01,
            PTB_eEPSAddColorBars = 0x02,
            PTB_eEPSAddRegistrationMarks = 0x04,
            PTB_eEPSAddCutMarks = 0x08,
            PTB_eEPSApplyColormanagement = 0x10,
            PTB_eEPSApplyOutputPreview = 0x20,
            PTB_eEPSSimulateOverprint = 0x40,
            PTB_eEPSWriteASCII = 0x80,
        }

        /// <summary>
        /// Implicit values are 0 for Level 2 and 1 for Level 3; the enum is passed to native code
        /// by value, so reordering members changes what the DLL receives.
        /// </summary>
        public enum PTB_EPostScriptLevel
        {
            PTB_eLevel2,
            PTB_eLevel3,
        }

        /// <summary>
        /// Signature native code calls once per written file; the Cdecl attribute must match the
        /// DLL's calling convention or the stack is unbalanced on return.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PTB_SaveAsEPSCB(uint idPath, uint page, IntPtr userData);

        /// <summary>
        /// Managed form of the EPS callback: the path arrives as a TStringID and the page as int
        /// instead of raw uints.
        /// </summary>
        public delegate void PTB_SaveAsEPSCB_Net(TStringID idPath, int page, IntPtr userData);

        /// <summary>
        /// Native EPS export; strings arrive as byte pointers produced by UTF8String.Alloc, and a
        /// null callback pointer means no per-file notification.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveAsEPS(
            byte* src,
			PTB_EPostScriptLevel postscriptLevel,
			UInt32 flags,
			double lineWeight,
            byte* simulationProfile,
			UInt16 transparencyQuality,
			UInt32 gradientResolution,
			UInt32 bitmapResolution,
			UInt32 firstPage,
			UInt32 lastPage,
            byte* destFolder,
			PTB_SaveAsEPSCB cbSaveAsEPS,
			IntPtr cbSaveAsEPSUserData,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

        /// <summary>
        /// Holds the caller's EPS callback so the static wrapper can reach it when native code
        /// calls back during PTB_SaveAsEPS.
        /// </summary>
        static PTB_SaveAsEPSCB_Net _saveAsEPSCB;
		/// <summary>
		/// Public EPS export: stores the managed callbacks, builds native wrapper delegates only
		/// for non-null ones, converts the three strings and returns the DLL's error code.
		/// </summary>
		unsafe public static CError.PTB_EError PTB_SaveAsEPS(
            string src,
			PTB_EPostScriptLevel postscriptLevel,
			UInt32 flags,
			double lineWeight,
            string simulationProfile,
			UInt16 transparencyQuality,
			UInt32 gradientResolution,
			UInt32 bitmapResolution,
			UInt32 firstPage,
			UInt32 lastPage,
            string destFolder,
			PTB_SaveAsEPSCB_Net cbSaveAsEPS,
			IntPtr cbSaveAsEPSUserData,
			CProgress.PTB_CommonCB_Net cbProgress,
			IntPtr cbProgressUserData)
        {
            // Stored before the native call because native code may invoke the wrapper at any
            // point while the export runs.
            _saveAsEPSCB = cbSaveAsEPS;

            PTB_SaveAsEPSCB saveAsEPSCBtmp = null;
            // Leaving the native delegate null when no callback is given passes a null function
            // pointer, so the DLL skips the per-file notification entirely.
            if (cbSaveAsEPS != null)
                saveAsEPSCBtmp = new PTB_SaveAsEPSCB(PTB_SaveAsEPSCB_Wrapper);

            // The progress callback goes through the same pattern, using the static field and
            // wrapper shared with every other export in the class.
            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            // The return value is forwarded untouched; no managed exception is raised for an error
            // code.
            return PTB_SaveAsEPS(
                    UTF8String.Alloc(src),
                    postscriptLevel,
                    flags,
                    lineWeight,
                    UTF8String.Alloc(simulationProfile),
                    transparencyQuality,
                    gradientResolution,
                    bitmapResolution,
                    firstPage,
                    lastPage,
                    UTF8String.Alloc(destFolder),
                    saveAsEPSCBtmp,
                    cbSaveAsEPSUserData,
                    cbProgressTmp,
                    cbProgressUserData
                );
		}


        /// <summary>
        /// Entry point native code calls for each EPS file; it converts the raw path id to a
        /// TStringID before handing it to the stored managed callback.
        /// </summary>
        static void PTB_SaveAsEPSCB_Wrapper(uint idPath, uint page, IntPtr userData)
        {
            // Guards against the field being null, e.g. if a later call cleared it while this
            // export was still running.
            if (_saveAsEPSCB != null)
            {
                TStringID idPathTmp = new TStringID(idPath);
                // The cast is unchecked by default, so a page above int.MaxValue, such as
                // 3000000000, would arrive as a negative int.
                _saveAsEPSCB(idPathTmp, (int)page, userData);
            }
        }


        /// <summary>
        /// Bit flags for the image export's UInt32 flags argument; combine with OR.
        /// </summary>
        public enum PTB_EImageFlags
        {
            PTB_eImgNone = 0x00,
            PTB_eImgSmoothLineArt = 0x01,
            PTB_eImgSmoothImages = 0x02,
            PTB_eImgSmoothText = 0x04,
            /// <summary>
            /// Evaluates to 0x01 | 0x02 | 0x04 = 0x07, turning on all three smoothing bits at once.
            /// </summary>
            PTB_eImgSmoothAll = (PTB_eImgSmoothLineArt | PTB_eImgSmoothImages | PTB_eImgSmoothText),
            PTB_eImgSimulateOverprint = 0x08,
            PTB_eImgSimulatePaperColor = 0x10,
            PTB_eImgBlackpointCompensation = 0x20,
            PTB_eImgNoThinLineHeuristics = 0x40,
            PTB_eImgExtractClippingPath = 0x80,
        }
        
        /// <summary>
        /// Output file type for the image export; implicit values run from 0 for JPEG to 3 for PDF
        /// and are passed to native code by value.
        /// </summary>
        public enum PTB_EImageFormat
        {
            PTB_eJPEG,
            PTB_ePNG,
            PTB_eTIFF,
            PTB_ePDF
        }
        
        /// <summary>
        /// Compression choices for all image formats share one enum, so callers must pick a member
        /// that fits the chosen PTB_EImageFormat; values run 0 to 8 in declaration order.
        /// </summary>
        public enum PTB_ECompression
        {
            PTB_eJPEG_low,
            PTB_eJPEG_medium,
            PTB_eJPEG_high,
            PTB_eJPEG_minimum,
            PTB_eJPEG_maximum,
            PTB_ePDF_flate,
            PTB_eTIFF_none,
            PTB_eTIFF_lzw,
            PTB_eTIFF_flate
        }
        
        /// <summary>
        /// JPEG encoding style, 0 for baseline and 1 for progressive; passed even when the output
        /// format is not JPEG.
        /// </summary>
        public enum PTB_EJPEGFormat
        {
            PTB_eBaseline_Standard,
            PTB_eProgressive_3_Scan
        }
        
        /// <summary>
        /// Output color space passed by value to the full image export; implicit values run 0 for
        /// CMYK to 4 for RGBA.
        /// </summary>
        public enum PTB_EColorSpace
        {
            PTB_eCMYK,
            PTB_eRGB,
            PTB_eGray,
            PTB_eDeviceN,
            PTB_eRGBA
        }

        /// <summary>
        /// Which PDF page box bounds the rendered image; the shorter image overloads default to the
        /// crop box (value 0).
        /// </summary>
        public enum PTB_EPageBox
        {
            PTB_eImgCropBox,
            PTB_eImgTrimBox,
            PTB_eImgBleedBox,
            PTB_eImgMediaBox
        }

        /// <summary>
        /// Same native signature as the EPS callback, declared separately so each export keeps its
        /// own wrapper and static field.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PTB_SaveAsImageCB(uint idPath, uint page, IntPtr userData);

        public delegate void PTB_SaveAsImageCB_Net(TStringID idPath, int page, IntPtr userData);

        /// <summary>
        /// Older native image export that takes the resolution as a string pointer and has no size,
        /// color space, flags or page-box arguments.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveAsImage(
            byte* src,
			PTB_EImageFormat imageFormat,
			byte* resolution,
			PTB_EJPEGFormat jpegFormat,
			PTB_ECompression compression,
			UInt32 firstPage,
			UInt32 lastPage,
            byte* destFolder,
			PTB_SaveAsImageCB cbSaveAsImage,
			IntPtr cbSaveAsImageUserData,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

        /// <summary>
        /// Fuller native image export with numeric resolution, width and height plus color space,
        /// simulation profile, flags, page box and rect.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveAsImage5(
            byte* src,
			PTB_EImageFormat imageFormat,
			UInt32 resolution,
			UInt32 width,
			UInt32 height,
			PTB_EJPEGFormat jpegFormat,
			PTB_ECompression compression,
			PTB_EColorSpace colorspace,
            byte* simulationProfile,
			UInt32 flags,
			PTB_EPageBox pagebox,
            byte* rect,
			UInt32 firstPage,
			UInt32 lastPage,
            byte* destFolder,
			PTB_SaveAsImageCB cbSaveAsImage,
			IntPtr cbSaveAsImageUserData,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

		/// <summary>
		/// Fullest public image overload and the only one that reaches PTB_SaveAsImage5; the
		/// shorter numeric overloads all end up here.
		/// </summary>
		unsafe public static CError.PTB_EError PTB_SaveAsImage(
            string src,
			PTB_EImageFormat imageFormat,
			UInt32 resolution,
			UInt32 width,
			UInt32 height,
			PTB_EJPEGFormat jpegFormat,
			PTB_ECompression compression,
			PTB_EColorSpace colorpsace,
            string simulationProfile,
			UInt32 flags,
			PTB_EPageBox pagebox,
            string rect,
			UInt32 firstPage,
			UInt32 lastPage,
            string destFolder,
			PTB_SaveAsImageCB_Net cbSaveAsImage,
			IntPtr cbSaveAsImageUserData,
			CProgress.PTB_CommonCB_Net cbProgress,
			IntPtr cbProgressUserData)
        {
            // Stored first so PTB_SaveAsImageCB_Wrapper can forward to it while the native export
            // is running.
            _saveAsImageCB = cbSaveAsImage;

            PTB_SaveAsImageCB saveAsImageCBtmp = null;
            if (cbSaveAsImage != null)
                saveAsImageCBtmp = new PTB_SaveAsImageCB(PTB_SaveAsImageCB_Wrapper);

            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            // Converts the four string arguments, including rect, with UTF8String.Alloc and
            // returns the DLL's error code unchanged.
            return PTB_SaveAsImage5(
                   UTF8String.Alloc(src),
                   imageFormat,
                   resolution,
                   width,
                   height,
                   jpegFormat,
                   compression,
                   colorpsace,
                   UTF8String.Alloc(simulationProfile),
                   flags,
                   pagebox,
                   UTF8String.Alloc(rect),
                   firstPage,
                   lastPage,
                   UTF8String.Alloc(destFolder),
                   saveAsImageCBtmp,
                   cbSaveAsImageUserData,
                   cbProgressTmp,
                   cbProgressUserData
               );
		}
        
        /// <summary>
        /// Same as the full overload with the page box fixed to the crop box and rect passed as
        /// null.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsImage(
            string src,
            PTB_EImageFormat imageFormat,
            UInt32 resolution,
            UInt32 width,
            UInt32 height,
            PTB_EJPEGFormat jpegFormat,
            PTB_ECompression compression,
            PTB_EColorSpace colorpsace,
            string simulationProfile,
            UInt32 flags,
            UInt32 firstPage,
            UInt32 lastPage,
            string destFolder,
            PTB_SaveAsImageCB_Net cbSaveAsImage,
            IntPtr cbSaveAsImageUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {
            return PTB_SaveAsImage(
                src,
                imageFormat,
                resolution,
                width,
                height,
                jpegFormat,
                compression,
                colorpsace,
                simulationProfile,
                flags,
                PTB_EPageBox.PTB_eImgCropBox,
                null,
                firstPage,
                lastPage,
                destFolder,
                cbSaveAsImage,
                cbSaveAsImageUserData,
                cbProgress,
                cbProgressUserData
            );
        }

        /// <summary>
        /// Additionally passes null as the simulation profile, keeping the caller's flags.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsImage(
            string src,
            PTB_EImageFormat imageFormat,
            UInt32 resolution,
            UInt32 width,
            UInt32 height,
            PTB_EJPEGFormat jpegFormat,
            PTB_ECompression compression,
            PTB_EColorSpace colorpsace,
            UInt32 flags,
            UInt32 firstPage,
            UInt32 lastPage,
            string destFolder,
            PTB_SaveAsImageCB_Net cbSaveAsImage,
            IntPtr cbSaveAsImageUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {

            // Use default simulation profile
            return PTB_SaveAsImage(
                src,
                imageFormat,
                resolution,
                width,
                height,
                jpegFormat,
                compression,
                colorpsace,
                null,
                flags,
                PTB_EPageBox.PTB_eImgCropBox,
                null,
                firstPage,
                lastPage,
                destFolder,
                cbSaveAsImage,
                cbSaveAsImageUserData,
                cbProgress,
                cbProgressUserData
            );
        }

        /// <summary>
        /// Passes null for the simulation profile, 0 for flags (no image options set), the crop box
        /// and a null rect.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsImage(
            string src,
            PTB_EImageFormat imageFormat,
            UInt32 resolution,
            UInt32 width,
            UInt32 height,
            PTB_EJPEGFormat jpegFormat,
            PTB_ECompression compression,
            PTB_EColorSpace colorpsace,
            UInt32 firstPage,
            UInt32 lastPage,
            string destFolder,
            PTB_SaveAsImageCB_Net cbSaveAsImage,
            IntPtr cbSaveAsImageUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {

            // Use default flags
            return PTB_SaveAsImage(
                src,
                imageFormat,
                resolution,
                width,
                height,
                jpegFormat,
                compression,
                colorpsace,
                null,
                0,
                PTB_EPageBox.PTB_eImgCropBox,
                null,
                firstPage,
                lastPage,
                destFolder,
                cbSaveAsImage,
                cbSaveAsImageUserData,
                cbProgress,
                cbProgressUserData
            );
        }
        
        /// <summary>
        /// Overload for the older native entry point that takes the resolution as a string and no
        /// size, color, flags or page-box options.
        /// </summary>
        unsafe public static CError.PTB_EError PTB_SaveAsImage(
            string src,
			PTB_EImageFormat imageFormat,
            string resolution,
			PTB_EJPEGFormat jpegFormat,
			PTB_ECompression compression,
			UInt32 firstPage,
			UInt32 lastPage,
			string destFolder,
			PTB_SaveAsImageCB_Net cbSaveAsImage,
			IntPtr cbSaveAsImageUserData,
			CProgress.PTB_CommonCB_Net cbProgress,
			IntPtr cbProgressUserData)
        {
            // Shares _saveAsImageCB with the numeric overloads, so both image paths notify through
            // the same wrapper.
            _saveAsImageCB = cbSaveAsImage;
            PTB_SaveAsImageCB saveAsImageCBtmp = null;
            if (cbSaveAsImage != null)
                saveAsImageCBtmp = new PTB_SaveAsImageCB(PTB_SaveAsImageCB_Wrapper);

            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            // Resolves to the private native overload because every string argument is first
            // converted to byte* by UTF8String.Alloc.
            return PTB_SaveAsImage(
                   UTF8String.Alloc(src),
                   imageFormat,
                   UTF8String.Alloc(resolution),
                   jpegFormat,
                   compression,
                   firstPage,
                   lastPage,
                   UTF8String.Alloc(destFolder),
                   saveAsImageCBtmp,
                   cbSaveAsImageUserData,
                   cbProgressTmp,
                   cbProgressUserData
               );
		}


        /// <summary>
        /// Holds the caller's image callback for PTB_SaveAsImageCB_Wrapper; overwritten on every
        /// image export call.
        /// </summary>
        static PTB_SaveAsImageCB_Net _saveAsImageCB;
        /// <summary>
        /// Native code calls this for each image it writes; it converts the path id to TStringID
        /// and the page to int before forwarding.
        /// </summary>
        static void PTB_SaveAsImageCB_Wrapper(uint idPath, uint page, IntPtr userData)
        {
            if (_saveAsImageCB != null)
            {
                TStringID idPathTmp = new TStringID(idPath);
                _saveAsImageCB(idPathTmp, (int)page, userData);
            }
        }


        /// <summary>
        /// Bit flags for the PDF export's UInt32 flags argument; the bool forceOpenOffice overloads
        /// only ever set the 0x01 bit.
        /// </summary>
        public enum PTB_EPDFExportFlags
        {
            PTB_ePDFExportNone = 0x00,
            PTB_ePDFExportForceOpenOffice = 0x01,
            PTB_ePDFExportUseExcelPageLayout = 0x02,
        }

        /// <summary>
        /// Native signature for reporting a missing font together with the font used in its place,
        /// both as raw string ids.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PTB_ExportPDFFontCB(uint idMissingFont, uint idSubstitutedFont, IntPtr userData);

        /// <summary>
        /// Managed form of the font callback, receiving both font ids as TStringID values.
        /// </summary>
        public delegate void PTB_ExportPDFFontCB_Net(TStringID idMissingFont, TStringID idSubstitutedFont, IntPtr userData);

        /// <summary>
        /// Password is marshalled as a narrow LPStr, unlike the other strings, which go through
        /// UTF8String.Alloc.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveAsPDF4(
            byte* src,
			UInt32 firstPage,
			UInt32 lastPage,
			UInt32 flags,
            byte* pdfsetting,
            [MarshalAs(UnmanagedType.LPStr)] string password,
            byte* dest,
            bool* fontsubstitution,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

        /// <summary>
        /// Native PDF export that adds prologue, epilogue and log file paths and a missing-font
        /// callback, but has no font-substitution out value.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveAsPDF7(
            byte* src,
			UInt32 firstPage,
			UInt32 lastPage,
			UInt32 flags,
            byte* pdfsetting,
            [MarshalAs(UnmanagedType.LPStr)] string password,
            byte* prologue,
            byte* epilogue,
            byte* logfile,
            byte* dest,
			PTB_ExportPDFFontCB cbMissingFont,
			IntPtr cbMissingFontUserData,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

        /// <summary>
        /// Routes to the native PTB_SaveAsPDF4 entry point and hands back whether a font was
        /// substituted.
        /// </summary>
        unsafe public static CError.PTB_EError PTB_SaveAsPDF(
            string src,
            UInt32 firstPage,
            UInt32 lastPage,
            UInt32 flags,
            string pdfsetting,
            string password,
            string dest,
            ref Boolean fontsubstitution,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {
            // Only the progress callback is wrapped here; this path has no missing-font callback.
            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            // The ref argument is copied into a local so its address can be taken with & without a
            // fixed statement.
            bool fontsubstitutionTmp = fontsubstitution;
            CError.PTB_EError err = PTB_SaveAsPDF4(
                   UTF8String.Alloc(src),
                   firstPage,
                   lastPage,
                   flags,
                   UTF8String.Alloc(pdfsetting),
                   password,
                   UTF8String.Alloc(dest),
                   &fontsubstitutionTmp,
                   cbProgressTmp,
                   cbProgressUserData);
            // Copied back after the native call whatever err says, so the caller sees the value
            // the DLL left in the local.
            fontsubstitution = fontsubstitutionTmp;
            return err;
		}

        /// <summary>
        /// Holds the caller's missing-font callback for PTB_ExportPDFFontCB_Wrapper; overwritten on
        /// every call of the overload below.
        /// </summary>
        static PTB_ExportPDFFontCB_Net _exportPDFFontCB;
		/// <summary>
		/// Fullest PDF overload: wraps both callbacks and calls PTB_SaveAsPDF7, converting every
		/// string except the password, which the extern marshals itself.
		/// </summary>
		unsafe public static CError.PTB_EError PTB_SaveAsPDF(
            string src,
			UInt32 firstPage,
			UInt32 lastPage,
			UInt32 flags,
            string pdfsetting,
            string password,
            string prologue,
            string epilogue,
            string logfile,
            string dest,
			PTB_ExportPDFFontCB_Net cbMissingFont,
			IntPtr cbMissingFontUserData,
			CProgress.PTB_CommonCB_Net cbProgress,
			IntPtr cbProgressUserData)
        {
            // A null cbMissingFont leaves the native delegate null, so the DLL receives no font
            // callback pointer.
            _exportPDFFontCB = cbMissingFont;
            PTB_ExportPDFFontCB exportPDFFontCBtmp = null;
            if (cbMissingFont != null)
                exportPDFFontCBtmp = new PTB_ExportPDFFontCB(PTB_ExportPDFFontCB_Wrapper);

            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            // The password is passed as a plain managed string here; only the other strings go
            // through UTF8String.Alloc.
            return PTB_SaveAsPDF7(
                   UTF8String.Alloc(src),
                   firstPage,
                   lastPage,
                   flags,
                   UTF8String.Alloc(pdfsetting),
                   password,
                   UTF8String.Alloc(prologue),
                   UTF8String.Alloc(epilogue),
                   UTF8String.Alloc(logfile),
                   UTF8String.Alloc(dest),
                   exportPDFFontCBtmp,
                   cbMissingFontUserData,
                   cbProgressTmp,
                   cbProgressUserData);
		}

        /// <summary>
        /// Same as the fullest overload with logfile passed as null.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsPDF(
            string src,
            UInt32 firstPage,
            UInt32 lastPage,
            UInt32 flags,
            string pdfsetting,
            string password,
            string prologue,
            string epilogue,
            string dest,
            PTB_ExportPDFFontCB_Net cbMissingFont,
            IntPtr cbMissingFontUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {
            // Arguments line up with the 14-parameter overload: null fills the logfile slot
            // between epilogue and dest.
            return PTB_SaveAsPDF(src, firstPage, lastPage, flags, pdfsetting, password, prologue, epilogue, null, dest, cbMissingFont, cbMissingFontUserData, cbProgress, cbProgressUserData);
        }

        /// <summary>
        /// Passes null for prologue, epilogue and logfile, keeping the missing-font and progress
        /// callbacks.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsPDF(
            string src,
            UInt32 firstPage,
            UInt32 lastPage,
            UInt32 flags,
            string pdfsetting,
            string password,
            string dest,
            PTB_ExportPDFFontCB_Net cbMissingFont,
            IntPtr cbMissingFontUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {
            // The three nulls fill prologue, epilogue and logfile in that order.
            return PTB_SaveAsPDF(src, firstPage, lastPage, flags, pdfsetting, password, null, null, null, dest, cbMissingFont, cbMissingFontUserData, cbProgress, cbProgressUserData);
        }

        /// <summary>
        /// Convenience overload that builds flags from one bool and goes through the PTB_SaveAsPDF4
        /// path, discarding the font-substitution result.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsPDF(
            string src,
            UInt32 firstPage,
            UInt32 lastPage,
            bool forceOpenOffice,
            string pdfsetting,
            string password,
            string dest,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
		{
            // Starts from PTB_ePDFExportNone (0); forceOpenOffice true gives flags = 0 | 0x01 = 1,
            // false leaves 0.
            UInt32 flags = Convert.ToUInt32(PTB_EPDFExportFlags.PTB_ePDFExportNone);
            if (forceOpenOffice)
                flags |= Convert.ToUInt32(PTB_EPDFExportFlags.PTB_ePDFExportForceOpenOffice);

            // Local needed only because the target overload takes a ref argument; its value after
            // the call is not returned to the caller.
            Boolean fontsubstitution = false;

            // The ref argument selects the overload that calls PTB_SaveAsPDF4 rather than the
            // PTB_SaveAsPDF7 path.
            return PTB_SaveAsPDF(
                src,
                firstPage,
                lastPage,
                flags,
                pdfsetting,
                password,
                dest,
                ref fontsubstitution,
                cbProgress,
                cbProgressUserData);
		}

        /// <summary>
        /// Same as the overload above but with no password parameter; null is passed in its place.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsPDF(
            string src,
            UInt32 firstPage,
            UInt32 lastPage,
            bool forceOpenOffice,
            string pdfsetting,
            string dest,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
		{
            UInt32 flags = Convert.ToUInt32(PTB_EPDFExportFlags.PTB_ePDFExportNone);
            if (forceOpenOffice)
                flags |= Convert.ToUInt32(PTB_EPDFExportFlags.PTB_ePDFExportForceOpenOffice);

            Boolean fontsubstitution = false;

            // The null fills the password slot between pdfsetting and dest.
            return PTB_SaveAsPDF(
                src,
                firstPage,
                lastPage,
                flags,
                pdfsetting,
                null,
                dest,
                ref fontsubstitution,
                cbProgress,
                cbProgressUserData);
		}


        /// <summary>
        /// Native code calls this for each substituted font; it converts both ids to TStringID
        /// before forwarding to the stored callback.
        /// </summary>
        static void PTB_ExportPDFFontCB_Wrapper(uint idMissingFont, uint idSubstitutedFont, IntPtr userData)
        {
            if (_exportPDFFontCB != null)
            {
                TStringID idMissingFontTmp = new TStringID(idMissingFont);
                TStringID idSubstitutedFontTmp = new TStringID(idSubstitutedFont);
                _exportPDFFontCB(idMissingFontTmp, idSubstitutedFontTmp, userData);
            }
        }


        /// <summary>
        /// Native PostScript export; takes the same rendering parameters as the EPS export but
        /// writes to one destination and has no per-file callback.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveAsPostScript(
            byte* src,
			PTB_EPostScriptLevel postscriptLevel,
			UInt32 flags,
			double lineWeight,
            byte* simulationProfile,
			UInt16 transparencyQuality,
			UInt32 gradientResolution,
			UInt32 bitmapResolution,
			UInt32 firstPage,
			UInt32 lastPage,
            byte* dest,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

        /// <summary>
        /// Converts the three strings, wraps only the progress callback, and returns the DLL's
        /// error code unchanged.
        /// </summary>
        unsafe public static CError.PTB_EError PTB_SaveAsPostScript(
            string src, 
			PTB_EPostScriptLevel postscriptLevel,
			UInt32 flags, 
			double lineWeight,
            string simulationProfile,
			UInt16 transparencyQuality,
			UInt32 gradientResolution,
			UInt32 bitmapResolution,
			UInt32 firstPage,
			UInt32 lastPage,
            string dest,
			CProgress.PTB_CommonCB_Net cbProgress,
			IntPtr cbProgressUserData)
        {
            // Shares the static progress field with every other export, so the wrapper reports to
            // the callback set by the latest export call.
            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            return PTB_SaveAsPostScript(
                    UTF8String.Alloc(src),
                    postscriptLevel,
                    flags,
                    lineWeight,
                    UTF8String.Alloc(simulationProfile),
                    transparencyQuality,
                    gradientResolution,
                    bitmapResolution,
                    firstPage,
                    lastPage,
                    UTF8String.Alloc(dest),
                    cbProgressTmp,
                    cbProgressUserData);
		}


        /// <summary>
        /// Native HTML export taking a source, a style folder and a destination folder.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveAsHTML(
            byte* src,
            byte* styleFolder,
            byte* destFolder,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

        /// <summary>
        /// Converts the three paths with UTF8String.Alloc and wraps the progress callback; there is
        /// no per-file callback for HTML.
        /// </summary>
        unsafe public static CError.PTB_EError PTB_SaveAsHTML(
            string src, 
			string styleFolder,
			string destFolder,
			CProgress.PTB_CommonCB_Net cbProgress,
			IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            // Argument order must match the extern: source, style folder, destination folder.
            return PTB_SaveAsHTML(
                    UTF8String.Alloc(src),
                    UTF8String.Alloc(styleFolder), 
                    UTF8String.Alloc(destFolder),
                    cbProgressTmp,
                    cbProgressUserData
                );
		}


        /// <summary>
        /// Native EPUB export; same shape as the HTML export but the last path is a destination
        /// rather than a folder.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveAsEPUB(
            byte* src,
            byte* styleFolder,
            byte* dest,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

        /// <summary>
        /// Same pattern as PTB_SaveAsHTML: only the progress callback is wrapped.
        /// </summary>
        unsafe public static CError.PTB_EError PTB_SaveAsEPUB(
            string src, 
			string styleFolder,
            string dest, 
			CProgress.PTB_CommonCB_Net cbProgress,
			IntPtr cbProgressUserData)
        {
            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            return PTB_SaveAsEPUB(
                    UTF8String.Alloc(src),
                    UTF8String.Alloc(styleFolder), 
                    UTF8String.Alloc(dest),
                    cbProgressTmp,
                    cbProgressUserData
                );
		}


        /// <summary>
        /// Bit flags for the email export's UInt32 flags argument; only one option bit is defined.
        /// </summary>
        public enum PTB_EEmailFlags
        {
            PTB_eEmailNone = 0x00,
            PTB_eEmailEmbedSourceEmailIntoPDF = 0x01,
        }

        /// <summary>
        /// PDF/A conformance level for the email export; implicit values run 0 for none to 8 for
        /// PDF/A-3u and are passed by value.
        /// </summary>
        public enum PTB_EEmailLevel 
        {
            PTB_eEmailNoPDFA,
            PTB_eEmailPDFA1a,
            PTB_eEmailPDFA1b,
            PTB_eEmailPDFA2a,
            PTB_eEmailPDFA2b,
            PTB_eEmailPDFA2u,
            PTB_eEmailPDFA3a,
            PTB_eEmailPDFA3b,
            PTB_eEmailPDFA3u,
        }

        /// <summary>
        /// What to do when an attachment fails, passed to the native export and echoed back in each
        /// attachment callback; values 0 to 2.
        /// </summary>
        public enum PTB_EEmailOnError
        {
            PTB_eEmailOnErrorFallback,
            PTB_eEmailOnErrorSkip,
            PTB_eEmailOnErrorAbort,
        }

        /// <summary>
        /// Native signature for attachment notifications, carrying the attachment id and the
        /// on-error setting.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PTB_EmailAttachmentCB(uint idAttachment, PTB_EEmailOnError onerror, IntPtr userData);

        public delegate void PTB_EmailAttachmentCB_Net(TStringID idAttachment, PTB_EEmailOnError onerror, IntPtr userData);

        /// <summary>
        /// Bit flags passed as the UInt32 attachments argument; 0x00 is the default, and single
        /// bits such as 0x02 | 0x04 can be combined.
        /// </summary>
        public enum PTB_EEmailAttachments
        {
            PTB_eEmailDefault = 0x00,
            PTB_eEmailIgnore = 0x01,
            PTB_eEmailEmbedOriginal = 0x02,
            PTB_eEmailEmbedPDF = 0x04,
            PTB_eEmailAddPages = 0x08,
        }

        /// <summary>
        /// Native email-to-PDF export; attachments and flags are raw bit masks built from
        /// PTB_EEmailAttachments and PTB_EEmailFlags.
        /// </summary>
        [DllImport("pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		unsafe private static extern CError.PTB_EError PTB_SaveEmailAsPDF(
            byte* src,
            byte* templateFolder,
			PTB_EEmailLevel level,
            UInt32 attachments,
			UInt32 flags,
			PTB_EEmailOnError onerror,
            byte* noconvert,
            byte* noembed,
            byte* dest,
			PTB_EmailAttachmentCB cbAttachment,
			IntPtr cbAttachmentUserData,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData);

        /// <summary>
        /// Holds the caller's attachment callback for PTB_EmailAttachmentCB_Wrapper; overwritten on
        /// every email export call.
        /// </summary>
        static PTB_EmailAttachmentCB_Net _emailAttachmentCB;
		/// <summary>
		/// Converts the five strings, wraps the attachment and progress callbacks when present, and
		/// returns the native error code unchanged.
		/// </summary>
		unsafe public static CError.PTB_EError PTB_SaveEmailAsPDF(
            string src,
            string templateFolder,
            PTB_EEmailLevel level,
            UInt32 attachments,
            UInt32 flags,
            PTB_EEmailOnError onerror,
            string noconvert,
            string noembed,
            string dest,
            PTB_EmailAttachmentCB_Net cbAttachment,
            IntPtr cbAttachmentUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData)
        {
            // Stored before the native call so the wrapper can reach it as soon as the DLL starts
            // reporting attachments.
            _emailAttachmentCB = cbAttachment;

            PTB_EmailAttachmentCB emailAttachmentCBtmp = null;
            if (cbAttachment != null)
                emailAttachmentCBtmp = new PTB_EmailAttachmentCB(PTB_EmailAttachmentCB_Wrapper);

            _progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressTmp = null;
            if (cbProgress != null)
                cbProgressTmp = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

            // The same onerror value goes to native code here and comes back through the
            // attachment callback.
            return PTB_SaveEmailAsPDF(
                   UTF8String.Alloc(src),
                   UTF8String.Alloc(templateFolder),
                   level,
                   attachments,
                   flags,
                   onerror,
                   UTF8String.Alloc(noconvert),
                   UTF8String.Alloc(noembed),
                   UTF8String.Alloc(dest),
                   emailAttachmentCBtmp,
                   cbAttachmentUserData,
                   cbProgressTmp,
                   cbProgressUserData
               );
		}


        /// <summary>
        /// Converts the attachment id to TStringID and passes the on-error value through unchanged
        /// to the stored callback.
        /// </summary>
        static void PTB_EmailAttachmentCB_Wrapper(uint idAttachment, PTB_EEmailOnError onerror, IntPtr userData)
        {
            if (_emailAttachmentCB != null)
            {
                TStringID idAttachmentTmp = new TStringID(idAttachment);
                _emailAttachmentCB(idAttachmentTmp, onerror, userData);
            }
        }
    }
}
