/*
 * Tests page arrangement, presentation, layer and colour calls on a five-page 400 x 300 source.
 * AssertOutput bundles the three checks most calls need: success, the expected page count, and the
 * arguments found in the output's record. Other tests cover the naming of split files and merging,
 * progress callbacks that can cancel, and the refusal of missing sources, non-PDF sources and
 * unwritable destinations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static ValdeVo.PDFEngine.Tests.Helpers;

namespace ValdeVo.PDFEngine.Tests
{
    public class PagesTests
    {
        // Paths beyond ASCII show the UTF-16 and UTF-8 strings cross intact.
        readonly string folder = Path.Combine(NewFolder(), "Grüße");
        readonly string src;

        public PagesTests()
        {
            Directory.CreateDirectory(folder);
            src = Pdf(folder, "five.pdf", new[] { "p0", "p1", "p2", "p3", "p4" }, "", "0 0 400 300");
        }

        string Out(string name) => Path.Combine(folder, name);

        /// <summary>
        /// Because this member is named File, it hides System.IO.File within the class, which is
        /// why that type is spelled out in full here. It writes a small input file and returns its
        /// path.
        /// </summary>
        string File(string name, string text = "config")
        {
            System.IO.File.WriteAllText(Out(name), text);
            return Out(name);
        }

        void AssertOutput(CError.PTB_EError err, string dest, int pages, string record)
        {
            Assert.Equal(OK, err);
            Assert.Equal(pages, PageCount(dest));
            Assert.Contains(record, Record(dest));
        }

        [Fact]
        public void ArrangedOutputsHaveThePagesTheirArgumentsGive()
        {
            // Imposition keeps all five pages, and both configuration paths are recorded.
            AssertOutput(CArrange.PTB_Impose(src, File("run.xml"), File("sheet.xml"), Out("impose.pdf"), null, IntPtr.Zero), Out("impose.pdf"), 5, $"runList={Out("run.xml")} sheetConfig={Out("sheet.xml")} ");
            AssertOutput(CArrange.PTB_Booklet(src, true, Out("booklet.pdf"), null, IntPtr.Zero), Out("booklet.pdf"), 4, $"src={src} cutmarks=1 ");
            // 2 by 2 per sheet puts five pages on ceil(5 / 4) = 2 sheets.
            AssertOutput(CArrange.PTB_NUp(src, 2, 2, 2.5, false, Out("nup.pdf"), null, IntPtr.Zero), Out("nup.pdf"), 2, "vtimes=2 htimes=2 distance=2.5 cutmarks=0 ");
            AssertOutput(CArrange.PTB_FillPage(src, 595.5, 842, 3, true, Out("fill.pdf"), null, IntPtr.Zero), Out("fill.pdf"), 5, "pagewidth=595.5 pageheight=842 distance=3 cutmarks=1 ");
            // Spreads are expected as page 0 alone, then 1 with 2 and 3 with 4, which makes 3.
            AssertOutput(CArrange.PTB_ReaderSpreads(src, Out("spreads.pdf"), null, IntPtr.Zero), Out("spreads.pdf"), 3, "pages=3");
            // Every page is cut in two, 5 × 2 = 10.
            AssertOutput(CArrange.PTB_SplitHalf(src, Out("half.pdf"), null, IntPtr.Zero), Out("half.pdf"), 10, "pages=10");
            // vtimes 3 and htimes 1 repeat each page on its own sheet, so five pages stay five.
            AssertOutput(CArrange.PTB_StepRepeat(src, 3, 1, 0, false, Out("step.pdf"), null, IntPtr.Zero), Out("step.pdf"), 5, "vtimes=3 htimes=1 ");
            // Slice writes two outputs, and the lower one is checked separately below.
            AssertOutput(CArrange.PTB_Slice(src, "kfp", Out("upper.pdf"), Out("lower.pdf"), null, IntPtr.Zero), Out("upper.pdf"), 5, "kfp=kfp ");
            Assert.Equal(5, PageCount(Out("lower.pdf")));
            // A zero count is a parameter failure and must leave no output file behind.
            Assert.Equal(CError.PTB_EError.PTB_eerrParamFailure, CArrange.PTB_NUp(src, 0, 2, 0, false, Out("zero.pdf"), null, IntPtr.Zero));
            Assert.False(System.IO.File.Exists(Out("zero.pdf")));
        }

        [Fact]
        public void SplitFilesAreNamedAndReportedAndMergeJoinsThem()
        {
            string parts = Out("parts");
            Directory.CreateDirectory(parts);
            var reported = new List<string>();
            // Splitting by "2" gives parts of two pages each, numbered in three digits after the
            // prefix. The callback gets each part's zero-based first page, 0, 2 and 4, and the
            // last part holds the single leftover page.
            Assert.Equal(OK, CArrange.PTB_SplitPDF(src, "2", "part", 3, parts, (id, page, u) => reported.Add($"{Path.GetFileName(Text(id))}@{page}"), IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "part001.pdf@0", "part002.pdf@2", "part003.pdf@4" }, reported);
            Assert.Equal(2, PageCount(Path.Combine(parts, "part002.pdf")));

            string other = Pdf(folder, "other.pdf", new[] { "extra" });
            // A folder in the merge list adds its files, here the three parts, giving 1 + 5 = 6
            // pages. The text positions below check list order and part order.
            AssertOutput(CArrange.PTB_MergePDF(new[] { other, parts }, Out("merged.pdf"), null, IntPtr.Zero), Out("merged.pdf"), 6, "pages=6");
            string merged = System.IO.File.ReadAllText(Out("merged.pdf"));
            Assert.True(merged.IndexOf("(extra) Tj") < merged.IndexOf("(p0) Tj") && merged.IndexOf("(p3) Tj") < merged.IndexOf("(p4) Tj"));
        }

        [Fact]
        public void PresentationLayoutsHaveTheirPages()
        {
            // PTB_eWipe is recorded as 12, and the three bools come through as 1, 0, 1.
            AssertOutput(CPresentation.PTB_Presentation(src, CPresentation.PTB_ETransition.PTB_eWipe, 5, true, false, true, Out("show.pdf"), null, IntPtr.Zero), Out("show.pdf"), 5, "transition=12 selfrunning=5 fullscreen=1 blackpage=0 progress=1 ");
            // A 2 by 2 handout needs ceil(5 / 4) = 2 pages.
            AssertOutput(CPresentation.PTB_Handout(src, CPresentation.PTB_ESlotConfig.PTB_e2by2, true, false, CPresentation.PTB_EPageFormat.PTB_eLetter, Out("handout.pdf"), null, IntPtr.Zero), Out("handout.pdf"), 2, "slotconfig=2 notes=1 slidefirstpage=0 pageformat=1 ");
            AssertOutput(CPresentation.PTB_PassePartout(src, File("bg.pdf"), 12.5, Out("frame.pdf"), null, IntPtr.Zero), Out("frame.pdf"), 5, "borderwidth=12.5 ");
            // The light table puts all five pages on one 800 by 600 page, and a null background is
            // recorded as (null).
            AssertOutput(CPresentation.PTB_LightTable(src, 800, 600, 3, null, Out("table.pdf"), null, IntPtr.Zero), Out("table.pdf"), 1, "pagewidth=800 pageheight=600 columns=3 background=(null) ");
        }

        [Fact]
        public void LayersAreListedImportedAndSplit()
        {
            // Adds two OCGs, one written /Type/OCG without a space, plus a Separation spot colour
            // and a font object.
            string layered = Pdf(folder, "layered.pdf", new[] { "a", "b" },
                "30 0 obj\n<< /Type /OCG /Name (Text) >>\nendobj\n31 0 obj\n<< /Type/OCG /Name (Graphics) >>\nendobj\n" +
                "32 0 obj\n[/Separation /Gold /DeviceCMYK 33 0 R]\nendobj\n34 0 obj\n<< /Type /Font /BaseFont /Courier >>\nendobj\n");
            Assert.Equal(OK, CLayers.PTB_EnumerateLayers(layered, true, true, true, Out("layers.txt"), null, IntPtr.Zero));
            string[] lines = System.IO.File.ReadAllLines(Out("layers.txt"));
            // The first line of the listing is skipped. After it come layers, spot colours, fonts
            // and the ICC profile count, in that order.
            Assert.Equal(new[] { "layer: Text", "layer: Graphics", "spot: Gold", "font: Courier", "icc profiles: 0" }, lines.Skip(1));

            // Importing adds a layer named Notes after the two existing ones.
            Assert.Equal(OK, CLayers.PTB_ImportAsLayer(layered, src, "Notes", Out("imported.pdf"), null, IntPtr.Zero));
            // With all three listing flags false, only the layer lines follow the first line.
            Assert.Equal(OK, CLayers.PTB_EnumerateLayers(Out("imported.pdf"), false, false, false, Out("layers.txt"), null, IntPtr.Zero));
            Assert.Equal(new[] { "layer: Text", "layer: Graphics", "layer: Notes" }, System.IO.File.ReadAllLines(Out("layers.txt")).Skip(1));

            var split = new List<string>();
            CLayers.PTB_SplitLayersCB_Net collect = (file, name, type, page, u) => split.Add($"{Path.GetFileName(Text(file))} {Text(name)} {type} {page}");
            // Without per-page splitting each layer becomes one file named after the source and
            // the layer, and is reported with page -1.
            Assert.Equal(OK, CLayers.PTB_SplitLayers(layered, false, folder, collect, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "layered_Text.pdf Text PTB_eOCG -1", "layered_Graphics.pdf Graphics PTB_eOCG -1" }, split);
            split.Clear();
            // Per-page splitting gives two layers times two pages, 4 entries. The file name gains
            // the page number, and each file holds one page.
            Assert.Equal(OK, CLayers.PTB_SplitLayers(layered, true, folder, collect, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(4, split.Count);
            Assert.Equal("layered_Graphics_1.pdf Graphics PTB_eOCG 1", split[3]);
            Assert.Equal(1, PageCount(Out("layered_Graphics_1.pdf")));
        }

        [Fact]
        public void ColoursAreConvertedAndICCProfilesExtracted()
        {
            // The configuration files are recorded with their count, in the order passed.
            AssertOutput(CColors.PTB_ConvertColors(new[] { File("a.cfg"), File("b.cfg") }, src, Out("colors.pdf"), null, IntPtr.Zero), Out("colors.pdf"), 5, $"cfgFilesCount=2 cfgFile={Out("a.cfg")} cfgFile={Out("b.cfg")} ");
            // One missing configuration file fails the whole call.
            Assert.Equal(CError.PTB_EError.PTB_eerrFileSourceFileExist, CColors.PTB_ConvertColors(new[] { File("a.cfg"), Out("missing.cfg") }, src, Out("colors.pdf"), null, IntPtr.Zero));

            string icc = Pdf(folder, "icc.pdf", new[] { "x" },
                "40 0 obj\n[/ICCBased 41 0 R]\nendobj\n41 0 obj\n<< /N 4 /Length 9 >>\nstream\nCMYK-DATA\nendstream\nendobj\n" +
                "42 0 obj\n[/ICCBased 43 0 R]\nendobj\n43 0 obj\n<< /N 3 /Length 8 >>\nstream\nRGB-DATA\nendstream\nendobj\n");
            var names = new List<string>();
            // The callback receives a proposed name for each profile and returns where to write
            // it. Returning null skips that profile, so only the first one's data is written.
            Assert.Equal(OK, CColors.PTB_ExtractICCProfile(icc, (name, u) => { names.Add(Text(name)); return names.Count == 1 ? Out("first.icc") : null; }, IntPtr.Zero, null, IntPtr.Zero));
            Assert.Equal(new[] { "icc_0.icc", "icc_1.icc" }, names);
            Assert.Equal("CMYK-DATA", System.IO.File.ReadAllText(Out("first.icc")));
        }

        [Fact]
        public void ProgressSeesEachPageAndAFalseAnswerCancels()
        {
            var seen = new List<string>();
            // Progress is reported as current over max, once per source page.
            Assert.Equal(OK, CArrange.PTB_NUp(src, 1, 2, 0, false, Out("nup.pdf"), (max, current, u) => { seen.Add($"{current}/{max}"); return true; }, IntPtr.Zero));
            Assert.Equal(new[] { "1/5", "2/5", "3/5", "4/5", "5/5" }, seen);

            seen.Clear();
            // Returning false at page 2 cancels the call with PTB_eerrCancel, and no output file
            // remains.
            Assert.Equal(CError.PTB_EError.PTB_eerrCancel, CArrange.PTB_NUp(src, 1, 2, 0, false, Out("cancelled.pdf"), (max, current, u) => { seen.Add($"{current}/{max}"); return current < 2; }, IntPtr.Zero));
            Assert.Equal(new[] { "1/5", "2/5" }, seen);
            Assert.False(System.IO.File.Exists(Out("cancelled.pdf")));
        }

        [Fact]
        public void MissingAndNonPdfSourcesAreRefused()
        {
            // A missing source, a text file passed as a PDF, and a destination inside a folder
            // that does not exist are each refused with their own error.
            Assert.Equal(CError.PTB_EError.PTB_eerrFileSourceFileExist, CArrange.PTB_SplitHalf(Out("missing.pdf"), Out("x.pdf"), null, IntPtr.Zero));
            Assert.Equal(CError.PTB_EError.PTB_eerrPreflightNoPDFFile, CPresentation.PTB_LightTable(File("plain.txt"), 1, 1, 1, null, Out("x.pdf"), null, IntPtr.Zero));
            Assert.Equal(CError.PTB_EError.PTB_eerrFileDestFolderExist, CArrange.PTB_SplitHalf(src, Path.Combine(folder, "none", "x.pdf"), null, IntPtr.Zero));
        }
    }
}
