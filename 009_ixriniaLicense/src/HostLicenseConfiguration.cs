/*
 * Keeps one host license Connection, read from a per-user application data file when the object is
 * built and written back to that file on each save. The constructor calls the loader.
 * SaveConnection replaces or reuses the held instance and passes it to the writer. Loader and
 * writer pick the base folder the same way, so a saved connection is what the next instance loads.
 */
using System;
using System.IO;

using ixrinia.Communications;

namespace ixrinia.License
{
    public class HostLicenseConfiguration : IHostLicenseConfiguration
    {
        /// <summary>
        /// Set as Name on connections loaded from a file or copied in by SaveConnection; the
        /// loader's early returns leave Name unset.
        /// </summary>
        private const string HostConnectionName = "Host License Connection";

        public HostLicenseConfiguration()
        {
            Connection = LoadHostLicenseConnection();
        }

        public Connection Connection { get; private set; }

        public void SaveConnection(Connection connection)
        {
            // Passing the held instance saves it as is. Any other object is copied into a fresh
            // Connection, so later changes to the caller's object do not reach the held one, and
            // the copy gets this class's name.
            if (!ReferenceEquals(connection, Connection))
            {
                Connection = new Connection();
                Connection.CopyFrom(connection);
                Connection.Name = HostConnectionName;
            }

            SaveHostLicenseConnection(Connection);
        }

        private Connection LoadHostLicenseConnection()
        {
            Connection connection = new Connection();

            string path = "";
            // The APPDATA variable wins when it names an existing folder; otherwise the
            // ApplicationData special folder is used, and the writer repeats this choice.
            string envPath = Environment.GetEnvironmentVariable("APPDATA");
            if (envPath == null || !Directory.Exists(envPath))
            {
                envPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }

            string dir = Path.Combine(envPath, path);
            if (!Directory.Exists(dir))
            {
                // A missing folder or file is not an error: a new Connection is returned before
                // Name is set.
                return connection;
            }

            string filePath = Path.Combine(dir, "ixrinia\\11.1\\HostLicense.config");
            if (!File.Exists(filePath))
            {
                return connection;
            }

            using (FileStream reader = File.OpenRead(filePath))
            {
                using (BinaryReader reader2 = new BinaryReader(reader))
                {
                    // The whole file is read in one call. An end-of-stream error is swallowed, and
                    // Deserialize runs only when at least one byte was read.
                    int size = (int)reader.Length;
                    byte[] content = new byte[size];
                    int read = 0;
                    try
                    {
                        read = reader2.Read(content, 0, size);
                    }
                    catch (EndOfStreamException)
                    {
                    }
                    reader2.Close();
                    if (read > 0)
                    {
                        connection.Deserialize(content);
                    }
                }
            }
            connection.Name = HostConnectionName;

            return connection;
        }

        private void SaveHostLicenseConnection(Connection connection)
        {
            string path = "";
            string envPath = Environment.GetEnvironmentVariable("APPDATA");
            if (envPath == null || !Directory.Exists(envPath))
            {
                envPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            string dir = Path.Combine(envPath, path);
            // CreateDirectory does nothing for a folder that already exists, so each level is
            // ensured in turn.
            Directory.CreateDirectory(dir);

            dir = Path.Combine(dir, "ixrinia");
            Directory.CreateDirectory(dir);

            dir = Path.Combine(dir, "11.1");
            Directory.CreateDirectory(dir);

            byte[] content = connection.Serialize();
            // An empty serialization leaves any existing file untouched.
            if (content.Length == 0)
            {
                return;
            }

            string filePath = Path.Combine(dir, "HostLicense.config");
            using (FileStream writer = File.OpenWrite(filePath))
            {
                using (BinaryWriter writer2 = new BinaryWriter(writer))
                {
                    try
                    {
                        // Write failures are swallowed, so the caller gets no sign that the file
                        // was not saved.
                        writer2.Write(content, 0, content.Length);
                    }
                    catch (Exception)
                    {
                        //Unable to write  file                
                    }
                    writer2.Close();
                }
            }
        }
    }
}
