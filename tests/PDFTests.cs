/*
 * Runs both jobs through Program's Main on small PDFs written here, whose page widths tell the
 * pages apart, then checks the range rules and the errors that come back in the Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace SeldaRio.Tests
{
    /// <summary>
    /// Builds small PDFs in a temporary folder, runs both jobs on them through Program's Main or
    /// PDF's methods directly, and reads the output back with iText. Each page gets its own width,
    /// so the list of widths shows which source pages survived and in what order. Turned pages are
    /// checked both by their shown size and by the transform the page's content applies. Errors are
    /// checked through the Result's flag and message, and by the output file not being written.
    /// </summary>
    public class PDFTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance and so its own folder, which Dispose deletes together
        /// with every PDF written into it.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(params int[] widths)
        {
            // Every page is 200 high, so only the width tells the pages apart: Write(110, 120)
            // gives two pages, 110 and 120 wide.
            return Write(widths.Select(w => new Rectangle(w, 200)).ToArray());
        }

        private string Write(params Rectangle[] sizes)
        {
            string path = Path.Combine(dir, Path.GetRandomFileName() + ".pdf");
            // The document starts at the first size, and SetPageSize before each NewPage sets the
            // size of the page that follows.
            Document pdfDocument = new Document(sizes[0]);
            PdfWriter.GetInstance(pdfDocument, new FileStream(path, FileMode.Create));
            pdfDocument.Open();
            foreach (Rectangle size in sizes)
            {
                pdfDocument.SetPageSize(size);
                pdfDocument.NewPage();
                // The paragraph gives each page content, so iText writes the page and does not
                // skip it as empty.
                pdfDocument.Add(new Paragraph("page"));
            }
            pdfDocument.Close();
            return path;
        }

        // The width of each page as a viewer shows it, in page order.
        private static string Widths(string path)
        {
            PdfReader pdfReader = new PdfReader(path);
            // GetPageSizeWithRotation swaps width and height for a page turned 90 or 270 degrees,
            // so a turned page reports its shown width.
            string widths = string.Join(",", Enumerable.Range(1, pdfReader.NumberOfPages).Select(p => pdfReader.GetPageSizeWithRotation(p).Width));
            pdfReader.Close();
            return widths;
        }

        private static string Shown(string path, int page)
        {
            PdfReader pdfReader = new PdfReader(path);
            // Two pages match only when the text form of their shown rectangles agrees.
            string shown = pdfReader.GetPageSizeWithRotation(page).ToString();
            pdfReader.Close();
            return shown;
        }

        // The matrices of a page's content stream joined, which take the imported source page to
        // the output page's own unturned space; the identity leaves it where it stood in the source.
        private static Matrix3x2 Drawn(string path, int page)
        {
            PdfReader pdfReader = new PdfReader(path);
            PdfContentParser parser = new PdfContentParser(new PrTokeniser(pdfReader.GetPageContent(page)));
            List<PdfObject> operands = new List<PdfObject>();
            Matrix3x2 matrix = Matrix3x2.Identity;
            // Parse fills the list with a command's operands and then its operator, and returns an
            // empty list at the end of the stream.
            while (parser.Parse(operands).Count > 0)
            {
                if (operands[^1].ToString() == "cm")
                {
                    float[] v = operands.Take(6).Select(o => ((PdfNumber)o).FloatValue).ToArray();
                    // Each cm is multiplied on the left of the matrix built so far, because a
                    // later cm acts inside the space set by the earlier ones.
                    matrix = new Matrix3x2(v[0], v[1], v[2], v[3], v[4], v[5]) * matrix;
                }
            }
            pdfReader.Close();
            return matrix;
        }

        [Fact]
        public void RemoveDropsTheNamedPages()
        {
            string output = Path.Combine(dir, "out.pdf");

            Assert.Equal(0, Program.Main(new[] { "remove", output, Write(110, 120, 130, 140, 150), "1,3-4" }));
            // Removing pages 1, 3 and 4 of 110 to 150 leaves 120 and 150.
            Assert.Equal("120,150", Widths(output));
        }

        [Fact]
        public void MergeJoinsSourcesInListOrder()
        {
            string output = Path.Combine(dir, "out.pdf");

            Assert.Equal(0, Program.Main(new[] { "merge", output, Write(300), Write(110, 120) }));
            Assert.Equal("300,110,120", Widths(output));
        }

        // Each turn of a page size adds 90 degrees to its rotation.
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void BothJobsKeepATurnedPageAsShown(int turns)
        {
            Rectangle size = new Rectangle(300, 200);
            for (int turn = 0; turn < turns; turn++)
            {
                size = size.Rotate();
            }
            // Page 1 is an unturned 400 by 500 page, so after removing "1" the turned page becomes
            // page 1. After merging this single source it stays page 2.
            string source = Write(new Rectangle(400, 500), size);
            string removed = Path.Combine(dir, "removed.pdf");
            string merged = Path.Combine(dir, "merged.pdf");

            Assert.True(PDF.RemovePages(removed, source, "1").IsSuccess);
            Assert.True(PDF.MergeFiles(merged, new[] { source }).IsSuccess);
            Assert.Equal(Shown(source, 2), Shown(removed, 1));
            Assert.Equal(Shown(source, 2), Shown(merged, 2));
            // The identity means the output page draws the source page with no added turn or
            // shift.
            Assert.Equal(Matrix3x2.Identity, Drawn(removed, 1));
            Assert.Equal(Matrix3x2.Identity, Drawn(merged, 2));
        }

        [Theory]
        [InlineData("2", "110,130,140,150")]
        [InlineData("3-5", "110,120")]
        [InlineData("5-3", "110,120,130,140,150")]
        [InlineData("2,2,7-9", "110,130,140,150")]
        public void RemoveFollowsTheRangeForms(string range, string kept)
        {
            string output = Path.Combine(dir, "out.pdf");

            Assert.True(PDF.RemovePages(output, Write(110, 120, 130, 140, 150), range).IsSuccess);
            Assert.Equal(kept, Widths(output));
        }

        [Theory]
        [InlineData("x", true)]
        [InlineData("", true)]
        [InlineData("1-5", true)]
        [InlineData("1", false)]
        public void RemoveReportsErrorsInTheResult(string range, bool sourceExists)
        {
            string output = Path.Combine(dir, "out.pdf");
            string source = sourceExists ? Write(110, 120, 130, 140, 150) : Path.Combine(dir, "missing.pdf");

            Result res = PDF.RemovePages(output, source, range);

            Assert.False(res.IsSuccess);
            Assert.NotEmpty(res.Message);
            // A failed job must leave no output file.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void MergeWithNoSourceReportsAnError()
        {
            // An empty list of sources fails instead of writing an empty PDF.
            Result res = PDF.MergeFiles(Path.Combine(dir, "out.pdf"), new List<string>());

            Assert.False(res.IsSuccess);
            Assert.NotEmpty(res.Message);
        }
    }
}
