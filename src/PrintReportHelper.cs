/*
 * Prints a LocalReport without showing a viewer. PrintLocalReport copies the report's default page
 * size and margins, then Export renders every page as an EMF image into in-memory streams
 * collected by the CreateStream callback. Print hands those streams to a PrintDocument whose
 * PrintPage handler draws one stream per page. Export fills _streams and Print walks it with
 * _currentPageIndex, so Export must run first. Dispose closes the streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.Text;
using Microsoft.Reporting.WinForms;

namespace EvveVex
{
    public class PrintReportHelper: IDisposable
    {
        private string _documentName = string.Empty;
        private int _currentPageIndex;
        private IList<Stream> _streams; // any image streams rendered by our report
        private PageSettings _pageSettings; // our custom page settings

        /// <summary>
        /// Called by the renderer once per page. The name, encoding and mime arguments are ignored.
        /// Each call appends a new MemoryStream, so list order matches page order.
        /// </summary>
        private Stream CreateStream(string name, string fileNameExtension, Encoding encoding, string mimeType, bool willSeek)
        {
            Stream stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        private void Export(LocalReport report)
        {
            string deviceInfo = string.Empty;
            // Without page settings, the render uses an 8.5 by 11 inch page with quarter-inch
            // margins on all sides.
            if (_pageSettings == null)
            {
                deviceInfo = "<DeviceInfo>" +
                "    <OutputFormat>EMF</OutputFormat>" +
                "    <PageWidth>8.5in</PageWidth>" +
                "    <PageHeight>11in</PageHeight>" +
                "    <MarginTop>0.25in</MarginTop>" +
                "    <MarginLeft>0.25in</MarginLeft>" +
                "    <MarginRight>0.25in</MarginRight>" +
                "    <MarginBottom>0.25in</MarginBottom>" +
                "</DeviceInfo>";
            }
            else
            {
                PaperSize paperSize = _pageSettings.PaperSize;
                Margins margins = _pageSettings.Margins;
                // InvariantCulture keeps "." as the decimal point in the inch values, whatever the
                // machine's culture.
                deviceInfo = string.Format(
                    CultureInfo.InvariantCulture,
                    "<DeviceInfo><OutputFormat>EMF</OutputFormat><PageWidth>{0}</PageWidth><PageHeight>{1}</PageHeight><MarginTop>{2}</MarginTop><MarginLeft>{3}</MarginLeft><MarginRight>{4}</MarginRight><MarginBottom>{5}</MarginBottom></DeviceInfo>",
                    ToInches(paperSize.Width),
                    ToInches(paperSize.Height),
                    ToInches(margins.Top),
                    ToInches(margins.Left),
                    ToInches(margins.Right),
                    ToInches(margins.Bottom));
            }
            // A new list is created before rendering so that CreateStream appends only this
            // render's pages.
            _streams = new List<Stream>();
            Warning[] warnings;
            report.Render(
                "Image",
                deviceInfo,
                new CreateStreamCallback(CreateStream),
                out warnings);
            // Rendering leaves each stream positioned at its end. Rewinding lets the Metafile
            // constructor read the image from the start.
            foreach (Stream stream in _streams)
            {
                stream.Position = 0;
            }
        }

        /// <summary>
        /// PaperSize and Margins are in hundredths of an inch. Example: 827 becomes 8.27 and then
        /// "8.27in".
        /// </summary>
        private static string ToInches(int hundrethsOfInch)
        {
            return (hundrethsOfInch / 100d).ToString(CultureInfo.InvariantCulture) + "in";
        }

        private void PrintPage(object sender, PrintPageEventArgs ev)
        {
            Metafile pageImage = new Metafile(_streams[_currentPageIndex]);
            // Shifts the rectangle back by the printer's hard margins, because the graphics origin
            // sits at the printable area. This way the page image covers the whole sheet.
            Rectangle adjustedRect = new Rectangle(
                ev.PageBounds.Left - (int)ev.PageSettings.HardMarginX,
                ev.PageBounds.Top - (int)ev.PageSettings.HardMarginY,
                ev.PageBounds.Width,
                ev.PageBounds.Height);
            // Draw a white background for the report
            ev.Graphics.FillRectangle(Brushes.White, adjustedRect);

            // Draw the report content
            ev.Graphics.DrawImage(pageImage, adjustedRect);
            pageImage.Dispose();

            // Prepare for the next page. Make sure we haven't hit the end.
            _currentPageIndex++;
            // Printing continues until every rendered stream has been drawn.
            ev.HasMorePages = (_currentPageIndex < _streams.Count);
        }

        private void Print(string printerName)
        {
            // Throws if Export produced no pages, or if Export has not run yet.
            if (_streams == null || _streams.Count == 0)
                throw new Exception("Error: no stream to print.");

            using (PrintDocument printDoc = new PrintDocument())
            {
                printDoc.DocumentName = _documentName;
            
                // An empty or null printer name keeps the system default printer.
                if (!string.IsNullOrEmpty(printerName))
                {
                    printDoc.PrinterSettings.PrinterName = printerName;
                }
                // IsValid is false when the named or default printer can't be found.
                if (!printDoc.PrinterSettings.IsValid)
                {
                    throw new Exception("Error: cannot find the default printer.");
                }
                else
                {
                    printDoc.PrintPage += new PrintPageEventHandler(PrintPage);
                    // Resets the index so each print job starts at the first page.
                    _currentPageIndex = 0;
                    printDoc.Print();
                }
            }            
        }

        /// <summary>
        /// Entry point to this class. Render the report and print it
        /// </summary>
        /// <param name="report">Populated local report object</param>
        /// <param name="printerName">Name of the printer to use</param>
        /// <param name="documentName">Name given to the print job</param>
        public void PrintLocalReport(LocalReport report, string printerName, string documentName)
        {
            // Get the first page settings from the report. If paper size is defined then create a PageSettings
            // object with these details.
            ReportPageSettings reportPageSettings = report.GetDefaultPageSettings();
            
            // When the report gives no default page settings, _pageSettings stays null and Export
            // falls back to its built-in page size.
            if (reportPageSettings != null)
            {
                _pageSettings = new PageSettings();
                
                _pageSettings.PaperSize = reportPageSettings.PaperSize;
                
                _pageSettings.Margins = reportPageSettings.Margins;
            }

            _documentName = documentName;

            Export(report);
            Print(printerName);
        }

        /// <summary>
        /// Closes every rendered stream and clears the list, so a later Print would throw "no
        /// stream to print".
        /// </summary>
        public void Dispose()
        {
            if (_streams != null)
            {
                foreach (Stream stream in _streams)
                {
                    stream.Close();
                }
                _streams = null;
            }                
        }
    }
}
