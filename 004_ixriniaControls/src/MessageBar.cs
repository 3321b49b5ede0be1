/*
 * A bar that shows or hides itself from its Text. The Text property's change callback sets
 * Visibility, so callers only set Text to show a message and set it to null or empty to hide it.
 * ShowError sets the image before the text, so the error icon is already in place when the bar
 * becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Utilities.UI;

namespace ixrinia.Controls
{
    /// <summary>
    /// A one-line bar with an icon and a message; it collapses while Text is empty. ShowError
    /// shows a message with the error icon.
    /// </summary>
    public class MessageBar : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MessageBar),
            new FrameworkPropertyMetadata(null, OnTextChanged));

        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(MessageBar),
            new FrameworkPropertyMetadata(null));

        static MessageBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageBar), new FrameworkPropertyMetadata(typeof(MessageBar)));
            // Visibility defaults to Collapsed for this type. The Text callback runs only on a
            // change, so without this default a new bar with null Text would start out visible and
            // empty.
            VisibilityProperty.OverrideMetadata(typeof(MessageBar), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public void ShowError(string message)
        {
            Image = ResourceHelper.LoadImage("lookErrorImage", "lookUnknownImage");
            Text = message;
        }

        /// <summary>
        /// This sets a local value, which takes precedence over a style's Visibility. For example,
        /// "Saved" makes the bar Visible, while "" or null collapses it.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MessageBar)d).Visibility = String.IsNullOrEmpty((string)e.NewValue) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
