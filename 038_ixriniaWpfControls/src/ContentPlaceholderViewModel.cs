/*
 * Hosts a content form inside a placeholder on a master form and keeps the content's scale in
 * step. The content's ScaleRatio is copied from the master, follows the master's ScaleRatio
 * changes, and is recomputed from the placeholder size whenever the control is scaled, the content
 * is replaced, or its screen reloads.
 */
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
    public sealed class ContentPlaceholderViewModel : ControlViewModel<IContentPlaceholderField>
    {
        private FormViewModel m_ContentForm;

        private FormViewModel MasterForm
        {
            get { return Form; }
        }

        public ContentPlaceholderViewModel(FormViewModel form, IContentPlaceholderField field, FormViewModel content)
            : base(form, field)
        {
            this.MasterForm.PropertyChanged += OnFormPropetyChanged;
            this.ContentForm = content;
        }
        public Brush BackColor
        {
            // In the designer, a fixed light yellow marks the placeholder area.
            get { return !IsDesigner ? Field.BackColor.ToSolidColorBrush() : Brushes.LightYellow; }
        }
        public FormViewModel ContentForm
        {
            get { return m_ContentForm; }
            set
            {
                // The old screen's Reloaded handler is removed before the form is replaced, so the
                // old screen no longer rescales this placeholder.
                if (this.m_ContentForm == value) return;
                if (this.m_ContentForm != null)
                    this.m_ContentForm.Screen.Reloaded -= new System.EventHandler<ReloadedEventArgs>(this.OnContentScreenReloaded);
                this.m_ContentForm = value;
                if (this.m_ContentForm != null)
                {
                    this.m_ContentForm.ScaleRatio = this.MasterForm.ScaleRatio;
                    this.m_ContentForm.Screen.Reloaded += new System.EventHandler<ReloadedEventArgs>(this.OnContentScreenReloaded);
                }
                OnPropertyChanged("ContentForm");
                // When Field is set, this overwrites the ratio just copied from the master with
                // one fitted to the placeholder size.
                ScaleControl();
            }
        }
        private void OnContentScreenReloaded(object sender, ReloadedEventArgs e)
        {
            ScaleControl();
        }
        private void OnFormPropetyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "BackColor":
                    OnPropertyChanged("BackColor");
                    break;
                case "ScaleRatio":
                    // A master ScaleRatio change is copied straight to the content form.
                    if (this.ContentForm != null)
                        this.ContentForm.ScaleRatio = this.MasterForm.ScaleRatio;
                    break;
            }
        }
        public override Visibility Visible
        {
            // A null field counts as hidden.
            get { return Field?.Visible == true ? Visibility.Visible : Visibility.Collapsed; }
        }

        public override void ScaleControl()
        {
            base.ScaleControl();
            if (Field != null && this.m_ContentForm != null)
            {
                // Fits the content's unscaled size to the placeholder: a placeholder 400 wide over
                // content 200 wide gives sx 2.
                var sx = this.Width / this.m_ContentForm.UnscaledWidth;
                var sy = this.Height / this.m_ContentForm.UnscaledHeight;
                this.m_ContentForm.ScaleRatio = new Size(sx, sy);
            }
        }
    }
}
