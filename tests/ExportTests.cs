/*
 * Checks the CExport and CPrint conversions. Each call writes files into this instance's folder.
 * The tests then compare the "name@page" entries collected by the shared Collect callback, and
 * look for the arguments as recorded in the output. Because files is a field, a test clears it
 * before each further call. The constructor's three-page source has markup-like text on its second
 * page for the HTML escaping check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static ValdeVo.PDFEngine.Tests.Helpers;

namespace ValdeVo.PDFEngine.Tests
{
    public class ExportTests
    {
        readonly string folder = NewFolder();
        readonly string src;
        /// <summary>
        /// Filled by Collect and shared by every call within one test.
        /// </summary>
        readonly List<string> files = new List<string>();

        public ExportTests()
        {
            src = Pdf(folder, "doc.pdf", new[] { "one", "two <b>", "three" });
        }

        string Out(string name) => Path.Combine(folder, name);

        /// <summary>
        /// Fits the per-file callback the EPS and image exports take: a path string ID, a page
        /// number and user data.
        /// </summary>
        void Collect(TStringID path, int page, IntPtr userData) => files.Add($"{Path.GetFileName(Text(path))}@{page}");

        [Fact]
        public void EPSFilesAreWrittenAPageWithTheArgumentsAsPassed()
        {
            // The EPS flags go in as a uint mask, recorded as 136. firstPage 1 over three
            // zero-based pages yields files for pages 1 and 2 only.
            Assert.Equal(OK, CExport.PTB_SaveAsEPS(src, CExport.PTB_EPostScriptLevel.PTB_eLevel3, (uint)(CExport.PTB_EEPSFlags.PTB_eEPSAddCutMarks | CExport.PTB_EEPSFlags.PTB_eEPSWriteASCII), 0.25, "sim.icc", 50, 150, 300, 1, CExport.PTB_MAX_END_PAGE, folder, Collect, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "doc_1.eps@1", "doc_2.eps@2" }, files);
            Assert.Contains("level=1 flags=136 lineWeight=0.25 simulationProfile=sim.icc transparencyQuality=50 gradientResolution=150 bitmapResolution=300 firstPage=1 ", File.ReadAllText(Out("doc_2.eps")));

            files.Clear();
            // The CPrint variant takes each mark as its own bool, recorded as 1 or 0, and a null
            // simulation profile shows as (null). Pages 0 to 0 give the single file doc_0.eps.
            Assert.Equal(OK, CPrint.PTB_CreateEPS(src, CPrint.PTB_EPostScriptLevel.PTB_eLevel2, true, false, true, false, 1.5, true, false, null, 100, 72, 144, true, 0, 0, folder, Collect, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "doc_0.eps@0" }, files);
            Assert.Contains("level=0 pageInfo=1 colorbars=0 registrationMarks=1 cutmarks=0 lineWeight=1.5 colormanagement=1 applyOutputPreviewSettings=0 simulationProfile=(null) transparencyQuality=100 gradientResolution=72 bitmapResolution=144 simulateOverprint=1 ", File.ReadAllText(Out("doc_0.eps")));
        }

        [Fact]
        public void EveryImageOverloadReachesItsEntryPointWithItsDefaults()
        {
            // The first five calls share this JPEG format and compression, so their records differ
            // only in the arguments each overload drops.
            var jpeg = CExport.PTB_EJPEGFormat.PTB_eProgressive_3_Scan;
            var low = CExport.PTB_ECompression.PTB_eJPEG_low;
            // Each entry pairs an overload with the extension it writes and a fragment of its
            // record. The entry name in the record shows which native call the overload reached.
            // Dropped arguments must appear as their defaults: pagebox=0 and rect=(null) without a
            // page box, simulationProfile=(null) without a profile, and flags=0 without flags.
            var calls = new (Func<CError.PTB_EError> call, string ext, string record)[]
            {
                (() => CExport.PTB_SaveAsImage(src, CExport.PTB_EImageFormat.PTB_ePNG, 150, 10, 20, jpeg, low, CExport.PTB_EColorSpace.PTB_eRGB, "sim.icc", 3, CExport.PTB_EPageBox.PTB_eImgTrimBox, "0 0 10 10", 2, 2, folder, Collect, IntPtr.Zero, null, IntPtr.Zero),
                    "png", "PTB_SaveAsImage5 src=" + src + " format=1 resolution=150 width=10 height=20 jpegFormat=1 compression=0 colorspace=1 simulationProfile=sim.icc flags=3 pagebox=1 rect=0 0 10 10 "),
                (() => CExport.PTB_SaveAsImage(src, CExport.PTB_EImageFormat.PTB_eTIFF, 150, 10, 20, jpeg, low, CExport.PTB_EColorSpace.PTB_eGray, "sim.icc", 3, 2, 2, folder, Collect, IntPtr.Zero, null, IntPtr.Zero),
                    "tif", "colorspace=2 simulationProfile=sim.icc flags=3 pagebox=0 rect=(null) "),
                (() => CExport.PTB_SaveAsImage(src, CExport.PTB_EImageFormat.PTB_eJPEG, 150, 10, 20, jpeg, low, CExport.PTB_EColorSpace.PTB_eCMYK, 3, 2, 2, folder, Collect, IntPtr.Zero, null, IntPtr.Zero),
                    "jpg", "simulationProfile=(null) flags=3 pagebox=0 rect=(null) "),
                (() => CExport.PTB_SaveAsImage(src, CExport.PTB_EImageFormat.PTB_ePDF, 150, 10, 20, jpeg, low, CExport.PTB_EColorSpace.PTB_eRGBA, 2, 2, folder, Collect, IntPtr.Zero, null, IntPtr.Zero),
                    "pdf", "colorspace=4 simulationProfile=(null) flags=0 pagebox=0 rect=(null) "),
                (() => CExport.PTB_SaveAsImage(src, CExport.PTB_EImageFormat.PTB_ePNG, "300x300", jpeg, low, 2, 2, folder, Collect, IntPtr.Zero, null, IntPtr.Zero),
                    "png", "PTB_SaveAsImage src=" + src + " format=1 resolution=300x300 jpegFormat=1 compression=0 firstPage=2 "),
                (() => CPrint.PTB_SaveAsImage(src, CPrint.PTB_EImageFormat.PTB_eTIFF, 200, 5, 6, CPrint.PTB_EJPEGFormat.PTB_eBaseline_Standard, CPrint.PTB_ECompression.PTB_ePDF_flate, CPrint.PTB_EColorSpace.PTB_eDeviceN, 8, 2, 2, folder, Collect, IntPtr.Zero, null, IntPtr.Zero),
                    "tif", "PTB_SaveAsImage3 src=" + src + " format=2 resolution=200 width=5 height=6 jpegFormat=0 compression=5 colorspace=3 flags=8 "),
                (() => CPrint.PTB_SaveAsImage(src, CPrint.PTB_EImageFormat.PTB_eJPEG, 200, 5, 6, CPrint.PTB_EJPEGFormat.PTB_eBaseline_Standard, CPrint.PTB_ECompression.PTB_eJPEG_high, CPrint.PTB_EColorSpace.PTB_eGray, 2, 2, folder, Collect, IntPtr.Zero, null, IntPtr.Zero),
                    "jpg", "PTB_SaveAsImage2 src=" + src + " format=0 resolution=200 width=5 height=6 jpegFormat=0 compression=2 colorspace=2 firstPage=2 "),
                (() => CPrint.PTB_SaveAsImage(src, CPrint.PTB_EImageFormat.PTB_ePNG, "72", CPrint.PTB_EJPEGFormat.PTB_eBaseline_Standard, CPrint.PTB_ECompression.PTB_eJPEG_low, 2, 2, folder, Collect, IntPtr.Zero, null, IntPtr.Zero),
                    "png", "PTB_SaveAsImage src=" + src + " format=1 resolution=72 "),
            };
            // Every overload renders pages 2 to 2, so exactly one file, doc_2 with the format's
            // extension, is expected each time.
            foreach (var c in calls)
            {
                files.Clear();
                Assert.Equal(OK, c.call());
                Assert.Equal(new[] { $"doc_2.{c.ext}@2" }, files);
                Assert.Contains(c.record, Record(Out("doc_2." + c.ext)));
            }
        }

        [Fact]
        public void OfficeDocumentsBecomePdfAndMissingFontsAreReported()
        {
            string docx = Out("letter.docx");
            File.WriteAllText(docx, "Dear reader\nfont: Garamond\n");
            // An empty folder as the normal fonts path leaves the font named in the document
            // unfound, so substitution has to happen.
            string noFonts = NewFolder();
            Assert.Equal(OK, CLib.PTB_LibSetPath(CLib.PTB_EPathType.PTB_eptNormFonts, noFonts));

            var missing = new List<string>();
            // Kept in a typed delegate variable so the same callback can be passed to several
            // overloads.
            CExport.PTB_ExportPDFFontCB_Net onMissing = (font, substitute, u) => missing.Add(Text(font) + "->" + Text(substitute));
            // The long overload records every argument. The missing font is reported together with
            // the substitute used.
            Assert.Equal(OK, CExport.PTB_SaveAsPDF(docx, 0, CExport.PTB_MAX_END_PAGE, 2, "print.joboptions", "secret", "pro.ps", "epi.ps", Out("log.txt"), Out("full.pdf"), onMissing, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "Garamond->Helvetica" }, missing);
            Assert.Contains("flags=2 pdfsetting=print.joboptions password=secret prologue=pro.ps epilogue=epi.ps logfile=" + Out("log.txt") + " ", Record(Out("full.pdf")));
            // The log file must hold exactly the record, apart from trailing whitespace.
            Assert.Equal(Record(Out("full.pdf")), File.ReadAllText(Out("log.txt")).TrimEnd());
            Assert.Contains("(Dear reader) Tj", File.ReadAllText(Out("full.pdf")));

            // An overload without a log file records it as (null).
            Assert.Equal(OK, CExport.PTB_SaveAsPDF(docx, 0, 0, 0, null, null, "pro.ps", "epi.ps", Out("nolog.pdf"), onMissing, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Contains("prologue=pro.ps epilogue=epi.ps logfile=(null) ", Record(Out("nolog.pdf")));
            // The shortest callback overload also drops the prologue and epilogue.
            Assert.Equal(OK, CExport.PTB_SaveAsPDF(docx, 0, 0, 0, null, "pw", Out("short.pdf"), onMissing, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Contains("password=pw prologue=(null) epilogue=(null) logfile=(null) ", Record(Out("short.pdf")));
            // The bool overload turns true into flags=1 and, below, false into flags=0. Leaving
            // out the password records (null).
            Assert.Equal(OK, CExport.PTB_SaveAsPDF(docx, 0, 0, true, "setting", "pw", Out("office.pdf"), null, IntPtr.Zero));
            Assert.Contains("PTB_SaveAsPDF4 src=" + docx + " firstPage=0 lastPage=0 flags=1 pdfsetting=setting password=pw ", Record(Out("office.pdf")));
            Assert.Equal(OK, CExport.PTB_SaveAsPDF(docx, 0, 0, false, "setting", Out("office.pdf"), null, IntPtr.Zero));
            Assert.Contains(" flags=0 pdfsetting=setting password=(null) ", Record(Out("office.pdf")));

            bool substituted = false;
            // The ref overload reports substitution through the flag instead of a callback. It
            // starts false and must come back true while the font is missing.
            Assert.Equal(OK, CExport.PTB_SaveAsPDF(docx, 0, 0, 0, null, null, Out("ref.pdf"), ref substituted, null, IntPtr.Zero));
            Assert.True(substituted);

            // A font file named after the missing font, in a host fonts folder added to the search
            // path, ends the substitution. After that the callback stays silent and the flag comes
            // back false.
            string fonts = NewFolder();
            File.WriteAllText(Path.Combine(fonts, "Garamond.otf"), "font");
            Assert.Equal(OK, CLib.PTB_LibAddPath(CLib.PTB_EPathType.PTB_eptNormHostFonts, fonts));
            missing.Clear();
            Assert.Equal(OK, CExport.PTB_SaveAsPDF(docx, 0, 0, 0, null, null, Out("found.pdf"), onMissing, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Empty(missing);
            Assert.Equal(OK, CExport.PTB_SaveAsPDF(docx, 0, 0, 0, null, null, Out("ref.pdf"), ref substituted, null, IntPtr.Zero));
            Assert.False(substituted);
        }

        [Fact]
        public void PostScriptHtmlAndEpubAreWritten()
        {
            // firstPage 0 and lastPage 1 give pages=2 in the record, and PTB_ePSSPD shows as 256.
            Assert.Equal(OK, CExport.PTB_SaveAsPostScript(src, CExport.PTB_EPostScriptLevel.PTB_eLevel2, (uint)CExport.PTB_EPostScriptFlags.PTB_ePSSPD, 0.5, null, 10, 20, 30, 0, 1, Out("doc.ps"), null, IntPtr.Zero));
            Assert.Contains("level=0 flags=256 lineWeight=0.5 simulationProfile=(null) transparencyQuality=10 gradientResolution=20 bitmapResolution=30 firstPage=0 lastPage=1 dest=" + Out("doc.ps") + " pages=2", Record(Out("doc.ps")));

            string html = Path.Combine(folder, "html");
            Directory.CreateDirectory(html);
            // The HTML goes into index.html in the given folder, one page div per page. The test
            // expects the second page's < escaped and its > left as is.
            Assert.Equal(OK, CExport.PTB_SaveAsHTML(src, null, html, null, IntPtr.Zero));
            Assert.Contains("<div class=\"page\"><p>two &lt;b></p></div>", File.ReadAllText(Path.Combine(html, "index.html")));

            // EPUB records the style folder and takes all three pages.
            Assert.Equal(OK, CExport.PTB_SaveAsEPUB(src, "styles", Out("doc.epub"), null, IntPtr.Zero));
            Assert.Contains("styleFolder=styles dest=" + Out("doc.epub") + " pages=3", Record(Out("doc.epub")));
        }

        [Fact]
        public void EmailAttachmentsAreReportedAndAddPages()
        {
            string mail = Out("mail.eml");
            // The two attachment headers quote one filename and not the other, yet both are
            // expected by bare name.
            File.WriteAllText(mail, "Subject: Offer\nContent-Disposition: attachment; filename=\"offer.pdf\"\nContent-Disposition: attachment; filename=notes.txt\n");
            var attachments = new List<string>();
            CExport.PTB_EmailAttachmentCB_Net collect = (id, onerror, u) => attachments.Add($"{Text(id)}:{onerror}");
            // With PTB_eEmailAddPages each attachment adds a page to the mail's own page, giving 1
            // + 2 = 3 pages. The callback is also passed the on-error mode given here.
            Assert.Equal(OK, CExport.PTB_SaveEmailAsPDF(mail, null, CExport.PTB_EEmailLevel.PTB_eEmailPDFA3b, (uint)CExport.PTB_EEmailAttachments.PTB_eEmailAddPages, (uint)CExport.PTB_EEmailFlags.PTB_eEmailEmbedSourceEmailIntoPDF, CExport.PTB_EEmailOnError.PTB_eEmailOnErrorSkip, null, null, Out("mail.pdf"), collect, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "offer.pdf:PTB_eEmailOnErrorSkip", "notes.txt:PTB_eEmailOnErrorSkip" }, attachments);
            Assert.Equal(3, PageCount(Out("mail.pdf")));
            Assert.Contains("level=7 attachments=8 flags=1 onerror=1 ", Record(Out("mail.pdf")));

            // Without the add-pages flag only the mail page remains. The output of the same name
            // is overwritten.
            Assert.Equal(OK, CExport.PTB_SaveEmailAsPDF(mail, null, CExport.PTB_EEmailLevel.PTB_eEmailNoPDFA, 0, 0, CExport.PTB_EEmailOnError.PTB_eEmailOnErrorAbort, null, null, Out("mail.pdf"), null, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(1, PageCount(Out("mail.pdf")));
        }
    }
}
