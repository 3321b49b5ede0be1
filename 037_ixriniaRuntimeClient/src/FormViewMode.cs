/*
 * Lists the three view modes a form can be shown in.
 */
namespace ixrinia.RuntimeClient
{
	public enum FormViewMode
	{
		DesignerView,
		IdentifyView,
		GenerateDDSView,
	}
}
