/*
 * Shows a one-line error message in a popup made of an icon, the trimmed text and a close button,
 * inside a rounded, info-coloured border with a system drop shadow. Setting Text copies the
 * trimmed value into the text block. Setting it to null, empty or whitespace closes the popup, and
 * the close button also closes it. Opening is left to the caller through IsOpen.
 */
namespace ixrinia.Controls
{
    using Microsoft.Windows.Themes;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using ixrinia.Utilities.UI;
    using ixrinia.Resources;

    public class ErrorPopup : Popup
    {
        private Image m_Image;
        private TextBlock m_TextBlock;
        private Button m_CloseButton;

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ErrorPopup th = (ErrorPopup)sender;

            // Whitespace-only text trims to empty, so "  " both clears the text block and closes
            // the popup. Null passes through to the text block unchanged and also closes it.
            string text = (string)e.NewValue;
            if (text != null)
            {
                text = text.Trim();
            }
            th.m_TextBlock.Text = text;
            if (string.IsNullOrEmpty(text))
            {
                th.IsOpen = false;
            }
        }

        public ErrorPopup()
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The rows and the outer columns size to their content. Column 1 keeps the default
            // star width, so the text takes the remaining space and is cut with an ellipsis
            // instead of wrapping.
            grid.RowDefinitions[0].Height = GridLength.Auto;
            grid.RowDefinitions[1].Height = GridLength.Auto;
            grid.ColumnDefinitions[0].Width = GridLength.Auto;
            grid.ColumnDefinitions[2].Width = GridLength.Auto;

            {
                // Create Error Icon Control
                m_Image = new Image()
                {
                    Source = ResourceHelper.LoadImage("lookErrorImage","lookUnknownImage"),
                    Stretch = Stretch.None,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The icon spans both rows in column 0, while the text and the button sit in row
                // 0.
                m_Image.SetValue(Grid.RowSpanProperty, 2);
                grid.Children.Add(m_Image);
            }

            {
                // Create TextBlock
                m_TextBlock = new TextBlock()
                {
                    FontFamily = SystemFonts.MessageFontFamily,
                    FontSize = SystemFonts.MessageFontSize,
                    Margin = new Thickness(5, 0, 5, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.NoWrap,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                m_TextBlock.SetValue(Grid.ColumnProperty, 1);
                grid.Children.Add(m_TextBlock);
            }

            {
                // Create Close Button
                m_CloseButton = new Button()
                {
                    Height = 16,
                    Width = 16,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Style = (Style)TryFindResource("CloseButtonStyle"),
                    ToolTip = UIStrings.Close
                };
                // TryFindResource returns null when no CloseButtonStyle is found, which leaves the
                // button with its default style.
                m_CloseButton.SetValue(Grid.ColumnProperty, 2);
                m_CloseButton.Click += OnCloseClicked;
                grid.Children.Add(m_CloseButton);
            }

            {
                Border border = new Border()
                {
                    BorderBrush = Brushes.DarkGray,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(5, 5, 5, 5),
                    Child = grid
                };
                // A resource reference, rather than a fixed brush, lets the background follow
                // changes to the system info colour.
                border.SetResourceReference(Border.BackgroundProperty, SystemColors.InfoBrushKey);

                SystemDropShadowChrome dropShadow = new SystemDropShadowChrome()
                {
                    Color = Color.FromArgb(96, 0, 0, 0),
                    CornerRadius = new CornerRadius(4),
                    Margin = new Thickness(0, 0, 4, 4),
                    Child = border
                };

                Child = dropShadow;
            }

            // Transparency is needed so the shadow and rounded corners show through instead of
            // sitting on a solid background. It is also needed for the slide animation to play.
            AllowsTransparency = true;
            PopupAnimation = PopupAnimation.Slide;
        }

        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            // Marking the click handled stops it from bubbling to elements above the popup
            // content.
            e.Handled = true;
        }

        /// <summary>Text</summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(String),
                typeof(ErrorPopup),
                new FrameworkPropertyMetadata(
                    "",
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    OnTextPropertyChanged,
                    null));
    }
}
