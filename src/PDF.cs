/*
 * Removes chosen pages from a document, or joins several documents, by drawing each kept page onto
 * a new output page with its size and rotation. RemovePages first turns the range text into page
 * numbers and then imports every page not listed. MergeFiles imports every page of each source in
 * list order. Any exception, including bad range text or an unreadable file, is caught and
 * returned in the Result message instead of being thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace SeldaRio
{
    class PDF
    {
        /// <summary>
        /// Accepts a single number, a range such as "3-5", or a comma list mixing both, so "1,3-5"
        /// removes pages 1, 3, 4 and 5. Numbers past the last page or repeated numbers remove
        /// nothing extra, and a reversed range like "5-3" adds no pages.
        /// </summary>
        public static Result RemovePages(string destinationFile, string sourceFile, string pageRange)
        {
            Result res = new Result();

            try
            {
                List<int> pagesToRemove = new List<int>();

                //Create page list that will be remove from source file using the page range passed
                if (pageRange.IndexOf(",") != -1)
                {
                    string[] pages = pageRange.Split(',');
                    foreach (string page in pages)
                    {
                        if (page.IndexOf("-") != -1)
                        {
                            string[] pageString = page.Split('-');
                            for (int x = Convert.ToInt32(pageString[0]); x <= Convert.ToInt32(pageString[1]); x++)
                            {
                                pagesToRemove.Add(x);
                            }
                        }
                        else
                        {
                            // Text that is not a whole number makes Convert.ToInt32 throw, and the
                            // catch below turns that into the error message.
                            pagesToRemove.Add(Convert.ToInt32(page));
                        }
                    }
                }
                else if (pageRange.IndexOf("-") != -1)
                {
                    string[] pages = pageRange.Split('-');
                    for (int x = Convert.ToInt32(pages[0]); x <= Convert.ToInt32(pages[1]); x++)
                    {
                        pagesToRemove.Add(x);
                    }
                }
                else
                {
                    pagesToRemove.Add(Convert.ToInt32(pageRange));
                }

                Document pdfDocument = new Document();

                PdfReader pdfReader = new PdfReader(sourceFile);

                // The whole output is built in memory and written to disk only after the last
                // page, so a failure partway through never reaches the write below.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    //create a pdf document
                    PdfWriter pdfWriter = PdfWriter.GetInstance(pdfDocument, memoryStream);
                    pdfDocument.Open();
                    pdfDocument.AddDocListener(pdfWriter);

                    //Loop through to find and remove pages
                    for (int page = 1; page <= pdfReader.NumberOfPages; page++)
                    {
                        // Page numbers run from 1, matching the numbers the user types.
                        if (pagesToRemove.FindIndex(s => s == page) == -1)
                        {
                            pdfDocument.SetPageSize(pdfReader.GetPageSizeWithRotation(page));
                            pdfDocument.NewPage();
                            PdfContentByte pdfContentByte = pdfWriter.DirectContent;
                            PdfImportedPage loadedPage = pdfWriter.GetImportedPage(pdfReader, page);

                            int rotation = pdfReader.GetPageRotation(page);
                            // A turned page is drawn in its turned space, so its content is turned as
                            // the source shows it: (x, y) maps to (y, height - x) at 90 degrees, to
                            // (width - x, height - y) at 180 and to (width - y, x) at 270, with the
                            // width and height of the turned page.
                            if (rotation == 90)
                            {
                                pdfContentByte.AddTemplate(loadedPage, 0, -1f, 1f, 0, 0, pdfReader.GetPageSizeWithRotation(page).Height);
                            }
                            else if (rotation == 180)
                            {
                                pdfContentByte.AddTemplate(loadedPage, -1f, 0, 0, -1f, pdfReader.GetPageSizeWithRotation(page).Width, pdfReader.GetPageSizeWithRotation(page).Height);
                            }
                            else if (rotation == 270)
                            {
                                pdfContentByte.AddTemplate(loadedPage, 0, 1f, -1f, 0, pdfReader.GetPageSizeWithRotation(page).Width, 0);
                            }
                            else
                            {
                                pdfContentByte.AddTemplate(loadedPage, 1f, 0, 0, 1f, 0, 0);
                            }
                        }
                    }

                    //close the pdf doc
                    pdfReader.Close();
                    // Closing the document finishes writing into the memory stream, so it must
                    // come before ToArray.
                    pdfDocument.Close();
                    File.WriteAllBytes(destinationFile, memoryStream.ToArray());

                    res.IsSuccess = true;
                }
            }
            catch (Exception ex)
            {
                res.IsSuccess = false;
                res.Message = ex.Message;
            }

            return res;
        }

        public static Result MergeFiles(string destinationFile, IList<string> sourceFiles)
        {
            Result res = new Result();

            try
            {
                int sourceIndex = 0;
                // The first source is opened before the loop because its first page sets the
                // output's starting page size; an empty list makes this index throw, which is
                // reported as an error.
                PdfReader pdfReader = new PdfReader(sourceFiles[sourceIndex]);
                int pageCount = pdfReader.NumberOfPages;

                Document pdfDoc = new Document(pdfReader.GetPageSizeWithRotation(1));
                using FileStream fileStream = new FileStream(destinationFile, FileMode.Create);
                PdfWriter pdfWriter = PdfWriter.GetInstance(pdfDoc, fileStream);
                pdfDoc.Open();
                PdfContentByte pdfContentByte = pdfWriter.DirectContent;

                while (sourceIndex < sourceFiles.Count)
                {
                    PdfImportedPage page;

                    for (int i = 0; i < pageCount; )
                    {
                        // i is raised first so it runs from 1 to the page count, the numbering the
                        // reader expects.
                        ++i;
                        pdfDoc.SetPageSize(pdfReader.GetPageSizeWithRotation(i));
                        pdfDoc.NewPage();
                        page = pdfWriter.GetImportedPage(pdfReader, i);
                        int rotation = pdfReader.GetPageRotation(i);
                        if (rotation == 90)
                        {
                            pdfContentByte.AddTemplate(page, 0, -1f, 1f, 0, 0, pdfReader.GetPageSizeWithRotation(i).Height);
                        }
                        else if (rotation == 180)
                        {
                            pdfContentByte.AddTemplate(page, -1f, 0, 0, -1f, pdfReader.GetPageSizeWithRotation(i).Width, pdfReader.GetPageSizeWithRotation(i).Height);
                        }
                        else if (rotation == 270)
                        {
                            pdfContentByte.AddTemplate(page, 0, 1f, -1f, 0, pdfReader.GetPageSizeWithRotation(i).Width, 0);
                        }
                        else
                        {
                            pdfContentByte.AddTemplate(page, 1f, 0, 0, 1f, 0, 0);
                        }
                    }

                    sourceIndex++;

                    // The next reader is opened only while sources remain, so the loop ends after
                    // the last file.
                    if (sourceIndex < sourceFiles.Count)
                    {
                        pdfReader = new PdfReader(sourceFiles[sourceIndex]);
                        pageCount = pdfReader.NumberOfPages;
                    }
                }

                pdfDoc.Close();

                res.IsSuccess = true;
            }
            catch (Exception ex)
            {
                res.IsSuccess = false;
                res.Message = ex.Message;
            }

            return res;
        }
    }
}
