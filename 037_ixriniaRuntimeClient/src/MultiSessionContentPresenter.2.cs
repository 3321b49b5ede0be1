using System.Windows;
using System.Windows.Controls;

namespace ixrinia.RuntimeClient
{
    public class MultiSessionContentPresenter : ContentPresenter
    {
        public event DependencyPropertyChangedEventHandler ContentChanged;

        static MultiSessionContentPresenter()
        {
            // Overriding Content metadata for this type only sends every Content change through
            // OnContentChanged, leaving other presenters untouched.
            ContentProperty.OverrideMetadata(typeof(MultiSessionContentPresenter), new FrameworkPropertyMetadata(OnContentChanged));
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is MultiSessionContentPresenter presenter)
            {
                // Passes old and new content so listeners can react when the shown session view is
                // swapped.
                presenter.ContentChanged?.Invoke(presenter, new DependencyPropertyChangedEventArgs(ContentProperty, e.OldValue, e.NewValue));
            }
            
        }
    }
}
