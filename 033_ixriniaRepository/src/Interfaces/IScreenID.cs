using System;
using System.Collections.Generic;
using ixrinia.Communications;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// Identifies a host screen (form) by strings expected in its presentation space.
    /// </summary>
    public interface IScreenID
    {
        string Key { get; }
        string Name { get; }
        ScreenIDFlags Flags { get; }

        bool IsInvalid { get; }
        bool IsAddedForm { get; }
        bool IsHostForm { get; }
        bool IsHostPopupForm { get; }
        bool IsMasterForm { get; }
        bool IsGeneratedForm { get; }
        bool HasPs { get; }

        bool AnyClient { get; }
        bool SmartClients { get; }
        bool ThinClients { get; }

        uint Locale { get; }

        short WindowRow { get; set; }
        short WindowColumn { get; set; }
        short WindowHeight { get; set; }
        short WindowWidth { get; set; }

        IList<IdString> IdStrings { get; }

        string HostLibrary { get; }
        string DisplayFile { get; }
        string RecordFormat { get; }

        bool SupportsLocale(uint lcid);

        /// <summary>
        /// True when every identification string is found in the presentation space, shifted by
        /// the given offsets.
        /// </summary>
        bool Match(PresentationSpace ps, int rowOffset, int columnOffset);

        /// <summary>
        /// Searches the presentation space for a moving screen.
        /// </summary>
        MatchResult MatchMoving(PresentationSpace ps);
    }
}
