using System.Windows;
using System.Windows.Controls;


namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Interaction logic for DisplayPropertiesView.xaml
    /// </summary>
    public partial class DisplayPropertiesView : ixrinia.Controls.Revealer
    {
        public DisplayPropertiesView()
        {
            InitializeComponent();

            // Subscribed before Focus() so the focus change that call causes is already observed.
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            // Taking focus now lets focus leaving the panel later flip this to false and close it.
            Focus();
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only losing focus closes the panel; gaining focus does nothing.
            if (((bool) e.NewValue) == false)
            {
                // If DataContext is not a DisplayPropertiesViewModel, losing focus leaves the
                // panel open.
                if (this.DataContext is DisplayPropertiesViewModel vm)
                {
                    // Alternatively, you can set a Handled property on args and check that here before closing the view.
                    // This would allow the view model to get the kb focus back if something internal went wrong and we don't actually want to close the view.
                    // But there doesn't seem to be an immediate need for that.
                    vm.IsOpen = false;
                }
            }
        }
    }
}
