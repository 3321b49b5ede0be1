/*
 * Code-behind for a modal disconnect dialog that forces the arrow cursor while it is open and puts
 * back whatever cursor override was active before once it closes. The OK button sets a true dialog
 * result, which closes a window shown as a dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Dialogs
{
   /// <summary>
   /// Interaction logic for UnexpectedDisconnectDialog.xaml
   /// </summary>
   public partial class UnexpectedDisconnectDialog : Window, IModalWindowView
   {
      private Cursor PreviousCursor { get; }

      public UnexpectedDisconnectDialog()
      {
         InitializeComponent();
         // The prior override is saved before it is replaced, so a busy cursor set elsewhere comes
         // back after the dialog closes.
         PreviousCursor = Mouse.OverrideCursor;
         Mouse.OverrideCursor = Cursors.Arrow;
      }

      private void OnOkButtonClick(object sender, RoutedEventArgs e)
      {
         DialogResult = true;
      }

      protected override void OnClosed(EventArgs e)
      {
         // Restored in OnClosed, so it runs however the window is closed, not only through the OK
         // button.
         Mouse.OverrideCursor = PreviousCursor;
         base.OnClosed(e);
      }
   }
}
