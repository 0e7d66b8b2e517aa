/*
 * Declares bindings to pdfEngine.dll that export PDF pages as EPS files or as raster images, along
 * with the option enums those calls take. Each public method stores the caller's managed callback
 * in a static field. It then wraps that callback in a Cdecl delegate that turns the native uint
 * path id and page into a TStringID and an int, and passes the wrapper to the native export.
 * Progress callbacks take the same route through CProgress's shared static field and wrapper.
 * Because the callbacks live in static fields, each call replaces the callbacks of the one before
 * it, and calls running at the same time share them.
 */
using System;
using System.Runtime.InteropServices;

namespace ValdeVo.PDFEngine
{
    /// <summary>
    /// Inherits from CProgress, whose static _progressCommonCB field and PTB_CommonCB_Wrapper
    /// method every export here uses for progress reporting.
    /// </summary>
    public class CPrint : CProgress
    {
        #region Enum

        /// <summary>
        /// Values cross to native code as plain integers, so each number must stay equal to the one
        /// the engine expects.
        /// </summary>
        public enum PTB_EColorSpace
        {
            PTB_eCMYK = 0,
            PTB_eRGB = 1,
            PTB_eGray = 2,
            PTB_eDeviceN = 3
        }
        
        /// <summary>
        /// Values 0 to 4 select a JPEG quality and 5 selects Flate. The numbers do not follow
        /// quality order: minimum is 3 and maximum is 4, after high at 2.
        /// </summary>
        public enum PTB_ECompression
        {
            // JPEG compression (quality)
            PTB_eJPEG_low = 0,
            PTB_eJPEG_medium = 1,
            PTB_eJPEG_high = 2,
            PTB_eJPEG_minimum = 3,
            PTB_eJPEG_maximum = 4,
            // PDF
            PTB_ePDF_flate = 5
        }

        /// <summary>
        /// Bit flags meant to be combined with OR. SmoothAll is 1|2|4 = 7, so adding
        /// SimulateOverprint gives 0x0F (15). That sum, cast to uint, is what the flags parameter
        /// of the overload taking flags receives.
        /// </summary>
        public enum PTB_EImageFlags
        {
            PTB_eImgNone = 0x00000000,
            PTB_eImgSmoothLineArt = 0x00000001,
            PTB_eImgSmoothImages = 0x00000002,
            PTB_eImgSmoothText = 0x00000004,
            PTB_eImgSmoothAll = 0x00000007,
            PTB_eImgSimulateOverprint = 0x00000008
        }

        /// <summary>
        /// Selects the output file type for the SaveAsImage calls.
        /// </summary>
        public enum PTB_EImageFormat 
		    {
            PTB_eJPEG = 0,
			    PTB_ePNG = 1,
			    PTB_eTIFF = 2,
            PTB_ePDF = 3	
		    }

        /// <summary>
        /// Baseline or three-scan progressive encoding, used when the image format is JPEG.
        /// </summary>
        public enum PTB_EJPEGFormat
        {
            PTB_eBaseline_Standard = 0,
            PTB_eProgressive_3_Scan = 1
        }

        /// <summary>
        /// No explicit values are given, so Level2 is 0 and Level3 is 1.
        /// </summary>
        public enum PTB_EPostScriptLevel
        {
            PTB_eLevel2,
            PTB_eLevel3
        }

        #endregion

        #region import

        #region PTB_CreateEPS

		/// <summary>
		/// Native signature of the per-file callback. Cdecl must match the engine's calling
		/// convention, or the stack is cleaned up wrongly when the callback returns.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		private delegate void PTB_CreateEPSCB(uint idPath, uint page, IntPtr userData);

        /// <summary>
        /// The explicit LPStr attributes override CharSet.Unicode, so these path and profile
        /// strings are marshalled as ANSI char pointers. Bool parameters go as 4-byte Win32 BOOLs,
        /// and the U4 return value is read as a CError.PTB_EError code.
        /// </summary>
        [DllImport(@"pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)] 
		[return: MarshalAs( UnmanagedType.U4 )]
		private static extern CError.PTB_EError PTB_CreateEPS(
			[MarshalAs( UnmanagedType.LPStr )] string src,
			PTB_EPostScriptLevel postscriptLevel,
            [MarshalAs(UnmanagedType.Bool)]
            bool pageInfo,
            [MarshalAs(UnmanagedType.Bool)]
            bool colorbars,
            [MarshalAs(UnmanagedType.Bool)]
            bool registrationMarks,
            [MarshalAs(UnmanagedType.Bool)]
            bool cutmarks,
			double lineWeight,
            [MarshalAs(UnmanagedType.Bool)]
            bool colormanagement,
            [MarshalAs(UnmanagedType.Bool)]
            bool applyOutputPreviewSettings,
			[MarshalAs( UnmanagedType.LPStr )] string simulationProfile,
			ushort transparencyQuality,
			uint gradientResolution,
			uint bitmapResolution,
            [MarshalAs(UnmanagedType.Bool)]
            bool simulateOverprint,
			uint firstPage,
			uint lastPage,
			[MarshalAs( UnmanagedType.LPStr )] string destFolder,
			PTB_CreateEPSCB cbCreateEPS,
			IntPtr cbCreateEPSUserData,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData
		); 

        
        // delegate
        public delegate void PTB_CreateEPSCB_Net(
            TStringID idPath,
            int page,
            IntPtr userData
        );
        /// <summary>
        /// Holds only one EPS callback at a time, set by the most recent PTB_CreateEPS call and
        /// read by the wrapper while the engine runs.
        /// </summary>
        private static PTB_CreateEPSCB_Net _createEPSCB;
        /// <summary>
        /// Invoked by native code for each file produced. It wraps the raw path id in a TStringID
        /// so the managed handler can resolve it, and passes the page as an int.
        /// </summary>
        private static void PTB_CreateEPSCB_Wrapper(uint idPath, uint page, IntPtr userData)
        {
            // A native call made after the field is cleared or set to null does nothing here.
            if (_createEPSCB != null)
            {
                TStringID id = new TStringID(idPath);
                _createEPSCB(id, (int)page, userData);
            }
        }
        /// <summary>
        /// Managed entry point. It takes managed delegate types, so callers never handle native
        /// function pointers, and it returns the engine's error code unchanged.
        /// </summary>
        public static CError.PTB_EError PTB_CreateEPS(
			string src,
			PTB_EPostScriptLevel postscriptLevel,
			[MarshalAs( UnmanagedType.Bool )]
			bool pageInfo,
			[MarshalAs( UnmanagedType.Bool )]
			bool colorbars,
            [MarshalAs( UnmanagedType.Bool )]
			bool registrationMarks,
			[MarshalAs( UnmanagedType.Bool )]
			bool cutmarks,
			double lineWeight,
			[MarshalAs( UnmanagedType.Bool )]
			bool colormanagement,
            [MarshalAs( UnmanagedType.Bool )]
            bool applyOutputPreviewSettings,
			string simulationProfile,
			ushort transparencyQuality,
			uint gradientResolution,
			uint bitmapResolution,
            [MarshalAs( UnmanagedType.Bool )]
            bool simulateOverprint,
			uint firstPage,
			uint lastPage,
			string destFolder,
			PTB_CreateEPSCB_Net cbCreateEPS,
			IntPtr cbCreateEPSUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
			IntPtr cbProgressUserData
		)
        {
            // Must be assigned before the native call, because the engine may invoke the wrapper
            // at any point during that call and the wrapper reads this field.
            _createEPSCB = cbCreateEPS;

            PTB_CreateEPSCB cbCreateEPSWrapper = null;
            // When no handler is given, the wrapper stays null and is marshalled as a null
            // function pointer, so the engine receives no callback.
            if (cbCreateEPS != null) cbCreateEPSWrapper = new PTB_CreateEPSCB(PTB_CreateEPSCB_Wrapper);

            // Progress uses the field inherited from CProgress. Any other export that is running
            // also reads this field, so the latest assignment wins.
            CProgress._progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressWrapper = null;
            if(cbProgress != null) cbProgressWrapper = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

			// The arguments have the native delegate types, so overload resolution picks the
			// private extern rather than this method. The wrapper delegates are locals, and the
			// marshaller keeps them alive only for the duration of this synchronous call.
			return PTB_CreateEPS(
				src,
				postscriptLevel,
				pageInfo,
				colorbars,
				registrationMarks,
				cutmarks,
				lineWeight,
				colormanagement,
                applyOutputPreviewSettings,
				simulationProfile,
				transparencyQuality,
				gradientResolution,
				bitmapResolution,
				simulateOverprint,
				firstPage,
				lastPage,
				destFolder,
                cbCreateEPSWrapper,
				cbCreateEPSUserData,
				cbProgressWrapper,
				cbProgressUserData
				);
		}

		#endregion
		
		#region PTB_SaveAsImage

		/// <summary>
		/// Same shape as the EPS callback: a path id and a page number for each image written.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		private delegate void PTB_SaveAsImageCB(uint idPath, uint page, IntPtr userData);

        /// <summary>
        /// Oldest variant: resolution is passed as a string and there is no size, color space or
        /// flag argument.
        /// </summary>
        [DllImport(@"pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)] 
		[return: MarshalAs( UnmanagedType.U4 )]
		private static extern CError.PTB_EError PTB_SaveAsImage(
		    [MarshalAs( UnmanagedType.LPStr )] string src,
            PTB_EImageFormat imageFormat,
			[MarshalAs( UnmanagedType.LPStr )] string resolution,
			PTB_EJPEGFormat jpegFormat,
			PTB_ECompression compression,
			uint firstPage,
			uint lastPage,
			[MarshalAs( UnmanagedType.LPStr )] string destFolder,
			PTB_SaveAsImageCB cbSaveAsImage,
			IntPtr cbSaveAsImageUserData,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData
		);
	    
		/// <summary>
		/// Numeric resolution, width and height, plus a color space, but no image flags.
		/// </summary>
		[DllImport(@"pdfEngine.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)] 
		[return: MarshalAs( UnmanagedType.U4 )]
		private static extern CError.PTB_EError PTB_SaveAsImage2(
			[MarshalAs( UnmanagedType.LPStr )] string src,
			PTB_EImageFormat imageFormat,
			uint resolution,
			uint width,
			uint height,
			PTB_EJPEGFormat jpegFormat,
			PTB_ECompression compression,
			PTB_EColorSpace colorspace,
			uint firstPage,
			uint lastPage,
			[MarshalAs( UnmanagedType.LPStr )] string destFolder,
			PTB_SaveAsImageCB cbSaveAsImage,
			IntPtr cbSaveAsImageUserData,
			CProgress.PTB_CommonCB cbProgress,
			IntPtr cbProgressUserData
		) ;
	    
        /// <summary>
        /// Extends PTB_SaveAsImage2 with a flags word built from PTB_EImageFlags values.
        /// </summary>
        [DllImport(@"pdfEngine.dll", CallingConvention=CallingConvention.Cdecl, ExactSpelling=true, CharSet=CharSet.Unicode)] 
        [return: MarshalAs( UnmanagedType.U4 )]
        private static extern CError.PTB_EError PTB_SaveAsImage3(
            [MarshalAs( UnmanagedType.LPStr )] string src,
            PTB_EImageFormat imageFormat,
            uint resolution,
            uint width,
            uint height,
            PTB_EJPEGFormat jpegFormat,
            PTB_ECompression compression,
            PTB_EColorSpace colorspace,
            uint flags,
            uint firstPage,
            uint lastPage,
            [MarshalAs( UnmanagedType.LPStr )] string destFolder,
            PTB_SaveAsImageCB cbSaveAsImage,
            IntPtr cbSaveAsImageUserData,
            CProgress.PTB_CommonCB cbProgress,
            IntPtr cbProgressUserData
        );

        // delegate
        public delegate void PTB_SaveAsImageCB_Net(
			TStringID idPath, 
			int page,
			IntPtr userData
		);
		/// <summary>
		/// Shared by all three SaveAsImage overloads, so starting one export replaces the handler
		/// registered by any earlier one.
		/// </summary>
		private static PTB_SaveAsImageCB_Net _saveAsImageCB;
		/// <summary>
		/// Forwards each native image notification to the stored handler, converting the raw id to
		/// TStringID.
		/// </summary>
		private static void PTB_SaveAsImageCB_Wrapper(uint idPath, uint page, IntPtr userData)
		{
		    if (_saveAsImageCB != null)
		    {
				TStringID id = new TStringID(idPath);
				_saveAsImageCB(id, (int)page, userData);
			}
		}
        
        /// <summary>
        /// Overload with flags. It forwards to PTB_SaveAsImage3 and is the only route that passes
        /// smoothing or overprint simulation to the engine.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsImage(
            string src,
            PTB_EImageFormat imageFormat,
            uint resolution,
            uint width,
            uint height,
            PTB_EJPEGFormat jpegFormat,
            PTB_ECompression compression,
            PTB_EColorSpace colorpsace,
			uint flags,
            uint firstPage,
            uint lastPage,
            string destFolder,
			PTB_SaveAsImageCB_Net cbSaveAsImage,
            IntPtr cbSaveAsImageUserData,
			CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData
            )
        {
            // Stored before the native call for the same reason as in PTB_CreateEPS.
            _saveAsImageCB = cbSaveAsImage;
            PTB_SaveAsImageCB cbSaveAsImageWrapper = null;
            if(cbSaveAsImage != null) cbSaveAsImageWrapper = new PTB_SaveAsImageCB(PTB_SaveAsImageCB_Wrapper);
            
			CProgress._progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressWrapper = null;
            if(cbProgress != null) cbProgressWrapper = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

			return PTB_SaveAsImage3(
					src,
                    imageFormat,
                    resolution,
                    width,
                    height,
                    jpegFormat,
                    compression,
                    colorpsace,
					flags,
                    firstPage,
                    lastPage,
                    destFolder,
					cbSaveAsImageWrapper,
                    cbSaveAsImageUserData,
					cbProgressWrapper,
                    cbProgressUserData);
        }
        
        /// <summary>
        /// Without flags, this overload forwards to PTB_SaveAsImage2, so the engine receives no
        /// image flags.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsImage(
			string src,
            PTB_EImageFormat imageFormat,
            uint resolution,
            uint width,
            uint height,
            PTB_EJPEGFormat jpegFormat,
            PTB_ECompression compression,
            PTB_EColorSpace colorpsace,
            uint firstPage,
            uint lastPage,
			string destFolder,
			PTB_SaveAsImageCB_Net cbSaveAsImage,
			IntPtr cbSaveAsImageUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData
            )
        {
			_saveAsImageCB = cbSaveAsImage;
            PTB_SaveAsImageCB cbSaveAsImageWrapper = null;
			if(cbSaveAsImage != null) cbSaveAsImageWrapper = new PTB_SaveAsImageCB(PTB_SaveAsImageCB_Wrapper);
            
			CProgress._progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressWrapper = null;
			if(cbProgress != null) cbProgressWrapper = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);

			return PTB_SaveAsImage2(
					src,
                    imageFormat,
                    resolution,
                    width,
                    height,
                    jpegFormat,
                    compression,
                    colorpsace,
                    firstPage,
                    lastPage,
					destFolder,
					cbSaveAsImageWrapper,
					cbSaveAsImageUserData,
					cbProgressWrapper,
                    cbProgressUserData);
        }
        
        /// <summary>
        /// String-resolution overload. Its call below passes native delegate types, so it resolves
        /// to the extern PTB_SaveAsImage rather than recursing into itself.
        /// </summary>
        public static CError.PTB_EError PTB_SaveAsImage(
			string src,
            PTB_EImageFormat imageFormat,
			string resolution,
            PTB_EJPEGFormat jpegFormat,
            PTB_ECompression compression,
            uint firstPage,
            uint lastPage,
			string destFolder,
			PTB_SaveAsImageCB_Net cbSaveAsImage,
			IntPtr cbSaveAsImageUserData,
            CProgress.PTB_CommonCB_Net cbProgress,
            IntPtr cbProgressUserData
            )
        {
			_saveAsImageCB = cbSaveAsImage;
            PTB_SaveAsImageCB cbSaveAsImageWrapper = null;
			if(cbSaveAsImage != null) cbSaveAsImageWrapper = new PTB_SaveAsImageCB(PTB_SaveAsImageCB_Wrapper);
            
			CProgress._progressCommonCB = cbProgress;
            CProgress.PTB_CommonCB cbProgressWrapper = null;
			if(cbProgress != null) cbProgressWrapper = new CProgress.PTB_CommonCB(CProgress.PTB_CommonCB_Wrapper);
            
			return PTB_SaveAsImage(
					src,
                    imageFormat,
                    resolution,
                    jpegFormat,
                    compression,
                    firstPage,
                    lastPage,
					destFolder,
					cbSaveAsImageWrapper,
					cbSaveAsImageUserData,
					cbProgressWrapper,
                    cbProgressUserData);
        }

        #endregion
	    #endregion

        #region statics
        /// <summary>
        /// Holds uint.MaxValue (4294967295), the largest value the uint lastPage parameters of
        /// these exports can take.
        /// </summary>
        public static uint PTB_MAX_END_PAGE = uint.MaxValue;
        #endregion

    }
}
