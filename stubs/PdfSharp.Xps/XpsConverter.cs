// Stand-in for the PdfSharp.Xps package (XPS to PDF converter), which is not served here. It
// holds only what ixrinia.Communications' SCSPdfWriter calls: XpsConverter.Convert writes one
// fixed document of an XPS model as a PDF file, each page with its text runs in a monospaced
// standard font (no images or vector graphics).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using PdfSharp.Xps.XpsModel;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        public static void Convert(XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            var pages = xpsDocument.Documents[docIndex].Pages;
            using (var file = File.Create(pdfFilename))
            {
                Write(pages, file);
            }
        }

        private static void Write(IReadOnlyList<FixedPage> pages, Stream output)
        {
            var latin1 = Encoding.GetEncoding(28591);
            var offsets = new List<long>();
            var writer = new BinaryWriter(output, latin1);

            void Object(int number, string body)
            {
                writer.Flush();
                offsets.Add(output.Position);
                writer.Write(latin1.GetBytes($"{number} 0 obj\n{body}\nendobj\n"));
            }

            writer.Write(latin1.GetBytes("%PDF-1.4\n"));
            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its contents per page.
            var kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++)
            {
                kids.Append($"{4 + 2 * i} 0 R ");
            }
            Object(1, "<< /Type /Catalog /Pages 2 0 R >>");
            Object(2, $"<< /Type /Pages /Kids [{kids}] /Count {pages.Count} >>");
            Object(3, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pages.Count; i++)
            {
                var page = pages[i];
                // XPS units are 1/96 inch with y down; PDF units are 1/72 inch with y up.
                double width = page.Width * 0.75, height = page.Height * 0.75;
                var content = new StringBuilder();
                foreach (var run in page.Runs)
                {
                    content.Append(string.Format(CultureInfo.InvariantCulture, "BT /F1 {0:0.##} Tf {1:0.##} {2:0.##} Td (",
                        run.FontSize * 0.75, run.OriginX * 0.75, height - run.OriginY * 0.75));
                    foreach (var c in run.Text)
                    {
                        if (c == '(' || c == ')' || c == '\\') content.Append('\\');
                        content.Append(c > 0xFF ? '?' : c);
                    }
                    content.Append(") Tj ET\n");
                }
                var stream = content.ToString();
                Object(4 + 2 * i, string.Format(CultureInfo.InvariantCulture,
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>",
                    width, height, 5 + 2 * i));
                Object(5 + 2 * i, $"<< /Length {latin1.GetByteCount(stream)} >>\nstream\n{stream}endstream");
            }

            writer.Flush();
            long xref = output.Position;
            var table = new StringBuilder($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                table.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            table.Append($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            writer.Write(latin1.GetBytes(table.ToString()));
            writer.Flush();
        }
    }
}
