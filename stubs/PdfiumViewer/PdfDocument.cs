// Stand-in for the PdfiumViewer PDF renderer, which no package registry here serves. It has only
// the members PrireNia calls: it reads a PDF, counts its pages and gives a PrintDocument that
// prints that many blank pages. It renders nothing.
using System;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private readonly int _pageCount;

        private PdfDocument(int pageCount)
        {
            _pageCount = pageCount;
        }

        public static PdfDocument Load(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            var text = Encoding.ASCII.GetString(memory.ToArray());
            if (!text.StartsWith("%PDF-"))
                throw new InvalidDataException("The stream is not a PDF document");

            // Each page object carries "/Type /Page"; the page tree's "/Type /Pages" does not count.
            return new PdfDocument(Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count);
        }

        public PrintDocument CreatePrintDocument()
        {
            return new BlankPagesPrintDocument(_pageCount);
        }

        public void Dispose()
        {
        }

        private class BlankPagesPrintDocument : PrintDocument
        {
            private readonly int _pageCount;
            private int _printed;

            public BlankPagesPrintDocument(int pageCount)
            {
                _pageCount = pageCount;
            }

            protected override void OnBeginPrint(PrintEventArgs e)
            {
                _printed = 0;
                base.OnBeginPrint(e);
            }

            protected override void OnPrintPage(PrintPageEventArgs e)
            {
                base.OnPrintPage(e);
                _printed++;
                e.HasMorePages = _printed < _pageCount;
            }
        }
    }
}
