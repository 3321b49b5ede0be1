/*
 * Holds the recorder window's position, size, splitter position and last transaction, read from
 * the TransactionRecorder settings section at construction and written back whole on every
 * property set. Defaults stay for any missing or unparsable value.
 */
using System.Windows;
using System.Xml.Linq;

using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.TransactionRecorder {
    public class TransactionRecorderOptions {
        private readonly IUserSettings m_UserSettings;
        /// <summary>
        /// Position and size live in one Rect so they are saved as a single value.
        /// </summary>
        private Rect m_WindowPosition;
        private int m_SplitterPosition;
        private string m_LastTransaction;

        public int WindowLeft {
            // Getters truncate to int; a stored Left of 100.7 reads as 100.
            get { return (int)m_WindowPosition.Left; }
            // Each setter saves at once, so every change rewrites the whole section and saves the
            // settings.
            set { m_WindowPosition.Location = new Point(value, m_WindowPosition.Top); Save(); }
        }

        public int WindowTop {
            get { return (int)m_WindowPosition.Top; }
            set { m_WindowPosition.Location = new Point(m_WindowPosition.Left, value); Save(); }
        }

        public int WindowWidth {
            get { return (int)m_WindowPosition.Width; }
            set { m_WindowPosition.Width = value; Save(); }
        }

        public int WindowHeight {
            get { return (int)m_WindowPosition.Height; }
            set { m_WindowPosition.Height = value; Save(); }
        }

        public int SplitterPosition {
            get { return m_SplitterPosition; }
            set { m_SplitterPosition = value; Save(); }
        }

        public string LastTransaction {
            get { return m_LastTransaction; }
            set { m_LastTransaction = value; Save(); }
        }

        public TransactionRecorderOptions(IUserSettings settings) {
            m_UserSettings = settings;
            // Defaults: left and top 100, width 400, height 800, splitter 400; Load then
            // overwrites whatever the saved section holds.
            m_WindowPosition = new Rect(new Point(100.0, 100.0), new Size(400.0, 800.0));
            m_SplitterPosition = 400;
            Load();
        }

        private void Load() {
            var sectionElement = m_UserSettings.GetSection("TransactionRecorder");
            var position = sectionElement?.Element("WindowPosition");
            if(position != null) {
                try {
                    // Parses the Rect text that Save wrote; on failure the default stays.
                    m_WindowPosition = Rect.Parse(position.Value);
                } catch {
                    // We will simply use the default values
                }
            }
            var splitterPos = sectionElement?.Element("SplitterPosition");
            if(splitterPos != null) {
                try {
                    m_SplitterPosition = int.Parse(splitterPos.Value);
                } catch {
                    // We will simply use the default values
                }
            }
            var lastTransaction = sectionElement?.Element("LastTransaction");
            if(lastTransaction != null) {
                // Taken as is; after a save with no last transaction the element is empty and
                // reloads as an empty string rather than null.
                m_LastTransaction = lastTransaction.Value;
            }
        }

        private void Save() {
            // The section is rebuilt from all current fields, so values never loaded are written
            // from their defaults.
            var sectionElement = new XElement("TransactionRecorder",
                new XElement("WindowPosition", m_WindowPosition),
                new XElement("SplitterPosition", m_SplitterPosition),
                new XElement("LastTransaction", m_LastTransaction));
            m_UserSettings.SetSection("TransactionRecorder", sectionElement);
            m_UserSettings.Save();
        }
    }
}
