using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The wrapper keeps its callbacks in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValdeVo.PDFEngine.Tests
{
    /// <summary>
    /// Test files in a fresh folder, and reading back what the engine hands out.
    /// </summary>
    public static class Helpers
    {
        public const CError.PTB_EError OK = CError.PTB_EError.PTB_eerrNone;

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ptb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A small PDF with a page a text and any extra objects (layers, XMP, ICC streams).
        /// </summary>
        public static string Pdf(string folder, string name, string[] pages, string extra = "", string mediaBox = "0 0 612 792", string trailer = "")
        {
            var pdf = new StringBuilder("%PDF-1.7\n1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n2 0 obj\n<< /Type /Pages /Count " + pages.Length + " >>\nendobj\n");
            for (int i = 0; i < pages.Length; i++)
            {
                int page = 10 + 2 * i;
                string content = "BT (" + pages[i] + ") Tj ET";
                pdf.Append($"{page} 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [{mediaBox}] /Contents {page + 1} 0 R >>\nendobj\n");
                pdf.Append($"{page + 1} 0 obj\n<< /Length {content.Length} >>\nstream\n{content}\nendstream\nendobj\n");
            }
            pdf.Append(extra).Append("trailer\n<< /Root 1 0 R " + trailer + ">>\n%%EOF\n");
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, pdf.ToString());
            return path;
        }

        public static string Text(TStringID id)
        {
            var size = new TSizeType();
            Assert.Equal(OK, CStrings.PTB_StringLength(id, size));
            Assert.Equal(OK, CStrings.PTB_StringGet(id, out string text, size));
            return text;
        }

        public static int PageCount(string pdf) => Regex.Matches(File.ReadAllText(pdf), "/Type ?/Page(?!s)").Count;

        public static string Record(string file) => File.ReadAllLines(file).First(l => l.StartsWith("%PTB "));
    }
}
