/*
 * Builds the designer's selection for one control, turning the meta info registered for the
 * control's field type into the base selection's move, size, glyph and lasso switches.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public class ControlSelectionViewModel : SingleSelectionViewModel
	{
		#region Constructors
		public ControlSelectionViewModel(DesignerViewModel designer, ControlViewModel controlViewModel)
			: base( designer, controlViewModel )
		{
			var metaInfo = ObjectMetaInfoRegistry.Get( controlViewModel.Field.GetType() );
			// With no meta info registered for the field type, every switch keeps the value the
			// base constructor left.
			if ( metaInfo != null )
			{
				// None turns off both moving and sizing, Fixed only sizing, Horizontal only
				// moving, and Glyph turns on the glyph; any other mode changes nothing here.
				switch ( metaInfo.ControlSizing )
				{
					case ControlSizingMode.None:
						CanMove = false;
						CanSize = false;
						break;
					case ControlSizingMode.Fixed:
						CanSize = false;
						break;
					case ControlSizingMode.Horizontal:
						CanMove = false;
						break;
					case ControlSizingMode.Glyph:
						ShowGlyph = true;
						break;
				}

				if ( metaInfo.IsControlContainer )
				{
					CanLasso = true;
				}
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Hides the base property to expose the target as a ControlViewModel; the cast throws if
		/// the base target is some other type.
		/// </summary>
		public new ControlViewModel TargetViewModel
		{
			get { return (ControlViewModel)base.TargetViewModel; }
		} 

		/// <summary>
		/// Reference to the field the target control is bound to.
		/// </summary>
		public IField Field
		{
			get { return TargetViewModel.Field; }
		}
		#endregion
	}
}
