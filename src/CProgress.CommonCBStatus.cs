/*
 * Holds CProgress's internal constructor and the three-member PTB_ECommonCBStatus enum, whose
 * implicit values run 0 to 2.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace ValdeVo.PDFEngine
{
    public partial class CProgress
    {
        internal CProgress() { }

        public enum PTB_ECommonCBStatus
        {
            PTB_eCommonCBStatusRestart,
            PTB_eCommonCBStatusOK,
            PTB_eCommonCBStatusAbort
        }
	}
}
