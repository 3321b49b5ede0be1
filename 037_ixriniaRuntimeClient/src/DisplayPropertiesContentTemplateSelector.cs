/*
 * Maps each properties tab view model to the DataTemplate set on the matching property, so each
 * tab's content renders with the layout for its type. The type checks run in a fixed order and
 * stop at the first match. An item of none of the seven tab types gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.RuntimeClient
{
	public class DisplayPropertiesContentTemplateSelector : DataTemplateSelector
	{
		public DataTemplate ScreenPropertiesTemplate { get; set; }
		public DataTemplate FilePropertiesTemplate { get; set; }
		public DataTemplate ConnectionPropertiesTemplate { get; set; }
		public DataTemplate EncryptionPropertiesTemplate { get; set; }
		public DataTemplate CertificatePropertiesTemplate { get; set; }
		public DataTemplate OpenLookPropertiesTemplate { get; set; }
		public DataTemplate PrinterPropertiesTemplate { get; set; }

		/// <summary>
		/// A template property left unset also yields null for its tab type.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is ScreenPropertiesTabPageViewModel)
				return this.ScreenPropertiesTemplate;
			if (item is FilePropertiesTabPageViewModel)
				return this.FilePropertiesTemplate;
			if (item is ConnectionPropertiesTabPageViewModel)
				return this.ConnectionPropertiesTemplate;
			if (item is EncryptionPropertiesTabPageViewModel)
				return this.EncryptionPropertiesTemplate;
			if (item is CertificatePropertiesTabPageViewModel)
				return this.CertificatePropertiesTemplate;
			if (item is OpenLookPropertiesTabPageViewModel)
				return this.OpenLookPropertiesTemplate;
			if (item is PrinterPropertiesTabPageViewModel)
				return this.PrinterPropertiesTemplate;

			return null;
		}
	}
}
