/*
 * Chooses the tab header template: certificate tabs get CertificateHeaderTemplate, and every other
 * item, including null, gets DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.RuntimeClient
{
	public class DisplayPropertiesHeaderTemplateSelector : DataTemplateSelector
	{
		public DataTemplate DefaultTemplate { get; set; }
		public DataTemplate CertificateHeaderTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is CertificatePropertiesTabPageViewModel)
				return this.CertificateHeaderTemplate;

			return this.DefaultTemplate;
		}
	}
}
