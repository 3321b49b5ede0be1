// Stand-in for the PdfSharp.Xps package (XPS to PDF converter), which is not served here. It
// holds only what ixrinia.Communications' SCSPdfWriter calls: XpsModel.XpsDocument.Open reads an
// XPS package from a stream and gives its fixed documents and pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument
    {
        private const string FixedRepresentation = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";

        private XpsDocument(List<FixedDocument> documents)
        {
            Documents = documents;
        }

        /// <summary>
        /// The fixed documents of the package's document sequence, in order.
        /// </summary>
        public IReadOnlyList<FixedDocument> Documents { get; }

        public static XpsDocument Open(Stream stream)
        {
            stream.Position = 0;
            using (var package = Package.Open(stream, FileMode.Open, FileAccess.Read))
            {
                var start = package.GetRelationshipsByType(FixedRepresentation).First();
                var sequenceUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), start.TargetUri);
                var documents = new List<FixedDocument>();
                var root = Load(package, sequenceUri);
                // The start part is a document sequence, or a single fixed document.
                var references = root.Name.LocalName == "FixedDocumentSequence"
                    ? root.Elements().Where(e => e.Name.LocalName == "DocumentReference").Select(e => Resolve(sequenceUri, (string)e.Attribute("Source")))
                    : new[] { sequenceUri };
                foreach (var documentUri in references)
                {
                    var document = Load(package, documentUri);
                    var pages = document.Elements().Where(e => e.Name.LocalName == "PageContent")
                        .Select(e => FixedPage.Read(Load(package, Resolve(documentUri, (string)e.Attribute("Source")))))
                        .ToList();
                    documents.Add(new FixedDocument(pages));
                }
                return new XpsDocument(documents);
            }
        }

        private static Uri Resolve(Uri baseUri, string source) =>
            PackUriHelper.ResolvePartUri(baseUri, new Uri(source, UriKind.RelativeOrAbsolute));

        private static XElement Load(Package package, Uri partUri)
        {
            using (var partStream = package.GetPart(partUri).GetStream(FileMode.Open, FileAccess.Read))
            {
                return XDocument.Load(partStream).Root;
            }
        }
    }

    public class FixedDocument
    {
        public FixedDocument(IReadOnlyList<FixedPage> pages)
        {
            Pages = pages;
        }

        public IReadOnlyList<FixedPage> Pages { get; }
    }

    /// <summary>
    /// A page in XPS units (1/96 inch) with its text runs (Glyphs elements).
    /// </summary>
    public class FixedPage
    {
        public double Width { get; private set; }
        public double Height { get; private set; }
        public List<Glyphs> Runs { get; } = new List<Glyphs>();

        internal static FixedPage Read(XElement page)
        {
            var result = new FixedPage
            {
                Width = Number(page, "Width", 816),
                Height = Number(page, "Height", 1056)
            };
            // Only Glyphs elements with a UnicodeString become runs. Paths, images, brushes and
            // clipping are passed over, whereas an XPS page renders all of these.
            foreach (var glyphs in page.Descendants().Where(e => e.Name.LocalName == "Glyphs"))
            {
                var text = (string)glyphs.Attribute("UnicodeString");
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                result.Runs.Add(new Glyphs
                {
                    OriginX = Number(glyphs, "OriginX", 0) + Offset(glyphs, 0),
                    OriginY = Number(glyphs, "OriginY", 0) + Offset(glyphs, 1),
                    FontSize = Number(glyphs, "FontRenderingEmSize", 12),
                    Text = text.StartsWith("{}") ? text.Substring(2) : text
                });
            }
            return result;
        }

        private static double Number(XElement element, string name, double defaultValue) =>
            double.TryParse((string)element.Attribute(name), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        /// <summary>
        /// The translation of a RenderTransform="m11,m12,m21,m22,dx,dy" on the run (index 0 dx, 1 dy).
        /// </summary>
        private static double Offset(XElement element, int index)
        {
            // Only the dx and dy of the run's own RenderTransform are taken. Its scale or rotation
            // and the transforms of enclosing Canvas elements are ignored, though XPS applies the
            // full composed matrix.
            var parts = ((string)element.Attribute("RenderTransform"))?.Split(',');
            return parts != null && parts.Length == 6 && double.TryParse(parts[4 + index],
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }

    public class Glyphs
    {
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public double FontSize { get; set; }
        public string Text { get; set; }
    }
}
