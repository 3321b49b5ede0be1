/*
 * Keeps a read-only HasText flag in step with Text, so that a style for this type can show
 * InfoText while the box is empty. The flag is recomputed after every text change, once the base
 * handler has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Controls
{
    /// <summary>
    /// A text box that shows InfoText (a hint such as "Search") while it holds no text.
    /// </summary>
    public class InfoTextBox : TextBox
    {
        public static readonly DependencyProperty InfoTextProperty = DependencyProperty.Register("InfoText", typeof(string), typeof(InfoTextBox),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// HasText is registered read-only, so only code that holds this private key can set it.
        /// Bindings and triggers can read HasTextProperty but cannot write it.
        /// </summary>
        private static readonly DependencyPropertyKey HasTextPropertyKey = DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(InfoTextBox),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

        static InfoTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoTextBox), new FrameworkPropertyMetadata(typeof(InfoTextBox)));
        }

        public string InfoText
        {
            get => (string)GetValue(InfoTextProperty);
            set => SetValue(InfoTextProperty, value);
        }

        public bool HasText => (bool)GetValue(HasTextProperty);

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Null and empty text both give false. For example, typing "a" sets true, and deleting
            // it sets false again.
            SetValue(HasTextPropertyKey, !String.IsNullOrEmpty(Text));
        }
    }
}
