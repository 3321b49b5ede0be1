using System.Collections.Generic;

namespace ixrinia.Configuration
{
    /// <summary>
    /// The solution's description and icon, its repositories (.sid files), SmartFrame URL and
    /// maps key.
    /// </summary>
    public interface IGeneralSettings
    {
        string LabelDescription { get; set; }
        string LabelIcon { get; set; }

        /// <summary>
        /// The shared repository as an absolute path.
        /// </summary>
        string RepositoryShared { get; }

        /// <summary>
        /// The shared repository as stored, relative to the data folder where possible.
        /// </summary>
        string StoredRepositoryShared { get; set; }

        string RepositoryUser { get; }
        string StoredRepositoryUser { get; set; }

        string SmartFrameURL { get; }
        string StoredSmartFrameURL { get; set; }

        string GoogleMapsApiKey { get; set; }

        List<string> LocalSidHistoryItems { get; set; }
        List<string> SharedSidHistoryItems { get; set; }
    }
}
