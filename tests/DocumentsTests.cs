/*
 * Exercises the document-level CDocuments calls against small generated PDFs. Each test calls an
 * entry point with distinctive argument values, then checks the status code, the files or callback
 * calls produced, and the argument record read back from the output. xUnit builds a new instance
 * for every test, so the constructor's three-page source and the folder from NewFolder belong to
 * that test alone. The source carries an Info object, an XMP packet and a 400 x 300 page box,
 * which the extraction tests then expect to find again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static ValdeVo.PDFEngine.CDocuments;
using static ValdeVo.PDFEngine.Tests.Helpers;

namespace ValdeVo.PDFEngine.Tests
{
    public class DocumentsTests
    {
        readonly string folder = NewFolder();
        readonly string src;

        public DocumentsTests()
        {
            // Object 50 becomes the document Info through the "/Info 50 0 R " argument. The XMP
            // packet is what PTB_ExtractXMPMetadata must return verbatim, and 0 0 400 300 is what
            // QuickInfo reports as PageSize.
            src = Pdf(folder, "doc.pdf", new[] { "Hello world", "Second page", "Third" },
                "50 0 obj\n<< /Title (Report) /Author (Ann) >>\nendobj\n<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><dc:title>T</dc:title></x:xmpmeta>\n",
                "0 0 400 300", "/Info 50 0 R ");
        }

        /// <summary>
        /// Every output path lives in this instance's folder.
        /// </summary>
        string Out(string name) => Path.Combine(folder, name);

        /// <summary>
        /// Writes a small input file and returns its path, so a call can build inputs inline.
        /// </summary>
        string Write(string name, string text)
        {
            File.WriteAllText(Out(name), text);
            return Out(name);
        }

        [Fact]
        public void OverlayAndUnderlayPassThePlacement()
        {
            string over = Pdf(folder, "over.pdf", new[] { "stamp" });
            // Placement and both offsets must reach the engine unchanged. PTB_eTopCenterLeft is
            // recorded as 3, the negative offset keeps its fraction as -2.5, and the overlay keeps
            // the source's three pages.
            Assert.Equal(OK, PTB_Overlay(src, over, PTB_EPlacement.PTB_eTopCenterLeft, 10, -2.5, Out("over-out.pdf"), null, IntPtr.Zero));
            Assert.Contains("placement=3 hoffset=10 voffset=-2.5 ", Record(Out("over-out.pdf")));
            Assert.Equal(3, PageCount(Out("over-out.pdf")));
            Assert.Equal(OK, PTB_Underlay(src, over, PTB_EPlacement.PTB_eTopRight, 0, 0, Out("under-out.pdf"), null, IntPtr.Zero));
            // The record lists the source before the overlaid file, so this also catches the two
            // paths being swapped; PTB_eTopRight shows as 2.
            Assert.Contains("PTB_Underlay src=" + src + " file=" + over + " placement=2 ", Record(Out("under-out.pdf")));
            // A missing overlay file is refused with the source-file error.
            Assert.Equal(CError.PTB_EError.PTB_eerrFileSourceFileExist, PTB_Overlay(src, Out("missing.pdf"), PTB_EPlacement.PTB_eCenter, 0, 0, Out("x.pdf"), null, IntPtr.Zero));
        }

        [Fact]
        public void DocumentContentIsExtracted()
        {
            Assert.Equal(OK, PTB_ExtractText(src, Out("text.txt"), null, IntPtr.Zero));
            // Each page's text ends with a newline, and a form feed separates one page from the
            // next, so the last page ends with the newline alone.
            Assert.Equal("Hello world\n\fSecond page\n\fThird\n", File.ReadAllText(Out("text.txt")));

            // The flags ask for words with bounding boxes plus document info. That is why bbox
            // attributes appear below and quad attributes must not.
            Assert.Equal(OK, PTB_ExtractContent(src, PTB_EContentParts.PTB_eContentWords | PTB_EContentParts.PTB_eContentWordBBox | PTB_EContentParts.PTB_eContentDocInfo, Out("content.xml"), null, IntPtr.Zero));
            string content = File.ReadAllText(Out("content.xml"));
            // This word box is 30 units wide (108 to 138) and 12 high (720 to 732).
            Assert.Contains("<word text=\"world\" bbox=\"108 720 138 732\"/>", content);
            Assert.Contains("<info key=\"Author\" value=\"Ann\"/>", content);
            Assert.DoesNotContain("quad=", content);

            Assert.Equal(OK, PTB_ExtractXMPMetadata(src, null, Out("xmp.xml"), null, IntPtr.Zero));
            Assert.Equal("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><dc:title>T</dc:title></x:xmpmeta>", File.ReadAllText(Out("xmp.xml")));

            var info = new List<string>();
            // The callback receives string IDs for key and value. The expected order is version,
            // page count, size and encryption first, then the Info entries.
            Assert.Equal(OK, PTB_QuickInfo(src, (key, value, u) => info.Add(Text(key) + "=" + Text(value)), IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "PDFVersion=1.7", "Pages=3", "PageSize=400 x 300", "Encrypted=no", "Title=Report", "Author=Ann" }, info);
        }

        [Fact]
        public void VisualizerWritesAFileAPageInRange()
        {
            var files = new List<string>();
            // Parts go in as a plain uint mask. The page range runs from 1 to PTB_MAX_END_PAGE,
            // and on three pages only doc_1 and doc_2 are expected, so page numbers count from
            // zero here.
            Assert.Equal(OK, PTB_Visualizer(src, PTB_EVisualizerFormat.PTB_eImages, PTB_ESmallObjectsThreshold.PTB_eHighRes, 300, 150, 72, (uint)PTB_EVisualizerParts.PTB_eSeps, 96, 800, 600, 1, PTB_MAX_END_PAGE, folder,
                (path, u) => files.Add(Path.GetFileName(Text(path))), IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "doc_1.png", "doc_2.png" }, files);
            // The record is read from the last image written. PTB_MAX_END_PAGE appears there as
            // 4294967295, the largest uint.
            Assert.Contains("format=1 smlobj=2 inkcov=300 bmpres=150 imgres=72 parts=1536 resolution=96 width=800 height=600 firstPage=1 lastPage=4294967295 ", File.ReadAllText(Out("doc_2.png")));
        }

        [Fact]
        public void ComparisonsCountTheDifferingPages()
        {
            // Against the source, this file changes the second page's text and adds a fourth page;
            // the first and third pages stay equal.
            string other = Pdf(folder, "other.pdf", new[] { "Hello world", "Changed", "Third", "Extra" });
            double differences = -1;
            // The callback receives the difference count and returns the path the comparison
            // writes to.
            Assert.Equal(OK, PTB_Compare(src, other, PTB_ESensitivity.PTB_eSensitivityMedium, (d, u) => { differences = d; return Out("compare.txt"); }, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(2, differences);
            // The two differing pages are listed by zero-based index, 1 and 3.
            Assert.Equal("Differences: 2\npage 1\npage 3\n", File.ReadAllText(Out("compare.txt")));

            // Here the callback only supplies the output path, and the report PDF must name page
            // 3, the added page.
            Assert.Equal(OK, PTB_CompareAsReport(src, other, PTB_ECompareChannels.PTB_eChannelsCMYK, 0.5, 1, 72, 0, folder, (d, u) => Out("compare.pdf"), IntPtr.Zero, null, IntPtr.Zero));
            Assert.Contains("(page 3) Tj", File.ReadAllText(Out("compare.pdf")));
            // A destination folder that does not exist is refused, even when the callback is null.
            Assert.Equal(CError.PTB_EError.PTB_eerrFileSourceFolderExist, PTB_CompareAsReport(src, other, PTB_ECompareChannels.PTB_eChannelsRGB, 0, 0, 72, 0, Out("none"), null, IntPtr.Zero, null, IntPtr.Zero));

            var images = new List<string>();
            // One image is written per differing page. The callback receives its path and
            // zero-based page number, so the expected entries are pages 1 and 3 again.
            Assert.Equal(OK, PTB_CompareAsImage(src, other, PTB_ECompareChannels.PTB_eChannelsRGB, 0, 0, 72, 0, CExport.PTB_EImageFormat.PTB_ePNG, 150, CExport.PTB_EJPEGFormat.PTB_eBaseline_Standard, CExport.PTB_ECompression.PTB_ePDF_flate, CExport.PTB_EColorSpace.PTB_eRGB, null, 0, folder,
                (path, page, u) => images.Add($"{Path.GetFileName(Text(path))}@{page}"), IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "doc_1.png@1", "doc_3.png@3" }, images);
        }

        [Fact]
        public void CollectionFilesAreOfferedAndExtracted()
        {
            // Two files are attached to a collection built on the source with PDF/A-3b. Extraction
            // later offers them in the order given here.
            Assert.Equal(OK, PTB_CreateCollection(new[] { Write("a.txt", "alpha"), Write("b.xml", "<b/>") }, src, CPreflight.PTB_EPDFAVersion.PTB_epdfa3b, "Data", 0, Out("collection.pdf"), null, IntPtr.Zero));
            string extracted = Path.Combine(folder, "extracted");
            Directory.CreateDirectory(extracted);
            var offered = new List<string>();
            // Every embedded name matching "*" is offered to the callback, but only a.txt, the one
            // it returns true for, is written.
            Assert.Equal(OK, PTB_ExtractEmbeddedFiles(Out("collection.pdf"), "*", true, extracted, (id, u) => { offered.Add(Text(id)); return Text(id) == "a.txt"; }, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "a.txt", "b.xml" }, offered);
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(extracted).Select(Path.GetFileName));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(extracted, "a.txt")));

            // offered is reused for the second run, so it has to be emptied first.
            offered.Clear();
            // The "*.xml" pattern filters the names before the callback is asked, so b.xml is the
            // only offer.
            Assert.Equal(OK, PTB_ExtractEmbeddedFiles(Out("collection.pdf"), "*.xml", false, extracted, (id, u) => { offered.Add(Text(id)); return true; }, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "b.xml" }, offered);
            Assert.Equal("<b/>", File.ReadAllText(Path.Combine(extracted, "b.xml")));
        }

        [Fact]
        public void ZUGFeRDInvoiceIsEmbeddedAndExported()
        {
            // The invoice is embedded and then exported back under the factur-x names.
            Assert.Equal(OK, PTB_CreateZUGFeRD(src, Write("invoice.xml", "<Invoice>42</Invoice>"), Out("invoice.pdf"), null, IntPtr.Zero));
            string exported = Path.Combine(folder, "zugferd");
            Directory.CreateDirectory(exported);
            var files = new List<string>();
            // The part flags are combined and cast to uint. The callback is expected to see the
            // XML before the HTML.
            Assert.Equal(OK, PTB_ExportZUGFeRD(Out("invoice.pdf"), (uint)(PTB_EExportZUGFeRDParts.PTB_ezpXML | PTB_EExportZUGFeRDParts.PTB_ezpHTML), exported, (id, u) => files.Add(Path.GetFileName(Text(id))), IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "factur-x.xml", "factur-x.html" }, files);
            // The XML part comes back unchanged, while the HTML view escapes the markup.
            Assert.Equal("<Invoice>42</Invoice>", File.ReadAllText(Path.Combine(exported, "factur-x.xml")));
            Assert.Contains("&lt;Invoice&gt;42", File.ReadAllText(Path.Combine(exported, "factur-x.html")));
        }

        [Fact]
        public void CxFDataIsEmbeddedAndExtracted()
        {
            // Extraction reports full paths in embedding order, so files[1] is the second file
            // embedded.
            Assert.Equal(OK, PTB_EmbedCxF(src, new[] { Write("red.cxf", "<cxf>red</cxf>"), Write("blue.cxf", "<cxf>blue</cxf>") }, Out("cxf.pdf"), null, IntPtr.Zero));
            string extracted = Path.Combine(folder, "cxf");
            Directory.CreateDirectory(extracted);
            var files = new List<string>();
            Assert.Equal(OK, PTB_ExtractCxF(Out("cxf.pdf"), extracted, (id, u) => files.Add(Text(id)), IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { Path.Combine(extracted, "red.cxf"), Path.Combine(extracted, "blue.cxf") }, files);
            Assert.Equal("<cxf>blue</cxf>", File.ReadAllText(files[1]));
        }

        [Fact]
        public void RedistillAndTilingGiveTheirPages()
        {
            // A missing job options file fails with the source-file error.
            Assert.Equal(CError.PTB_EError.PTB_eerrFileSourceFileExist, PTB_Redistill(src, Out("missing.joboptions"), Out("redistilled.pdf"), null, IntPtr.Zero));
            Assert.Equal(OK, PTB_Redistill(src, Write("print.joboptions", "setting"), Out("redistilled.pdf"), null, IntPtr.Zero));
            Assert.Equal(3, PageCount(Out("redistilled.pdf")));

            // 2 by 3 tiles over three pages give 2 × 3 × 3 = 18 pages. Right-to-left and
            // bottom-to-top are both recorded as 1.
            Assert.Equal(OK, PTB_TilingByNumber(src, 2, 3, PTB_EContructionHorizontal.PTB_eRightToLeft, PTB_EContructionVertical.PTB_eBottomToTop, 5, 6, (uint)PTB_ETilingFlags.PTB_etfConstructionInformation, Out("tiles.pdf"), null, IntPtr.Zero));
            Assert.Equal(18, PageCount(Out("tiles.pdf")));
            Assert.Contains("hNumber=2 vNumber=3 hConstruction=1 vConstruction=1 hOverlap=5 vOverlap=6 flags=1 ", Record(Out("tiles.pdf")));
            // Each 400 x 300 page cut into 200 x 200 pieces needs 2 across and 2 down (300 / 200
            // rounds up). That is 4 per page, 12 for three pages.
            Assert.Equal(OK, PTB_TilingBySize(src, 200, 200, PTB_EContructionHorizontal.PTB_eLeftToRight, PTB_EContructionVertical.PTB_eTopToBottom, 0, 0, 0, Out("sized.pdf"), null, IntPtr.Zero));
            Assert.Equal(12, PageCount(Out("sized.pdf")));
            // A zero horizontal count is a parameter failure.
            Assert.Equal(CError.PTB_EError.PTB_eerrParamFailure, PTB_TilingByNumber(src, 0, 3, 0, 0, 0, 0, 0, Out("none.pdf"), null, IntPtr.Zero));
        }
    }
}
