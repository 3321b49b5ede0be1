/*
 * Design-time support for map controls. When one is added and the settings service exists but its
 * general Maps API key is empty or whitespace, a warning hint is shown. The control also gets a
 * custom glyph, and clicking it toggles whether the map view model shows console messages.
 */
namespace ixrinia.Designer
{
    using System;
    using System.Windows.Media;

    using ixrinia.Configuration;
    using ixrinia.Controls;
    using ixrinia.WpfControls;
	using ixrinia.Utilities;
	using ixrinia.Utilities.UI;

	using Resources = ixrinia.Resources;

	public class GoogleMapControlDesigner : ControlDesigner
	{
        /// <summary>
        /// The image is static, so it is loaded once and shared by every instance; the second name
        /// passed to LoadImage is the fallback image.
        /// </summary>
        private static ImageSource s_ConsoleGlyphImage;
        private readonly ISettings m_Settings;

        public GoogleMapControlDesigner(DesignerViewModel designer)
        : base(designer)
        {
            m_Settings = ServiceProvider.Current.GetService<ISettings>();
        }

        public override void OnControlAdded(ControlViewModelBase controlViewModel)
        {
            base.OnControlAdded(controlViewModel);

            // show warning message if we have no Google API key:
            if (m_Settings != null && string.IsNullOrWhiteSpace(m_Settings.General.GoogleMapsApiKey))
            {
                HintAssistant.Current.ShowWarning(Resources.UIStrings.NoGoogleMapApiKey);
            }
        }

        /// <summary>
        /// Console Messages Glyph visuals
        /// </summary>
        public override ImageSource GetCustomGlyph(ControlViewModelBase controlViewModel)
        {
            return s_ConsoleGlyphImage ?? (s_ConsoleGlyphImage = ResourceHelper.LoadImage("lookInformationImage", "lookUnknownImage"));
        }

		/// <summary>
		/// Display Console Messages
		/// </summary>
		public override void OnCustomGlyphClicked(ControlViewModelBase controlViewModel)
        {
            var googleMap = controlViewModel as GoogleMapViewModel;
            // View models of any other type are ignored, so a click on them changes nothing.
            if (googleMap != null)
            {
                googleMap.ShowConsoleMessages = !googleMap.ShowConsoleMessages;
            }
        }
	}
}
