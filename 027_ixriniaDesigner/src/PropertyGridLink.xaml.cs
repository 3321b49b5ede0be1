/*
 * Declares an empty ContentControl subclass that adds no members or behavior.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	public class PropertyGridLinkPopupContent : ContentControl
	{
	}
}
