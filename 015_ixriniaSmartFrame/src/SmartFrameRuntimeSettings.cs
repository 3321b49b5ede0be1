/*
 * Extends the base runtime settings with a zoom percentage that defaults to 100 and is set back to
 * 100 by Reset. It is saved as a Zoom element with a percent attribute alongside the base XML.
 */
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using System.Xml.Linq;

namespace ixrinia.SmartFrame
{
    public interface ISmartFrameRuntimeSettings : IRuntimeSettings
    {
        int ZoomPercent { get; set; }
    }

    public class SmartFrameRuntimeSettings : RuntimeSettings, ISmartFrameRuntimeSettings
    {
        /// <summary>
        /// Gets and sets the default zoom percent for the SmartFrame.
        /// </summary>
        public int ZoomPercent { get; set; } = 100;

        public SmartFrameRuntimeSettings(IUserSettings userSettings, string client = "Runtime")
            : base(userSettings, client)
        {
            
        }

        public override void Reset()
        {
            base.Reset();
            ZoomPercent = 100;
        }

        protected override void Deserialize(XElement rootElement)
        {
            base.Deserialize(rootElement);

            var zoomElement = rootElement?.Element("Zoom");
            // A missing Zoom element, or a percent that is not an integer such as "abc", leaves
            // ZoomPercent at its current value.
            if (zoomElement?.Attribute("percent") is XAttribute zoomPercent && int.TryParse((string)zoomPercent, out var zoom))
            {
                ZoomPercent = zoom;
            }
        }

        protected override XElement Serialize()
        {
            var result = base.Serialize();

            // Appended after the base content, e.g. <Zoom percent="125" />.
            var zoomElement = new XElement("Zoom", new XAttribute("percent", ZoomPercent));

            result.Add(zoomElement);

            return result;
        }
    }
}
