/*
 * Models one entry of a remote FTP listing: the constructor splits a full path into a name and a
 * parent location, and for directory entries the Contents property lazily asks the owning
 * FtpObject for a listing and caches it. Each listed entry becomes a child FtpFileObject that
 * shares the same FtpObject, with its listing attributes filled through the private setters. The
 * cache stays until ContentsRefreshRequired clears it, which FtpObject calls after commands that
 * change the folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents the path in an FTP connection.
    /// </summary>
    [ObjectClass(ObjectClass.FTPFILE)]
    [DisplayName("FTP File")]
    public class FtpFileObject
    {
        /// <summary>
        /// Passed unchanged to every child built by GetFolderContents, so a whole tree of entries
        /// talks through one connection.
        /// </summary>
        private readonly FtpObject m_FtpObject;
        /// <summary>
        /// Null means not loaded yet or the last load failed; either way the next read of Contents
        /// tries again.
        /// </summary>
        private Collection m_Contents;

        [PropertyCode(FtpFilePropertyCodes.GROUP)]
        public string Group { get; private set; } = string.Empty;

        [PropertyCode(FtpFilePropertyCodes.LOCATION)]
        public string Location { get; } = string.Empty;

        [PropertyCode(FtpFilePropertyCodes.MODIFIED)]
        public string Modified { get; private set; } = string.Empty;

        [PropertyCode(FtpFilePropertyCodes.NAME)]
        public string Name { get; } = string.Empty;

        [PropertyCode(FtpFilePropertyCodes.OWNER)]
        public string Owner { get; private set; } = string.Empty;

        [PropertyCode(FtpFilePropertyCodes.PERMISSIONS)]
        public string Permissions { get; private set; } = string.Empty;

        [PropertyCode(FtpFilePropertyCodes.SIZE)]
        public string Size { get; private set; } = string.Empty;

        [PropertyCode(FtpFilePropertyCodes.TYPE)]
        public string Type { get; private set; } = string.Empty;

        public FtpFileObject(FtpObject ftpObject, string fullPath, FtpFileEntryType entryType = FtpFileEntryType.Directory)
        {
            m_FtpObject = ftpObject;
            // Example: "/home/user/a.txt" has its last slash at index 10, giving name "a.txt" and
            // location "/home/user/". A path with no slash, or ending in one such as "/" or
            // "/pub/", keeps the whole path as both name and location.
            var name = fullPath;
            var location = fullPath;
            var index = fullPath.LastIndexOf('/');
            if (index >= 0 && index < fullPath.Length - 1)
            {
                name = fullPath.Substring(index + 1);
                location = fullPath.Substring(0, index + 1);
            }
            EntryType = entryType;
            Path = fullPath;
            Name = name;
            Location = location;
        }

        [PropertyCode(FtpFilePropertyCodes.CONTENTS)]
        public Collection Contents
        {
            get
            {
                // Non-directory entries never load anything, so their Contents is always null.
                if (m_Contents == null && EntryType == FtpFileEntryType.Directory)
                {
                    try
                    {
                        // Any exception is swallowed below, so a failed listing yields null
                        // instead of throwing from a property getter.
                        m_Contents = GetFolderContents();
                    }
                    catch
                    {
                        // do nothing here.
                    }
                }

                return m_Contents;
            }
        }

        [Browsable(false)]
        public FtpFileEntryType EntryType { get; }

        [Browsable(false)]
        public string Path { get; }

        /// <summary>
        /// Drops the cache so the next read of Contents fetches a fresh listing from the server.
        /// </summary>
        public void ContentsRefreshRequired()
        {
            m_Contents = null;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "The Ftp call occurs on many threads so we cannot throw and expect the main thread to catch the exception.")]
        [SuppressMessage("ReSharper", "EmptyGeneralCatchClause", Justification = "See CA1031")]
        private Collection GetFolderContents()
        {
            // Before listing on this server type, the name format is chosen from the connection's
            // formats whose folder matches this entry's Name (not its full Path),
            // case-insensitively; with no match, Unknown is sent.
            if (m_FtpObject.Server == Communications.ConnectServer.SystemI)
            {
                var formatType = m_FtpObject.Connection.FtpListFormats.FirstOrDefault(f => string.Compare(f.FtpFolder, Name, StringComparison.OrdinalIgnoreCase) == 0)?.FtpListFormatType ??
                           Communications.FtpFormatReturnType.Unknown;
                m_FtpObject.SetNameFormat((int)formatType);
            }

            var collection = new Collection();
            // The callback runs once per listed entry and may run off the calling thread; the
            // collection is only returned after GetFiles has come back.
            m_FtpObject.GetFiles( Path, (entry, path, type, group, size, owner, permissions, modified) =>
            {
                var obj = new FtpFileObject(m_FtpObject, path, entry)
                {
                    Group = group, Modified = modified, Owner = owner, Permissions = permissions, Size = size, Type = type
                };
                collection.Add(obj);
            });

            return collection;
        }
    }
}
