/*
 * Wraps a PasswordBox and mirrors its text into a bindable Password property. Typing copies the
 * text out through PasswordChanged, and setting Password copies it in through OnPasswordChanged.
 * Each direction compares the two values first, so a copy that triggers the other handler stops
 * there instead of looping.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Controls
{
    /// <summary>
    /// A password box whose Password is a plain, bindable string (hence "unsecure"): the
    /// password is kept in memory as text while it is bound.
    /// </summary>
    public class UnsecurePasswordBox : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(UnsecurePasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        /// <summary>
        /// The inner box is the control's whole Content and the only place the user types.
        /// </summary>
        private readonly PasswordBox m_PasswordBox = new PasswordBox();

        public UnsecurePasswordBox()
        {
            m_PasswordBox.PasswordChanged += (sender, e) =>
            {
                // The check skips a write-back when the change came from OnPasswordChanged itself.
                if (Password != m_PasswordBox.Password)
                    Password = m_PasswordBox.Password;
            };
            Content = m_PasswordBox;
        }

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = ((UnsecurePasswordBox)d).m_PasswordBox;
            // A null Password is written into the box as an empty string, which clears it.
            string password = (string)e.NewValue ?? string.Empty;
            if (box.Password != password)
                box.Password = password;
        }
    }
}
