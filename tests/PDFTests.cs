/*
 * Runs both jobs through Program's Main on small PDFs written here, whose page widths tell the
 * pages apart, then checks the range rules and the errors that come back in the Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace SeldaRio.Tests
{
    public class PDFTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(params int[] widths)
        {
            return Write(widths.Select(w => new Rectangle(w, 200)).ToArray());
        }

        private string Write(params Rectangle[] sizes)
        {
            string path = Path.Combine(dir, Path.GetRandomFileName() + ".pdf");
            Document pdfDocument = new Document(sizes[0]);
            PdfWriter.GetInstance(pdfDocument, new FileStream(path, FileMode.Create));
            pdfDocument.Open();
            foreach (Rectangle size in sizes)
            {
                pdfDocument.SetPageSize(size);
                pdfDocument.NewPage();
                pdfDocument.Add(new Paragraph("page"));
            }
            pdfDocument.Close();
            return path;
        }

        // The width of each page as a viewer shows it, in page order.
        private static string Widths(string path)
        {
            PdfReader pdfReader = new PdfReader(path);
            string widths = string.Join(",", Enumerable.Range(1, pdfReader.NumberOfPages).Select(p => pdfReader.GetPageSizeWithRotation(p).Width));
            pdfReader.Close();
            return widths;
        }

        [Fact]
        public void RemoveDropsTheNamedPages()
        {
            string output = Path.Combine(dir, "out.pdf");

            Assert.Equal(0, Program.Main(new[] { "remove", output, Write(110, 120, 130, 140, 150), "1,3-4" }));
            Assert.Equal("120,150", Widths(output));
        }

        [Fact]
        public void MergeJoinsSourcesInListOrder()
        {
            string output = Path.Combine(dir, "out.pdf");

            Assert.Equal(0, Program.Main(new[] { "merge", output, Write(300), Write(110, 120) }));
            Assert.Equal("300,110,120", Widths(output));
        }

        [Fact]
        public void RemoveKeepsAQuarterTurnedPageAsShown()
        {
            string source = Write(new Rectangle(400, 500), new Rectangle(300, 200).Rotate());
            string output = Path.Combine(dir, "out.pdf");

            Assert.True(PDF.RemovePages(output, source, "1").IsSuccess);
            PdfReader sourceReader = new PdfReader(source);
            PdfReader outputReader = new PdfReader(output);
            Assert.Equal(sourceReader.GetPageSizeWithRotation(2).ToString(), outputReader.GetPageSizeWithRotation(1).ToString());
            sourceReader.Close();
            outputReader.Close();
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
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void MergeWithNoSourceReportsAnError()
        {
            Result res = PDF.MergeFiles(Path.Combine(dir, "out.pdf"), new List<string>());

            Assert.False(res.IsSuccess);
            Assert.NotEmpty(res.Message);
        }
    }
}
