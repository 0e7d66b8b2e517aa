/*
 * Exposes static managed entry points for document operations in the native pdfEngine.dll: overlay
 * and underlay, XMP, text, content, embedded-file and CxF extraction, visualization, comparison,
 * redistilling, collections, ZUGFeRD creation and export, quick info and tiling. Each public
 * method first stores its managed callbacks in static fields. It then builds a native delegate
 * bound to a static wrapper, but only when the matching callback is non-null, converts every
 * string argument with UTF8String.Alloc, and calls the cdecl import of the same name. During the
 * call the engine invokes the wrappers, which turn uint string IDs into TStringID objects and
 * forward to whatever callback the most recent call stored in the shared static slot.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine
{
    /// <summary>
    /// Derives from CProgress, so the progress delegate type PTB_CommonCB, its wrapper
    /// PTB_CommonCB_Wrapper and the _progressCommonCB slot are reached unqualified. Every field and
    /// method here is static, so no instance state is involved.
    /// </summary>
    public class CDocuments : CProgress
    {
        /// <summary>
        /// Holds uint.MaxValue (4294967295), the largest value a uint page bound such as the
        /// visualizer's lastPage parameter can carry.
        /// </summary>
        public static uint PTB_MAX_END_PAGE = uint.MaxValue;

        #region Enums

        #region PTB_EPlacement

        /// <summary>
        /// The numbers are passed to the engine unchanged, so each member must keep its exact
        /// value. They do not follow declaration order: PTB_eTopCenterLeft is 3 while PTB_eTopRight
        /// is 2.
        /// </summary>
        public enum PTB_EPlacement
        {
            PTB_eTopLeft = 0,
            PTB_eTopCenter = 1,
            /// <summary>
            /// Declared before PTB_eTopRight but numbered after it; the value, not the position, is
            /// what the engine sees.
            /// </summary>
            PTB_eTopCenterLeft = 3,
            PTB_eTopRight = 2,
            PTB_eCenter = 4,
            PTB_eCenterRight = 5,
            PTB_eBottomLeft = 6,
            PTB_eBottomCenter = 7,
            PTB_eBottomRight = 8
        }

        #endregion //PTB_EPlacement

        #region PTB_EVisualizerParts

        /// <summary>
        /// Bit flags, each base member a single power of two. Group members are sums of the bits
        /// they cover, for example PTB_eSeps = 0x200 + 0x400 = 0x600. Because no bits overlap,
        /// addition gives the same result as bitwise OR. PTB_Visualizer takes this as a plain uint
        /// parts argument, so callers cast the combined value.
        /// </summary>
        public enum PTB_EVisualizerParts
        {
            PTB_eSeps = (0x200 + 0x400),
            PTB_eSeps_spot = 0x400,
            PTB_eSeps_process = 0x200,
            /// <summary>
            /// 0x100 + 0x080 + 0x040 = 0x1C0, covering the three spot sub-parts.
            /// </summary>
            PTB_eSpot = (0x100 + 0x080 + 0x040),
            PTB_eSpot_CMYK = 0x100,
            PTB_eSpot_K = 0x080,
            PTB_eSpot_Spots = 0x040,
            /// <summary>
            /// The sum is 0x010 + 0x008 + 0x020 = 0x038, selecting the CMY, CMYK and K process
            /// parts together.
            /// </summary>
            PTB_eProcess = (0x010 + 0x008 + 0x020),
            PTB_eProcess_CMYK = 0x008,
            PTB_eProcess_CMY = 0x010,
            PTB_eProcess_K = 0x020,
            PTB_eInk = 0x002 + 0x004,
            PTB_eInk_temp = 0x002,
            PTB_eInk_topo = 0x004,
            PTB_eFull = 0x001,
            /// <summary>
            /// 0x3FFFF sets bits 0 through 17, exactly the eighteen single-bit members from
            /// PTB_eFull (0x001) up to PTB_eSafety_full (0x20000). A new part on a higher bit would
            /// fall outside this value.
            /// </summary>
            PTB_eAll = 0x3FFFF,
            PTB_eImgres = 0x800 + 0x1000,
            PTB_eImgres_img = 0x800,
            PTB_eImgres_bmp = 0x1000,
            PTB_eSmallobj = (0x2000 + 0x4000),
            PTB_eSmallobj_text = 0x2000,
            PTB_eSmallobj_lines = 0x4000,
            /// <summary>
            /// 0x8000 + 0x10000 + 0x20000 = 0x38000, the three highest bits in this enum.
            /// </summary>
            PTB_eSafety = (0x8000 + 0x10000 + 0x20000),
            PTB_eSafety_bleed = 0x8000,
            PTB_eSafety_trim = 0x10000,
            PTB_eSafety_full = 0x20000
        }

        #endregion //PTB_EVisualizerParts

        #region PTB_ESensitivity

        /// <summary>
        /// Passed by value as the sensitivity argument of PTB_Compare, ranging from 0 (maximum) to
        /// 2 (minimum).
        /// </summary>
        public enum PTB_ESensitivity
        {
            PTB_eSensitivityMaximum = 0,
            PTB_eSensitivityMedium = 1,
            PTB_eSensitivityMinimum = 2
        }

        #endregion //PTB_ESensitivity

        #region PTB_EVisualizerFormat

        /// <summary>
        /// Selects the output kind of PTB_Visualizer and is sent as its format argument.
        /// </summary>
        public enum PTB_EVisualizerFormat
        {
            PTB_ePDF = 0,
            PTB_eImages = 1
        }

        #endregion //PTB_EVisualizerFormat

        #region PTB_ESmallObjectsThreshold

        /// <summary>
        /// Passed to PTB_Visualizer as smlobj, alongside the small-object bits in the parts mask.
        /// </summary>
        public enum PTB_ESmallObjectsThreshold
        {
            PTB_eLowRes = 0,
            PTB_eMediumRes = 1,
            PTB_eHighRes = 2
        }

        #endregion //PTB_ESmallObjectsThreshold

        #region PTB_EContentParts

        /// <summary>
        /// Bit flags for the parts argument of PTB_ExtractContent, which takes this enum directly.
        /// PTB_eContentNone (0) selects nothing.
        /// </summary>
        public enum PTB_EContentParts
        {
            PTB_eContentNone = 0,
            PTB_eContentWords = 0x001,
            PTB_eContentWordBBox = 0x002,
            PTB_eContentWordQuads = 0x004,
            PTB_eContentChars = 0x008,
            PTB_eContentAnnots = 0x010,
            PTB_eContentDocInfo = 0x020,
            PTB_eContentDocXMP = 0x040,
            /// <summary>
            /// Adds the seven single-bit members: 0x01 + 0x02 + 0x04 + 0x08 + 0x10 + 0x20 + 0x40 =
            /// 0x7F (127). A new part must also be added to this sum, or All will leave it out.
            /// </summary>
            PTB_eContentAll = (PTB_eContentWords + PTB_eContentWordBBox + PTB_eContentWordQuads + PTB_eContentChars + PTB_eContentAnnots + PTB_eContentDocInfo + PTB_eContentDocXMP)
        }

        #endregion //PTB_EContentParts

        #region PTB_ETilingFlags

        public enum PTB_ETilingFlags
        {
            PTB_etfNone = 0,
            PTB_etfConstructionInformation = 0x001
        }

        #endregion //PTB_ETilingFlags

        #region PTB_EContructionHorizontal

        /// <summary>
        /// Passed as hConstruction to both tiling calls and sent to the engine by value.
        /// </summary>
        public enum PTB_EContructionHorizontal
        {
            PTB_eLeftToRight = 0,
            PTB_eRightToLeft = 1
        }

        #endregion //PTB_EContructionHorizontal

        #region PTB_EContructionVertical

        /// <summary>
        /// Passed as vConstruction to both tiling calls, next to the horizontal order.
        /// </summary>
        public enum PTB_EContructionVertical
        {
            PTB_eTopToBottom = 0,
            PTB_eBottomToTop = 1
        }

        #endregion //PTB_EContructionVertical

        #region PTB_ECollectionFlags

        /// <summary>
        /// Combinable flags. PTB_CreateCollection takes flags as a plain uint, so a combination
        /// such as PTB_ecfNoPDFAConversion | PTB_ecfEmbedNonPDFasSource (0x005) is cast before it
        /// is passed.
        /// </summary>
        public enum PTB_ECollectionFlags
        {
            PTB_ecfNone = 0,
            PTB_ecfNoPDFAConversion = 0x001,
            PTB_ecfNoPDFConversion = 0x002,
            PTB_ecfEmbedNonPDFasSource = 0x004
        }

        #endregion //PTB_ECollectionFlags

        #region PTB_ECompareChannels

        /// <summary>
        /// Passed as the channels argument of PTB_CompareAsReport and PTB_CompareAsImage.
        /// </summary>
        public enum PTB_ECompareChannels
        {
            PTB_eChannelsRGB = 0,
            PTB_eChannelsCMYK = 1,
            PTB_eChannelsCMY = 2,
            PTB_eChannelsProcessCMYK = 3,
            PTB_eChannelsProcessCMY = 4,
            PTB_eChannelsProcessC = 5,
            PTB_eChannelsProcessM = 6,
            PTB_eChannelsProcessY = 7,
            PTB_eChannelsProcessK = 8
        }

        #endregion //PTB_ECompareChannels

        #region PTB_ECompareFlags

        /// <summary>
        /// The comparison imports take their flags as uint, so PTB_ecfCompareOnlyDifferences (1) is
        /// cast when passed there.
        /// </summary>
        public enum PTB_ECompareFlags
        {
            PTB_ecfCompareNone = 0,
            PTB_ecfCompareOnlyDifferences = 0x001
        }

        #endregion //PTB_ECompareFlags

        #region PTB_EExportZUGFeRDParts

        /// <summary>
        /// Bit flags for the uint parts argument of PTB_ExportZUGFeRD. For example, PTB_ezpXML |
        /// PTB_ezpHTML gives 0x006.
        /// </summary>
        public enum PTB_EExportZUGFeRDParts
        {
            PTB_ezpImages = 0x001,
            PTB_ezpXML = 0x002,
            PTB_ezpHTML = 0x004,
            PTB_ezpHTMLSynopsis = 0x008,
            PTB_ezpValidationReport = 0x010,
            /// <summary>
            /// 0x01 + 0x02 + 0x04 + 0x08 + 0x10 = 0x1F (31), every export part.
            /// </summary>
            PTB_ezpAll = (0x001 + 0x002 + 0x004 + 0x008 + 0x010)
        }
        
        #endregion //PTB_EExportZUGFeRDParts

        #endregion //Enums

        #region PTB_Overlay

        /// <summary>
        /// Strings cross as byte* pointers produced by UTF8String.Alloc, so CharSet.Unicode does
        /// not set their encoding. That setting only governs string and char parameters, and this
        /// import has none.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_Overlay(
                byte* src, byte* overlayFile, PTB_EPlacement placement,
                double hoffset, double voffset, byte* dest,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// The progress slot is written before the null check, so passing a null cbProgress clears
        /// any callback left by an earlier call and sends a null function pointer to the engine.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_Overlay(
                String src, String overlayFile, PTB_EPlacement placement,
                double hoffset, double voffset, String dest,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;

            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                // cbProgress itself is never handed to the engine; only this delegate, bound to
                // the wrapper inherited from CProgress, is.
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }
            // The engine's error code is returned as is. Nothing here inspects it or throws on
            // failure.
            return PTB_Overlay(
                UTF8String.Alloc(src), UTF8String.Alloc(overlayFile), placement,
                hoffset, voffset, UTF8String.Alloc(dest),
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_Overlay

        #region PTB_Underlay

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_Underlay(
                byte* src, byte* underlayFile, PTB_EPlacement placement,
                double hoffset, double voffset, byte* dest,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Follows the same steps as PTB_Overlay but calls the underlay import. The placement and
        /// both offsets reach the engine unchanged.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_Underlay(
                String src, String underlayFile, PTB_EPlacement placement,
                double hoffset, double voffset, String dest,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;

            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }
            return PTB_Underlay(
                UTF8String.Alloc(src), UTF8String.Alloc(underlayFile), placement,
                hoffset, voffset, UTF8String.Alloc(dest),
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_Underlay

        #region PTB_ExtractXMPMetadata

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_ExtractXMPMetadata(
                byte* src, byte* cfg, byte* dest,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// All three paths, including cfg, are converted separately through UTF8String.Alloc before
        /// the call.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_ExtractXMPMetadata(
                String src, String cfg, String dest,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;

            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }
            return PTB_ExtractXMPMetadata(UTF8String.Alloc(src), UTF8String.Alloc(cfg), UTF8String.Alloc(dest),
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_ExtractXMPMetadata

        #region PTB_Visualizer

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_Visualizer(
                byte* src, PTB_EVisualizerFormat format, PTB_ESmallObjectsThreshold smlobj,
                uint inkcov, uint bmpres, uint imgres, uint parts, uint resolution, uint width, uint height,
                uint firstPage, uint lastPage,
                byte* destFolder, PTB_CreatedFileCB cbVisualizer, IntPtr cbVisualizerUserData,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Sets two independent callback slots: _visualizerCB for created files and the progress
        /// slot. The native PTB_CreatedFileCB type is shared with PTB_ExportZUGFeRD and
        /// PTB_ExtractCxF, but each binds it to its own wrapper and field, so their stored
        /// callbacks do not overwrite one another.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_Visualizer(
                String src, PTB_EVisualizerFormat format, PTB_ESmallObjectsThreshold smlobj,
                uint inkcov, uint bmpres, uint imgres, uint parts, uint resolution, uint width, uint height,
                uint firstPage, uint lastPage,
                String destFolder, PTB_VisualizerCB_Net cbVisualizer, IntPtr cbVisualizerUserData,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            // Stored even when null, which stops PTB_VisualizerCB_Wrapper from forwarding to a
            // callback kept from a previous call.
            _visualizerCB = cbVisualizer;
            PTB_CreatedFileCB visualizerCB = null;
            if (cbVisualizer != null)
            {
                visualizerCB = new PTB_CreatedFileCB(PTB_VisualizerCB_Wrapper);
            }

            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            // No range checks are done here. For example, a firstPage greater than lastPage, or a
            // zero width or height, reaches the engine exactly as given.
            return PTB_Visualizer(
                UTF8String.Alloc(src), format, smlobj,
                inkcov, bmpres, imgres, parts,  resolution, width, height, 
                firstPage, lastPage,
                UTF8String.Alloc(destFolder), visualizerCB, cbVisualizerUserData,
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_Visualizer

        #region PTB_ExtractText

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_ExtractText(
                byte* src, byte* dest,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Same progress setup as the other wrappers, with only source and destination paths
        /// converted.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_ExtractText(
                String src, String dest,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_ExtractText(UTF8String.Alloc(src), UTF8String.Alloc(dest),
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_ExtractText

        #region PTB_ExtractContent

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_ExtractContent(
                byte* src, PTB_EContentParts parts,
                byte* dest, PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// parts is sent as the enum's integer value, for example PTB_eContentWords |
        /// PTB_eContentAnnots = 0x011.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_ExtractContent(
                String src, PTB_EContentParts parts,
                String dest, CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_ExtractContent(
                UTF8String.Alloc(src), parts,
                UTF8String.Alloc(dest), progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_ExtractContent

        #region PTB_Redistill

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_Redistill(
                byte* src, byte* pdfsetting, byte* dest,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// pdfsetting is converted like the two paths and passed between them, in the import's
        /// parameter order.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_Redistill(
                String src, String pdfsetting, String dest,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_Redistill(UTF8String.Alloc(src), UTF8String.Alloc(pdfsetting), UTF8String.Alloc(dest),
                        progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_Redistill

        #region PTB_Compare

        /// <summary>
        /// Native shape of the comparison callback: it returns a byte* string to the engine, which
        /// PTB_CompareCB_Wrapper obtains from UTF8String.Alloc.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate byte* PTB_CompareCB(double differences, IntPtr userData);
        /// <summary>
        /// Managed form returns a String for the reported difference value. Returning null is
        /// allowed and still goes through UTF8String.Alloc.
        /// </summary>
        public delegate String PTB_CompareCB_Net(double differences, IntPtr userData);

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_Compare(
                byte* src1, byte* src2, PTB_ESensitivity sensitivity,
                PTB_CompareCB cbCompare, IntPtr cbCompareUserData,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Writes _compareCB, the same slot PTB_CompareAsReport writes, so both calls forward
        /// through PTB_CompareCB_Wrapper to whichever callback was stored last.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_Compare(
                String src1, String src2, PTB_ESensitivity sensitivity,
                PTB_CompareCB_Net cbCompare, IntPtr cbCompareUserData,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _compareCB = cbCompare;
            PTB_CompareCB compareCB = null;
            if (cbCompare != null)
            {
                compareCB = new PTB_CompareCB(PTB_CompareCB_Wrapper);
            }

            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_Compare(UTF8String.Alloc(src1), UTF8String.Alloc(src2), sensitivity,
                                compareCB, cbCompareUserData,
                                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_Compare

        #region PTB_CompareAsReport

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_CompareAsReport(
                byte* src1, byte* src2, PTB_ECompareChannels channels, double threshold, double areathreshold,
                uint diffresolution, uint flags, byte* templateFolder,
                PTB_CompareCB cbCompare, IntPtr cbCompareUserData,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// threshold, areathreshold and diffresolution pass through unchanged. templateFolder is
        /// the only extra path converted beyond the two sources.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_CompareAsReport(
                String src1, String src2, PTB_ECompareChannels channels, double threshold, double areathreshold,
                uint diffresolution, uint flags, String templateFolder,
                PTB_CompareCB_Net cbCompare, IntPtr cbCompareUserData,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _compareCB = cbCompare;
            PTB_CompareCB compareCB = null;
            if (cbCompare != null)
            {
                compareCB = new PTB_CompareCB(PTB_CompareCB_Wrapper);
            }

            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_CompareAsReport(UTF8String.Alloc(src1), UTF8String.Alloc(src2), channels, threshold, areathreshold,
                                diffresolution, flags, UTF8String.Alloc(templateFolder),
                                compareCB, cbCompareUserData,
                                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_CompareAsReport

        #region PTB_CompareAsImage

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_CompareAsImage(
                byte* src1, byte* src2, PTB_ECompareChannels channels, double threshold, double areathreshold,
                uint diffresolution, uint compareFlags,
                CExport.PTB_EImageFormat imageFormat, uint resolution, CExport.PTB_EJPEGFormat jpegFormat,
                CExport.PTB_ECompression compression, CExport.PTB_EColorSpace colorpsace,
                byte* simulationProfile, uint imageFlags, byte* destFolder,
                PTB_SaveAsImageCB cbSaveAsImage, IntPtr cbSaveAsImageUserData,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Reuses CExport's image enums and managed save-image callback type. The page number each
        /// created image reports is converted from uint to int in PTB_SaveAsImageCB_Wrapper.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_CompareAsImage(
                String src1, String src2, PTB_ECompareChannels channels, double threshold, double areathreshold,
                uint diffresolution, uint compareFlags,
                CExport.PTB_EImageFormat imageFormat, uint resolution, CExport.PTB_EJPEGFormat jpegFormat,
                CExport.PTB_ECompression compression, CExport.PTB_EColorSpace colorpsace,
                String simulationProfile, uint imageFlags, String destFolder,
                CExport.PTB_SaveAsImageCB_Net cbSaveAsImage, IntPtr cbSaveAsImageUserData,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            // Only this method writes _saveAsImageCB, so the save-image wrapper forwards to the
            // callback of the latest PTB_CompareAsImage call.
            _saveAsImageCB = cbSaveAsImage;
            PTB_SaveAsImageCB saveAsImageCB = null;
            if (cbSaveAsImage != null)
            {
                saveAsImageCB = new PTB_SaveAsImageCB(PTB_SaveAsImageCB_Wrapper);
            }

            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_CompareAsImage(UTF8String.Alloc(src1), UTF8String.Alloc(src2), channels, threshold, areathreshold,
                                diffresolution, compareFlags,
                                imageFormat, resolution, jpegFormat, compression, colorpsace,
                                UTF8String.Alloc(simulationProfile), imageFlags, UTF8String.Alloc(destFolder),
                                saveAsImageCB, cbSaveAsImageUserData,
                                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_CompareAsImage

        #region PTB_CreateCollection

        /// <summary>
        /// srcFiles is an array of srcFilesCount converted string pointers, which the managed
        /// overload below keeps fixed for the whole call.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_CreateCollection(
                byte** srcFiles, uint srcFilesCount,
                byte* src, CPreflight.PTB_EPDFAVersion version, byte* relationship,
                uint flags, byte* dest,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Embeds each source file in dest; the count is taken from the array's length.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_CreateCollection(
                String[] srcFiles,
                String src, CPreflight.PTB_EPDFAVersion version, String relationship,
                uint flags, String dest,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            // One pointer slot per source path. A null srcFiles throws NullReferenceException
            // here, after the progress slot has already been written but before the engine is
            // called.
            byte*[] files = new byte*[srcFiles.Length];
            for (int i = 0; i < srcFiles.Length; i++)
            {
                files[i] = UTF8String.Alloc(srcFiles[i]);
            }
            // Pins the managed pointer array so the garbage collector cannot move it while the
            // engine reads it. With an empty array, fixed yields a null pointer and the count
            // passed is 0.
            fixed (byte** filesFixed = files)
            {
                return PTB_CreateCollection(filesFixed, (uint)files.Length,
                    UTF8String.Alloc(src), version, UTF8String.Alloc(relationship),
                    flags, UTF8String.Alloc(dest),
                    progressCommonCB, cbProgressUserData);
            }
        }

        #endregion //PTB_CreateCollection

        #region PTB_ExtractEmbeddedFiles

        /// <summary>
        /// Read by PTB_EmbeddedFilesCB_Wrapper for each file the engine reports during extraction.
        /// </summary>
        private static PTB_EmbeddedFilesCB_Net _embeddedFilesCB;

        /// <summary>
        /// The U1 return marshals bool as one byte, so each per-file answer goes back to the engine
        /// in that width.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe delegate bool PTB_EmbeddedFilesCB(uint idFile, IntPtr userData);
        /// <summary>
        /// Receives the file's string ID wrapped in a TStringID; its bool result is returned to the
        /// engine for that file.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool PTB_EmbeddedFilesCB_Net(TStringID idFile, IntPtr userData);

        /// <summary>
        /// plain is marshalled as a one-byte bool (U1) rather than the four-byte default that
        /// platform invoke uses for bool.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_ExtractEmbeddedFiles(
                byte* src, byte* filter, [MarshalAs(UnmanagedType.U1)] bool plain, byte* destFolder,
                PTB_EmbeddedFilesCB cbEmbeddedFiles, IntPtr cbEmbeddedFilesUserData,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// The U1 attribute on plain here has no marshalling effect, because this method is called
        /// from managed code; only the import's attribute matters.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_ExtractEmbeddedFiles(
                String src, String filter, [MarshalAs(UnmanagedType.U1)] bool plain, String destFolder,
                PTB_EmbeddedFilesCB_Net cbEmbeddedFiles, IntPtr cbEmbeddedFilesUserData,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _embeddedFilesCB = cbEmbeddedFiles;
            PTB_EmbeddedFilesCB embeddedFilesCB = null;
            if (cbEmbeddedFiles != null)
            {
                embeddedFilesCB = new PTB_EmbeddedFilesCB(PTB_EmbeddedFilesCB_Wrapper);
            }

            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_ExtractEmbeddedFiles(
                UTF8String.Alloc(src), UTF8String.Alloc(filter), plain, UTF8String.Alloc(destFolder),
                embeddedFilesCB, cbEmbeddedFilesUserData, progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_ExtractEmbeddedFiles

        #region PTB_CreateZUGFeRD

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_CreateZUGFeRD(
            byte* src, byte* xml, byte* dest,
            PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Same progress setup as PTB_Overlay, with src, xml and dest each converted before the
        /// call.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_CreateZUGFeRD(
                String src, String xml, String dest,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;

            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_CreateZUGFeRD(
                UTF8String.Alloc(src), UTF8String.Alloc(xml), UTF8String.Alloc(dest),
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_CreateZUGFeRD

        #region PTB_ExportZUGFeRD

        #region PTB_ExportZUGFeRDCB

        /// <summary>
        /// Read by PTB_ExportZUGFeRDCB_Wrapper; only PTB_ExportZUGFeRD writes it.
        /// </summary>
        private static PTB_ExportZUGFeRDCB_Net _exportZUGFeRDCB;

        /// <summary>
        /// Native created-file callback type, used by PTB_Visualizer, PTB_ExportZUGFeRD and
        /// PTB_ExtractCxF. The engine passes a uint string ID, and each caller binds the type to
        /// its own wrapper.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe private delegate void PTB_CreatedFileCB(uint idPath, IntPtr userData);

        public delegate void PTB_ExportZUGFeRDCB_Net(TStringID idFile, IntPtr userData);

        #endregion //PTB_ExportZUGFeRDCB

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_ExportZUGFeRD(
                byte* src, uint parts, byte* destFolder,
                PTB_CreatedFileCB cbExportZUGFeRD, IntPtr cbExportZUGFeRDUserData,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// parts is a plain uint, typically built from PTB_EExportZUGFeRDParts. For example,
        /// PTB_ezpXML | PTB_ezpValidationReport gives 0x012.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_ExportZUGFeRD(
                String src, uint parts, String destFolder,
                PTB_ExportZUGFeRDCB_Net cbExportZUGFeRD, IntPtr cbExportZUGFeRDUserData,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _exportZUGFeRDCB = cbExportZUGFeRD;
            PTB_CreatedFileCB exportZUGFeRD = null;
            if (cbExportZUGFeRD != null)
            {
                exportZUGFeRD = new PTB_CreatedFileCB(PTB_ExportZUGFeRDCB_Wrapper);
            }
            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_ExportZUGFeRD(
                UTF8String.Alloc(src), parts, UTF8String.Alloc(destFolder),
                exportZUGFeRD, cbExportZUGFeRDUserData,
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_ExportZUGFeRD

        #region PTB_QuickInfo

        #region PTB_QuickInfoCB

        /// <summary>
        /// Read by PTB_QuickInfoCB_Wrapper once for each key and value pair the engine reports.
        /// </summary>
        private static PTB_QuickInfoCB_Net _quickInfoCB;

        /// <summary>
        /// The engine passes two uint string IDs per entry, one for the key and one for the value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe private delegate void PTB_QuickInfoCB(uint idKey, uint idValue, IntPtr userData);

        public delegate void PTB_QuickInfoCB_Net(TStringID idKey, TStringID idValue, IntPtr userData);

        #endregion //PTB_QuickInfoCB

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_QuickInfo(
                byte* src,
                PTB_QuickInfoCB cbQuickInfo, IntPtr cbQuickInfoUserData,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Only src is converted. Results arrive solely through cbQuickInfo, so with a null
        /// callback the engine receives a null function pointer and no entries reach managed code.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_QuickInfo(
                String src,
                PTB_QuickInfoCB_Net cbQuickInfo, IntPtr cbQuickInfoUserData,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _quickInfoCB = cbQuickInfo;
            PTB_QuickInfoCB quickInfoCB = null;
            if (cbQuickInfo != null)
            {
                quickInfoCB = new PTB_QuickInfoCB(PTB_QuickInfoCB_Wrapper);
            }
            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_QuickInfo(
                UTF8String.Alloc(src),
                quickInfoCB, cbQuickInfoUserData,
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_QuickInfo

        #region PTB_EmbedCxF

        /// <summary>
        /// cxfFiles is an array of cxfFilesCount converted string pointers, which the managed
        /// overload below keeps fixed for the call.
        /// </summary>
        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_EmbedCxF(
                byte* src, byte** cxfFiles, uint cxfFilesCount,
                byte* dest,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Embeds the CxF files in dest; the count is taken from the array's length.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_EmbedCxF(
                String src, String[] cxfFiles,
                String dest,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            // A null cxfFiles throws NullReferenceException here, after the progress slot has been
            // set but before the engine runs.
            byte*[] files = new byte*[cxfFiles.Length];
            for (int i = 0; i < cxfFiles.Length; i++)
            {
                files[i] = UTF8String.Alloc(cxfFiles[i]);
            }
            // Pins the pointer array for the native call. An empty array gives a null pointer with
            // a count of 0.
            fixed (byte** filesFixed = files)
            {
                return PTB_EmbedCxF(UTF8String.Alloc(src), filesFixed, (uint)files.Length,
                    UTF8String.Alloc(dest),
                    progressCommonCB, cbProgressUserData);
            }
        }

        #endregion //PTB_EmbedCxF

        #region PTB_ExtractCxF

        #region PTB_ExtractCxFCB

        /// <summary>
        /// Read by PTB_ExtractCxFCB_Wrapper; only PTB_ExtractCxF writes it.
        /// </summary>
        private static PTB_ExtractCxFCB_Net _extractCxFCB;

        public delegate void PTB_ExtractCxFCB_Net(TStringID idFile, IntPtr userData);

        #endregion //PTB_ExtractCxFCB

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_ExtractCxF(
                byte* src, byte* destFolder,
                PTB_CreatedFileCB cbExtractCxF, IntPtr cbExtractCxFUserData,
                PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Uses the shared PTB_CreatedFileCB type but binds it to PTB_ExtractCxFCB_Wrapper, so
        /// files are reported to _extractCxFCB and not to the visualizer or ZUGFeRD callbacks.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_ExtractCxF(
                String src, String destFolder,
                PTB_ExtractCxFCB_Net cbExtractCxF, IntPtr cbExtractCxFUserData,
                CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            _extractCxFCB = cbExtractCxF;
            PTB_CreatedFileCB extractCxF = null;
            if (cbExtractCxF != null)
            {
                extractCxF = new PTB_CreatedFileCB(PTB_ExtractCxFCB_Wrapper);
            }
            CProgress._progressCommonCB = cbProgress;
            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }

            return PTB_ExtractCxF(
                UTF8String.Alloc(src), UTF8String.Alloc(destFolder),
                extractCxF, cbExtractCxFUserData,
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_ExtractCxF


        #region PTB_TilingByNumber

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_TilingByNumber(byte* src, uint hNumber, uint vNumber,
            PTB_EContructionHorizontal hConstruction, PTB_EContructionVertical vConstruction,
            double hOverlap, double vOverlap, uint flags,
            byte* dest,
            PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// hNumber and vNumber pass unchanged as uint counts, together with the two construction
        /// orders and the overlaps.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_TilingByNumber(String src, uint hNumber, uint vNumber,
            PTB_EContructionHorizontal hConstruction, PTB_EContructionVertical vConstruction,
            double hOverlap, double vOverlap, uint flags, String dest,
            CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;

            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }
            return PTB_TilingByNumber(
                UTF8String.Alloc(src), hNumber, vNumber, hConstruction, vConstruction,
                hOverlap, vOverlap, flags, UTF8String.Alloc(dest),
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_TilingByNumber

        #region PTB_TilingBySize

        [DllImport("pdfEngine.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern CError.PTB_EError PTB_TilingBySize(
            byte* src, double hSize, double vSize,
            PTB_EContructionHorizontal hConstruction, PTB_EContructionVertical vConstruction,
            double hOverlap, double vOverlap, uint flags, byte* dest,
            PTB_CommonCB cbProgress, IntPtr cbProgressUserData);

        /// <summary>
        /// Takes hSize and vSize as doubles in place of tile counts; otherwise identical to
        /// PTB_TilingByNumber in setup and conversion.
        /// </summary>
        public unsafe static CError.PTB_EError PTB_TilingBySize(
            String src, double hSize, double vSize,
            PTB_EContructionHorizontal hConstruction, PTB_EContructionVertical vConstruction,
            double hOverlap, double vOverlap, uint flags, String dest,
            CProgress.PTB_CommonCB_Net cbProgress, IntPtr cbProgressUserData)
        {
            CProgress._progressCommonCB = cbProgress;

            PTB_CommonCB progressCommonCB = null;
            if (cbProgress != null)
            {
                progressCommonCB = new PTB_CommonCB(PTB_CommonCB_Wrapper);
            }
            return PTB_TilingBySize(
                UTF8String.Alloc(src), hSize, vSize, hConstruction, vConstruction,
                hOverlap, vOverlap, flags, UTF8String.Alloc(dest),
                progressCommonCB, cbProgressUserData);
        }

        #endregion //PTB_TilingBySize


        #region Helper

        #region PTB_Visualizer

        #region PTB_VisualizerCB

        /// <summary>
        /// Read by PTB_VisualizerCB_Wrapper; only PTB_Visualizer writes it.
        /// </summary>
        private static PTB_VisualizerCB_Net _visualizerCB;

        public delegate void PTB_VisualizerCB_Net(TStringID idPath, IntPtr userData);

        #endregion //PTB_VisualizerCB

        /// <summary>
        /// Runs for each file the visualizer reports. It reads the static slot at call time and
        /// does nothing when that slot is null.
        /// </summary>
        private static void PTB_VisualizerCB_Wrapper(uint idPath, IntPtr userData)
        {
            if (_visualizerCB != null)
            {
                // A new TStringID is built from the raw uint for every call before the managed
                // callback sees it.
                TStringID idPathGuard = new TStringID(idPath);
                _visualizerCB(idPathGuard, userData);
            }
        }

        #endregion //PTB_Visualizer

        #region PTB_CompareAsReport

        #region PTB_CompareCB

        /// <summary>
        /// Shared by PTB_Compare and PTB_CompareAsReport; each call replaces the callback the other
        /// stored.
        /// </summary>
        private static PTB_CompareCB_Net _compareCB;

        #endregion //PTB_CompareCB

        /// <summary>
        /// Runs on the engine's thread during a comparison. A null message from the user callback,
        /// or no callback at all, is still passed through UTF8String.Alloc, so the engine gets whatever
        /// that helper yields for null.
        /// </summary>
        private unsafe static byte* PTB_CompareCB_Wrapper(double differences, IntPtr userData)
        {
            String msg = null;
            if (_compareCB != null)
            {
                msg = _compareCB(differences, userData);
            }
            // The returned pointer comes from UTF8String.Alloc after this method exits, so its lifetime
            // is whatever that helper gives; the engine reads it after the wrapper has returned.
            return UTF8String.Alloc(msg);
        }

        #endregion //PTB_CompareAsReport

        #region PTB_CompareAsImage

        #region PTB_SaveAsImageCB

        /// <summary>
        /// Read by PTB_SaveAsImageCB_Wrapper for each image PTB_CompareAsImage reports.
        /// </summary>
        private static CExport.PTB_SaveAsImageCB_Net _saveAsImageCB;

        /// <summary>
        /// Besides the string ID, the engine passes the page as a uint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe private delegate void PTB_SaveAsImageCB(uint idPath, uint page, IntPtr userData);

        #endregion //PTB_SaveAsImageCB

        private static void PTB_SaveAsImageCB_Wrapper(uint idPath, uint page, IntPtr userData)
        {
            if (_saveAsImageCB != null)
            {
                TStringID idPathGuard = new TStringID(idPath);
                // In the default unchecked context, (int)page keeps values up to int.MaxValue and
                // wraps larger ones negative. For example, 4294967295 becomes -1.
                _saveAsImageCB(idPathGuard, (int)page, userData);
            }
        }

        #endregion //PTB_CompareAsImage

        #region PTB_ExtractEmbeddedFiles

        [return: MarshalAs(UnmanagedType.U1)]
        private static bool PTB_EmbeddedFilesCB_Wrapper(uint idFile, IntPtr userData)
        {
            // Starts as true, so when no callback is stored the engine receives true for every
            // file it reports.
            bool ret = true;
            if (_embeddedFilesCB != null)
            {
                TStringID idFileGuard = new TStringID(idFile);
                // The managed callback's answer replaces the default and goes back to the engine
                // as a one-byte bool.
                ret = _embeddedFilesCB(idFileGuard, userData);
            }
            return ret;
        }

        #endregion //PTB_ExtractEmbeddedFiles

        #region PTB_ExportZUGFeRD

        /// <summary>
        /// Forwards each exported file's string ID as a TStringID and does nothing when
        /// _exportZUGFeRDCB is null.
        /// </summary>
        private static void PTB_ExportZUGFeRDCB_Wrapper(uint idFile, IntPtr userData)
        {
            if (_exportZUGFeRDCB != null)
            {
                TStringID idFileGuard = new TStringID(idFile);
                _exportZUGFeRDCB(idFileGuard, userData);
            }
        }

        #endregion //PTB_ExportZUGFeRD

        #region PTB_QuickInfo

        /// <summary>
        /// Builds two TStringID objects per entry, key first and then value, before forwarding both
        /// with userData.
        /// </summary>
        private static void PTB_QuickInfoCB_Wrapper(uint idKey, uint idValue, IntPtr userData)
        {
            if (_quickInfoCB != null)
            {
                TStringID idKeyGuard = new TStringID(idKey);
                TStringID idValueGuard = new TStringID(idValue);
                _quickInfoCB(idKeyGuard, idValueGuard, userData);
            }
        }

        #endregion //PTB_QuickInfo

        #region PTB_ExtractCxF

        /// <summary>
        /// Forwards each extracted CxF file's string ID and does nothing when _extractCxFCB is
        /// null.
        /// </summary>
        private static void PTB_ExtractCxFCB_Wrapper(uint idFile, IntPtr userData)
        {
            if (_extractCxFCB != null)
            {
                TStringID idFileGuard = new TStringID(idFile);
                _extractCxFCB(idFileGuard, userData);
            }
        }

        #endregion //PTB_ExtractCxF

        #endregion //Helper
    }
}
