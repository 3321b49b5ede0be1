/*
 * Code-behind for three XAML user controls: a banner whose write-only properties push values
 * straight into named elements, and two detail views, one of which focuses its list once loaded.
 */
namespace ixrinia.IDE
{
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class ViewBanner : UserControl
    {
        public ViewBanner()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Write-only: the value is not kept here, so reading it back means reading
        /// bannerTitle.Content.
        /// </summary>
        public string Title
        {
            set { this.bannerTitle.Content = value; }
        }

        public string Description
        {
            set { this.bannerDescription.Text = value; }
        }

        public ImageSource Icon
        {
            set { this.bannerImage.Source = value; }
        }
    }

    public partial class FormDetailsView : UserControl
    {
        public FormDetailsView()
        {
            this.InitializeComponent();
        }
    }

    public partial class TestsDetailsView : UserControl
    {
        public TestsDetailsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Waits for Loaded because an element cannot take keyboard focus before it is in the
        /// visual tree.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.testsListView.Focus();
        }
    }
}
