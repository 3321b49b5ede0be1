/*
 * Adapts a combo-box field to WPF binding. It turns the field's colours, font flags and alignment
 * into WPF values, and it turns UI events into commands that call back into the field. `Text` and
 * `SelectedItem` read from and write to the field's `Text` and `ListIndex`. When the field raises
 * property changes, `OnFieldPropertyChanged` refreshes the formatted text and re-raises changes
 * for the properties derived from the one that changed. Two private flags guard writes: one blocks
 * `Text` writes while the item list is being replaced, and `PreserveTextBoxSelection` is held true
 * around every write this class makes to the field.
 */
namespace ixrinia.WpfControls
{

    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ixrinia.Fields;
    using ixrinia.Utilities;
    using ixrinia.Utilities.UI;
    using ixrinia.Communications;

    public class ComboBoxViewModel : ListBasedViewModel<IComboBoxField>
    {

        /// <summary>
        /// Focus decides whether `Text` returns the formatted text or the raw field text.
        /// </summary>
        private bool m_IsFocused;
        /// <summary>
        /// True only while `SetItemsCollection` runs the base replacement; the `Text` setter
        /// ignores writes during that time, so text pushed by the binding while the items change
        /// does not overwrite the field.
        /// </summary>
        private bool m_IsSettingCollection;
        private bool m_PreserveTextBoxSelection;

        /// <summary>
        /// `OnChange` and `OnClick` call the field directly, while the other events go through
        /// `TriggerEvent` with an event name and the field's handler.
        /// </summary>
        public ComboBoxViewModel(FormViewModel form, IComboBoxField field) : base(form, field)
        {
            this.OnChange = new DelegateCommand((p) =>
            {
                this.Field.Change();
            });

            this.OnClick = new DelegateCommand((p) =>
            {
                this.Field.Click();
            });

            this.OnDblClick = new DelegateCommand((p) =>
            {
                this.TriggerEvent("OnDblClick", this.Field.OnDblClick);
            });

            this.OnDropDown = new DelegateCommand((p) =>
            {
                this.TriggerEvent("OnDropDown", this.Field.OnDropDown);
            });

            this.OnGotFocus = new DelegateCommand((p) =>
            {
                this.TriggerEvent("OnGotFocus", this.Field.OnGotFocus);
            });

            this.OnLostFocus = new DelegateCommand((p) =>
            {
                this.TriggerEvent("OnLostFocus", this.Field.OnLostFocus);
            });

            this.OnItemSelected = new DelegateCommand((p) =>
            {
                // Selecting an item submits Enter to the screen only when the field has auto-send
                // enabled; otherwise the command does nothing.
                if (this.Field.IsAutoSendEnter)
                {
                    this.Field.Screen.SubmitEvent(HostKey.Enter);
                }
            });

            // Fills `FormattedText` up front so the first read of `Text` on an unfocused,
            // formatted field already has a value.
            this.SetFormattedText(field.DisplayFormat, field.Text);

        }

        /// <summary>
        /// Every alignment other than `Right` maps to `Left`, and `HorizontalAlignment` below uses
        /// the same rule.
        /// </summary>
        public TextAlignment TextAlignment => this.Field.Alignment == SimpleAlignment.Right ? TextAlignment.Right : TextAlignment.Left;

        public Brush BackColor
        {
            get
            {
                var c = this.Field.BackColor;
                // A null field colour gives a null brush rather than a default one.
                return c?.ToSolidColorBrush();
            }
        }

        public int CCSID => this.Field.CCSID;

        public DbcsType DbcsType => this.Field.DBCSType;

        public override Visibility DescriptionColumnVisibility
        {
            get
            {
                // The description column is hidden when the field has no descriptions, and also
                // when only descriptions are shown.
                if (!this.Field.HasDescriptions || this.ShowOnlyDescriptions)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public bool Enabled => this.Field.Enabled;

        public FontWeight FontBold => this.Field.FontBold ? FontWeights.Bold : FontWeights.Normal;

        public FontStyle FontItalic => this.Field.FontItalic ? FontStyles.Italic : FontStyles.Normal;

        public System.Windows.Media.FontFamily FontName => this.GetFontFamily();

        public double FontSize => this.ScaleFontSize(this.GetFontSize());

        public TextDecorationCollection FontUnderline => this.Field.FontUnderline ? TextDecorations.Underline : null;

        public System.Windows.Media.Brush ForeColor
        {
            get
            {
                var c = this.Field.ForeColor;
                return c?.ToSolidColorBrush();
            }
        }

        public HorizontalAlignment HorizontalAlignment => this.Field.Alignment == SimpleAlignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;

        public Thickness InnerPadding
        {
            get
            {
                // Example: an editable box with `ScaleX` 1.5 gets left and right padding of 1.5,
                // and a non-editable one gets 3; top and bottom are `2 * ScaleY` under the
                // Material skin and `1 * ScaleY` otherwise.
                double l = (this.IsEditable ? 1 : 2) * this.Form.ScaleX;
                double t = (SkinHelper.IsMaterial ? 2 : 1) * this.Form.ScaleY;
                return new Thickness(l, t, l, t);
            }
        }

        public bool IsFocused
        {
            get
            {
                return this.m_IsFocused;
            }
            set
            {
                // No change is raised for `IsFocused` itself; `Text` is re-raised only when a
                // display format exists, because only then does its value depend on focus.
                if (value != this.m_IsFocused)
                {
                    this.m_IsFocused = value;
                    if (!string.IsNullOrEmpty(this.Field.DisplayFormat))
                    {
                        this.OnPropertyChanged(nameof(this.Text));
                    }
                }
            }
        }

		/// <summary>
		/// Splits an item on its first '=' into value and description, so "A=Apple=Red" gives value
		/// "A" and description "Apple=Red".
		/// </summary>
		protected override ValueDescription CreateValueDescription(string item)
		{
            // A null, empty or whitespace item keeps the item itself as the value and gets an
            // empty description.
            if (string.IsNullOrWhiteSpace(item))
            {
                return new ValueDescription(item, string.Empty);
            }

            string[] tmp = item.Split(new char[] { '=' }, 2);
			string value;
			string description = string.Empty;
			switch (tmp.Length)
			{
				case 0:
					value = item;
                    if (this.ShowOnlyDescriptions)
                    {
                        description = value;
                    }
					break;

				// With no '=', such as "A", the description stays empty unless only descriptions
				// are shown, in which case the value "A" doubles as the description.
				case 1:
					value = tmp[0];
                    if (this.ShowOnlyDescriptions)
                    {
                        description = value;
                    }
                    break;

                default:
					value = tmp[0];
					description = tmp[1];
					break;
			}

			return new ValueDescription(value, description);
		}

		protected override void SetItemsCollection(System.Collections.Generic.List<ValueDescription> value)
		{
            try
            {
                // The flag is set inside `try` and cleared in `finally`, so an exception in the
                // base method cannot leave `Text` writes blocked.
                this.m_IsSettingCollection = true;
			    base.SetItemsCollection(value);
            }
            finally
            {
                this.m_IsSettingCollection = false;
		    }
        }

        /// <summary>
        /// Only the `DropDown` style is editable, and that also narrows `InnerPadding`.
        /// </summary>
        public bool IsEditable => this.Field.Style == ComboStyle.DropDown;

        public System.Windows.Media.Brush MaterialOnBrush
        {
            get { return Material.CreateBrush(this.Field.ForeColor, Material.OnBackgroundColor, 0); }
        }

        public System.Windows.Media.Brush MaterialBrush
        {
            get { return Material.CreateBrush(this.Field.BackColor, Material.BackgroundColor, 0); }
        }

        public System.Windows.Media.Brush MaterialHoverBrush
        {
            // The Material brushes differ only in the last argument passed to `CreateBrush`: 0 for
            // the normal brush, -0.05 for hover and -0.1 for focus.
            get { return Material.CreateBrush(this.Field.BackColor, Material.BackgroundColor, -0.05); }
        }

        public System.Windows.Media.Brush MaterialFocusedBrush
        {
            get { return Material.CreateBrush(this.Field.BackColor, Material.BackgroundColor, -0.1); }
        }

        public double MaterialDropDownWidth
        {
            // The drop-down is 8 wider than the control, for example 128 for a width of 120; it is
            // re-raised on width changes and on scaling under the Material skin.
            get { return this.Width + 8; }
        }

        public int MaxLength => this.Field.MaxLength;

        public DelegateCommand OnChange { get; }

        public DelegateCommand OnClick { get; }

        public DelegateCommand OnDblClick { get; }

        public DelegateCommand OnDropDown { get; }

        public DelegateCommand OnGotFocus { get; }

        public DelegateCommand OnItemSelected { get; }

        public DelegateCommand OnLostFocus { get; }

        public string Placeholder => this.Field.Placeholder;

        public Visibility PlaceholderVisibility
        {
            get
            {
                // Visible only when a placeholder is set and `Text` is empty; `Text` may be the
                // formatted text here.
                if (string.IsNullOrEmpty(this.Field.Placeholder) || !string.IsNullOrEmpty(this.Text))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public bool PreserveTextBoxSelection
        {
            get
            {
                return this.m_PreserveTextBoxSelection;
            }
            set
            {
                // Raises a change only when the value actually changes, so the true/false toggles
                // around field writes each notify once.
                if (value != this.m_PreserveTextBoxSelection)
                {
                    this.m_PreserveTextBoxSelection = value;
                    this.OnPropertyChanged(nameof(PreserveTextBoxSelection));
                }
            }
        }

        public bool ReadOnly => this.Field.ReadOnly;

        public ValueDescription SelectedItem
        {
            get
            {
                // When `ListIndex` is -1, the item is found by matching its value against the
                // current `Text`, taking the first match or null if there is none.
                if (this.Field.ListIndex == -1)
                {
                    return this.ItemsCollection.FirstOrDefault(item => item.Value == this.Text);
                }
                else if (this.Field.ListIndex >= 0 && this.Field.ListIndex < this.ItemsCollection.Count)
                {
                    return this.ItemsCollection[this.Field.ListIndex];
                }
                // An index outside -1 and the item range yields null, which also makes
                // `ShowInitialText` true.
                return null;
            }
            set
            {
                // Null, read-only state and items not in the collection are all ignored without
                // error.
                if (value == null)
                {
                    return;
                }

                if (this.ReadOnly)
                {
                    return;
                }

                // `IndexOf` returns the first equal item, so among duplicates the first position
                // is the one stored.
                int index = this.ItemsCollection.IndexOf(value);
                if (index != -1)
                {
                    try
                    {
                        // The flag stays true through the `ListIndex` write and both
                        // notifications, and `finally` resets it even if one of them throws.
                        this.PreserveTextBoxSelection = true;
                        this.Field.ListIndex = index;
                        this.OnPropertyChanged(nameof(this.SelectedItem));
                        this.OnPropertyChanged(nameof(this.ShowInitialText));
                    }
                    finally
                    {
                        this.PreserveTextBoxSelection = false;
                    }
                }
            }
        }

        public bool ShowInitialText => this.SelectedItem == null;

        public bool ShowOnlyDescriptions => this.Field.ShowOnlyDescriptions;

        public bool TabStop => this.Field.TabStop;

        public string Text
        {
            get
            {
                // Formatted text appears only at run time, with a display format set, while the
                // control is unfocused; otherwise the raw field text is returned.
                if (!this.IsDesigner && !string.IsNullOrEmpty(this.Field.DisplayFormat))
                {
                    if (!this.IsFocused)
                    {
                        return this.FormattedText;
                    }
                }
                return this.Field.Text;
            }
            set
            {
                if (this.m_IsSettingCollection)
                {
                    return;
                }

                if (this.ReadOnly)
                {
                    return;
                }

                // The comparison uses the getter, so on an unfocused formatted field the new value
                // is compared against the formatted text, not the raw text.
                if (value != this.Text)
                {
                    try
                    {
                        this.PreserveTextBoxSelection = true;
                        this.Field.Text = value;
                        this.SetFormattedText(this.Field.DisplayFormat, value);
                    }
                    catch
                    {
                        System.Media.SystemSounds.Beep.Play();
                    }
                    finally
                    {
                        this.PreserveTextBoxSelection = false;
                    }

                }
            }
        }

        public string ToolTipText
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Field.ToolTipText))
                {
                    // An empty tooltip becomes null, so the binding gets null instead of an empty
                    // string.
                    return this.Field.ToolTipText;
                }
                else
                {
                    return null;
                }
            }
        }

        public CharacterCasing Uppercase => this.Field.Uppercase ? CharacterCasing.Upper : CharacterCasing.Normal;

        /// <summary>
        /// Runs when the field reports a property change, and re-raises the view-model properties
        /// that depend on it.
        /// </summary>
        protected override void OnFieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // The formatted text is refreshed before the base handler and the notifications below
            // run, so they see text that matches the field.
            if (args.PropertyName == nameof(this.Text))
            {
                this.SetFormattedText(this.Field.DisplayFormat, this.Field.Text);
            }
            base.OnFieldPropertyChanged(sender, args);
            switch ( args.PropertyName )
            {
                case nameof(this.Field.Alignment):
                    this.OnPropertyChanged(nameof(this.HorizontalAlignment));
                    this.OnPropertyChanged(nameof(this.TextAlignment));
                    break;

                // Colour changes reach the Material brushes only under the Material skin; the
                // plain `BackColor` and `ForeColor` brushes are not re-raised here.
                case nameof(this.Field.BackColor):
                    if (!SkinHelper.IsMaterial)
                    {
                        break;
                    }
                    this.OnPropertyChanged(nameof(this.MaterialBrush));
                    this.OnPropertyChanged(nameof(this.MaterialHoverBrush));
                    this.OnPropertyChanged(nameof(this.MaterialFocusedBrush));
                    break;

                case nameof(this.Field.ForeColor):
                    if (!SkinHelper.IsMaterial)
                    {
                        break;
                    }
                    this.OnPropertyChanged(nameof(this.MaterialOnBrush));
                    break;

                case nameof(this.Field.Placeholder):
                    this.OnPropertyChanged(nameof(this.PlaceholderVisibility));
                    break;

                // Text changes affect `PlaceholderVisibility` only when a placeholder exists, so
                // they are skipped otherwise.
                case nameof(this.Field.Text):
                    if (string.IsNullOrEmpty(this.Field.Placeholder))
                    {
                        break;
                    }
                    this.OnPropertyChanged(nameof(this.PlaceholderVisibility));
                    break;

                case nameof(this.Field.Style):
                    this.OnPropertyChanged(nameof(this.IsEditable));
                    break;
                // `Width` comes through the same handler, and only the Material drop-down width
                // depends on it.
                case nameof(this.Width):
                    if (SkinHelper.IsMaterial)
                    {
                        this.OnPropertyChanged(nameof(this.MaterialDropDownWidth));
                    }
                    break;
            }
        }

        /// <summary>
        /// `FontSize` and `InnerPadding` both read the scale values, so they are re-raised after
        /// the base scaling.
        /// </summary>
        public override void ScaleControl()
        {
            base.ScaleControl();
            this.OnPropertyChanged(nameof(this.FontSize));
            this.OnPropertyChanged(nameof(this.InnerPadding));
            if (SkinHelper.IsMaterial)
            {
                this.OnPropertyChanged(nameof(this.MaterialDropDownWidth));
            }
        }
    }
}
