/*
 * Declares a templated spin control whose visible behaviour comes from its default style. The
 * class itself only sets the style key and exposes two dependency properties. Orientation defaults
 * to Vertical and ChangeCommand defaults to null. No code in the class reads either value or
 * executes the command, so both take effect only through whatever binds to them.
 */
namespace ixrinia.WpfControls
{
    #region usings
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    #endregion
    #region LookSpinButton
    public class LookSpinButton : Control
    {
        #region LookSpinButton
        public LookSpinButton()
        {
            // Without this key, the control would get no template from the theme and would render
            // nothing.
            this.DefaultStyleKey = typeof(LookSpinButton);
        }
        #endregion

        #region properties
        #region Orientation

        /// <summary>
        /// Identifies the Orientation dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(LookSpinButton),
            new PropertyMetadata(Orientation.Vertical));


        /// <summary>
        /// Gets or sets the Orientation property.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }

            set
            {
                SetValue(OrientationProperty, value);
            }
        }
        #endregion

        #region ChangeCommand
        /// <summary>
        /// Identifies the ChangeCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register(
            "ChangeCommand",
            typeof(ICommand),
            typeof(LookSpinButton),
            new System.Windows.UIPropertyMetadata(null));


        /// <summary>
        /// Gets or sets the command for the control's change event.
        /// </summary>
        public ICommand ChangeCommand
        {
            get
            {
                return (ICommand)GetValue(ChangeCommandProperty);
            }

            set
            {
                SetValue(ChangeCommandProperty, value);
            }
        }


        #endregion
        #endregion
    }
    #endregion
}
