using System;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Print preview of a macro or script: the derived class lays the runnable out as a flow
    /// document, and every page gets a header with the runnable's type, name and page number
    /// (DrawHeader). The pages are written to an in-memory XPS document, which the preview
    /// window shows (Document) and can print.
    /// </summary>
    public abstract class RunnablePrintPreviewViewModel : ViewModelBase, IRequestCloseViewModel
    {
        /// <summary>
        /// Letter size at 96 dpi, with a margin of half an inch.
        /// </summary>
        private static readonly Size PageSize = new Size(816, 1056);
        private const double PageMargin = 48;

        private DocumentPaginator m_DocumentPaginator;
        private IDocumentPaginatorSource m_Document;
        private Package m_Package;
        private XpsDocument m_XpsDocument;
        private Uri m_PackageUri;

        /// <summary>
        /// "Macro" or "Script", shown in the page header.
        /// </summary>
        public abstract string RunnableType { get; }

        public abstract Runnable Runnable { get; }

        /// <summary>
        /// The pages, each with its header.
        /// </summary>
        public DocumentPaginator DocumentPaginator
        {
            get { return m_DocumentPaginator; }
            protected set
            {
                m_DocumentPaginator = value;
                ReleaseDocument();
                OnPropertyChanged("DocumentPaginator");
                OnPropertyChanged("Document");
            }
        }

        /// <summary>
        /// The pages as a fixed (XPS) document, built on first use.
        /// </summary>
        public IDocumentPaginatorSource Document
        {
            get
            {
                if (m_Document == null && m_DocumentPaginator != null)
                {
                    var stream = new MemoryStream();
                    m_Package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
                    m_PackageUri = new Uri("pack://printpreview" + Guid.NewGuid().ToString("N") + ".xps");
                    PackageStore.AddPackage(m_PackageUri, m_Package);
                    m_XpsDocument = new XpsDocument(m_Package, CompressionOption.Maximum, m_PackageUri.AbsoluteUri);
                    XpsDocument.CreateXpsDocumentWriter(m_XpsDocument).Write(m_DocumentPaginator);
                    m_Document = m_XpsDocument.GetFixedDocumentSequence();
                }
                return m_Document;
            }
        }

        /// <summary>
        /// The preview of the runnable: macros as a table of steps, scripts line by line.
        /// </summary>
        public static RunnablePrintPreviewViewModel CreatePrintPreviewViewModel(Runnable runnable)
        {
            if (runnable is Macro macro)
                return new MacroPrintPreviewViewModel { Macro = macro };
            if (runnable is IScript script)
                return new ScriptPrintPreviewViewModel(runnable, script.Source);
            return null;
        }

        public void Close()
        {
            ReleaseDocument();
        }

        /// <summary>
        /// Draws the runnable's type and name on the left and the page number on the right.
        /// </summary>
        protected virtual void DrawHeader(DrawingContext context, Rect bounds, int pageNumber)
        {
            DrawBoldedText(context, new Point(bounds.Left, bounds.Top), RunnableType + ": " + Runnable?.Name);
            var page = CreateText("Page " + (pageNumber + 1).ToString(CultureInfo.CurrentCulture), FontWeights.Normal);
            context.DrawText(page, new Point(bounds.Right - page.Width, bounds.Top));
            context.DrawLine(new Pen(Brushes.Black, 0.5), new Point(bounds.Left, bounds.Top + 42), new Point(bounds.Right, bounds.Top + 42));
        }

        protected void DrawBoldedText(DrawingContext context, Point origin, string text)
        {
            context.DrawText(CreateText(text, FontWeights.Bold), origin);
        }

        protected FlowDocument CreateFlowDocument()
        {
            return new FlowDocument
            {
                PageWidth = PageSize.Width,
                PageHeight = PageSize.Height,
                PagePadding = new Thickness(PageMargin),
                ColumnWidth = PageSize.Width,
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 11
            };
        }

        /// <summary>
        /// The flow document's pages with room for a header of headerHeight at the top of each.
        /// </summary>
        protected DocumentPaginator CreatePimpedPaginator(FlowDocument flowDocument, double headerHeight)
        {
            var paginator = ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
            paginator.PageSize = PageSize;
            return new HeaderedPaginator(this, paginator, headerHeight);
        }

        protected static TableCell CreateIndentedTableCell(string text, double indent)
        {
            return new TableCell(new Paragraph(new Run(text ?? string.Empty)) { Margin = new Thickness(0) })
            {
                Padding = new Thickness(indent / 4, 1, 2, 1)
            };
        }

        /// <summary>
        /// A macro step label that starts with an apostrophe is a comment.
        /// </summary>
        protected static bool IsComment(string label)
        {
            return label != null && label.StartsWith("'", StringComparison.Ordinal);
        }

        private static FormattedText CreateText(string text, FontWeight weight)
        {
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, weight, FontStretches.Normal), 11, Brushes.Black);
        }

        private void ReleaseDocument()
        {
            if (m_PackageUri != null)
                PackageStore.RemovePackage(m_PackageUri);
            m_XpsDocument?.Close();
            m_Package?.Close();
            m_Document = null;
            m_XpsDocument = null;
            m_Package = null;
            m_PackageUri = null;
        }

        /// <summary>
        /// Lays the inner pages out below the header band and draws the header over it.
        /// </summary>
        private class HeaderedPaginator : DocumentPaginator
        {
            private readonly RunnablePrintPreviewViewModel m_Owner;
            private readonly DocumentPaginator m_Inner;
            private readonly double m_HeaderHeight;

            public HeaderedPaginator(RunnablePrintPreviewViewModel owner, DocumentPaginator inner, double headerHeight)
            {
                m_Owner = owner;
                m_Inner = inner;
                m_HeaderHeight = headerHeight;
                m_Inner.PageSize = new Size(PageSize.Width, PageSize.Height - headerHeight);
            }

            public override DocumentPage GetPage(int pageNumber)
            {
                DocumentPage page = m_Inner.GetPage(pageNumber);
                var container = new ContainerVisual();
                var header = new DrawingVisual();
                using (var context = header.RenderOpen())
                {
                    m_Owner.DrawHeader(context, new Rect(PageMargin, PageMargin / 2, PageSize.Width - 2 * PageMargin, m_HeaderHeight), pageNumber);
                }
                var body = new ContainerVisual { Transform = new TranslateTransform(0, m_HeaderHeight) };
                body.Children.Add(page.Visual);
                container.Children.Add(header);
                container.Children.Add(body);
                return new DocumentPage(container, PageSize, new Rect(PageSize), new Rect(PageSize));
            }

            public override bool IsPageCountValid => m_Inner.IsPageCountValid;

            public override int PageCount => m_Inner.PageCount;

            public override Size PageSize
            {
                get { return RunnablePrintPreviewViewModel.PageSize; }
                set { }
            }

            public override IDocumentPaginatorSource Source => null;
        }

        /// <summary>
        /// A script, one numbered line a paragraph.
        /// </summary>
        private sealed class ScriptPrintPreviewViewModel : RunnablePrintPreviewViewModel
        {
            private readonly Runnable m_Runnable;

            public ScriptPrintPreviewViewModel(Runnable runnable, string source)
            {
                m_Runnable = runnable;
                var flowDocument = CreateFlowDocument();
                flowDocument.FontFamily = new FontFamily("Consolas");
                var lines = (source ?? string.Empty).Replace("\r", string.Empty).Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    flowDocument.Blocks.Add(new Paragraph(new Run(string.Format(CultureInfo.InvariantCulture, "{0,5}  {1}", i + 1, lines[i])))
                    {
                        Margin = new Thickness(0)
                    });
                }
                DocumentPaginator = CreatePimpedPaginator(flowDocument, 50);
            }

            public override string RunnableType => "Script";

            public override Runnable Runnable => m_Runnable;
        }
    }
}
