/*
 * Holds what the new-version dialog shows: both version strings and the release notes flattened
 * into one list of display lines.
 */
using ixrinia.Utilities;
using ixrinia.Communications;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.IDE
{
    public class NewVersionDialogViewModel
    {
        public string CurrentVersion { get; private set; }
        public string LatestVersion { get; private set; }
        public IReadOnlyList<string> ReleaseNotes { get; private set; }

        public NewVersionDialogViewModel(string currentVersion, string latestVersion, IReadOnlyList<ReleaseNotes> releaseNotes)
        {
            CurrentVersion = currentVersion;
            LatestVersion = latestVersion;
            // Each release contributes its title, when not blank, followed by its notes marked
            // with "* ". For example, title "Fixes" with notes A and B yields "Fixes", "* A", "*
            // B". ToList builds the lines once.
            ReleaseNotes = releaseNotes.SelectMany(releaseNote =>
            {
                var notes = releaseNote.Notes.Select(x => "* " + x);
                
                if (!string.IsNullOrWhiteSpace(releaseNote.Title))
                {
                    return new string[] { releaseNote.Title }.Concat(notes);
                }

                return notes;
            }).ToList();
        }
    }
}
