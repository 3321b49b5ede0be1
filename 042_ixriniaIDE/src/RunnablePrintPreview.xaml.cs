/*
 * Window that loads its XAML layout and, when closed, tells a close-aware data context to close
 * before the base close handling runs.
 */
using System;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for RunnablePrintPreview.xaml
    /// </summary>
    public partial class RunnablePrintPreview : Window
    {
        public RunnablePrintPreview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the data context is null or not an IRequestCloseViewModel, the cast yields null and
        /// the close notification is skipped.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            (DataContext as IRequestCloseViewModel)?.Close();
            base.OnClosed(e);
        }
    }
}
