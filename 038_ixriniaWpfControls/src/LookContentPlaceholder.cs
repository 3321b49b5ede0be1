/*
 * Templated control that exposes its template's PART_Form as Form, or null when that part is
 * missing or is not a LookForm.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
	public class LookContentPlaceholder : Control
	{

		public LookForm Form
		{
			get;
			set;
		}

		public LookContentPlaceholder()
		{
			this.DefaultStyleKey = typeof(LookContentPlaceholder);
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.Form = GetTemplateChild("PART_Form") as LookForm;
		}
	}
}
