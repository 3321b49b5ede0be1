/*
 * Builds a CSS stylesheet from the current display settings and returns it as a text/css file. The
 * scheme's own CSS is written first; a `.look-scaled` transform rule is appended only when the
 * scaling percentage differs from 100.
 */
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using System.Globalization;
using System.IO;
using System.Web.Mvc;

namespace obderio.Controllers
{
    public class DynamicDisplayAttributesController : Controller
    {
        private readonly IHttpSettings m_Settings;

        public DynamicDisplayAttributesController() : this(ConfigurationProvider.Settings)
        {
        }

        public DynamicDisplayAttributesController(IHttpSettings settings)
        {
            m_Settings = settings;
        }

        [HttpGet]
        public FileResult GetContent()
        {
            MemoryStream outputStream = new MemoryStream();
            StreamWriter streamWriter = new StreamWriter(outputStream);
            m_Settings.Display.CurrentDisplayScheme.WriteCss(streamWriter);
            // Flushing here puts the scheme CSS into the stream before the second writer appends,
            // so the scheme rules always come before the scaling rule.
            streamWriter.Flush();

            if (m_Settings.Display.ScalingPercentage != 100)
            {
                StreamWriter writer = new StreamWriter(outputStream);
                writer.WriteLine(".look-scaled");
                writer.WriteLine("{");
                // Converts the percentage to a factor: 150 becomes 1.5, giving "scale(1.5,1.5)".
                // The invariant culture keeps the decimal point from becoming a comma, which CSS
                // would reject.
                double decimalScalingPercentage = m_Settings.Display.ScalingPercentage / 100.0;
                string scaleTransform = string.Format(CultureInfo.InvariantCulture, "scale({0},{0})", decimalScalingPercentage);
                writer.WriteLine("\t-webkit-transform: {0};", scaleTransform);
                writer.WriteLine("\t-ms-transform: {0};", scaleTransform);
                writer.WriteLine("\ttransform: {0};", scaleTransform);
                writer.WriteLine("\ttransform-origin: top left;");
                writer.WriteLine("}");
                writer.Flush();
            }

            // Rewinds the stream so the file result is read from the first byte rather than from
            // the end of what was written.
            outputStream.Position = 0;
            return File(outputStream, "text/css");
        }
    }
}
