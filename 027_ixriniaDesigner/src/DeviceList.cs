using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Designer
{
    /// <summary>
    /// The devices of the Device menu, read from Devices.xml in the program folder:
    /// &lt;Devices&gt;&lt;Device Name="..." Width="..." Height="..."/&gt;...&lt;/Devices&gt;, in file order.
    /// A missing or unreadable file gives an empty list; entries without a name or a positive size
    /// are skipped.
    /// </summary>
    public class DeviceList : List<Device>
    {
        public const string FileName = "Devices.xml";

        public DeviceList()
            : this(AppPathResolver.RelativeToAbsolute(FileName))
        {
        }

        public DeviceList(string path)
        {
            if (!File.Exists(path))
                return;

            try
            {
                foreach (XElement element in XDocument.Load(path).Root.Elements("Device"))
                {
                    string name = (string)element.Attribute("Name");
                    int width = (int?)element.Attribute("Width") ?? 0;
                    int height = (int?)element.Attribute("Height") ?? 0;
                    if (!string.IsNullOrWhiteSpace(name) && width > 0 && height > 0)
                        Add(new Device(name, width, height));
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException || e is FormatException)
            {
                DebugSingleton.Trace(LogCategory.Designer, "Error '{0}' reading {1}.", e.Message, path);
            }
        }
    }
}
