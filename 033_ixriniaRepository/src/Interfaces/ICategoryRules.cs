/*
 * Read-only switches of the recognition rules, in three groups: one Recognise flag per control
 * category, a few advanced recognition options, and Show flags for the designer.
 */
namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// Which categories of controls recognition builds, and what the designer shows.
    /// </summary>
    public interface ICategoryRules
    {
        /// <summary>
        /// Only getters are declared, so code that holds this interface reads the rules but cannot
        /// change them.
        /// </summary>
        bool RecogniseSubfiles { get; }
        bool RecogniseMenus { get; }
        bool RecogniseMLEs { get; }
        bool RecogniseComboBoxes { get; }
        bool RecogniseDateFields { get; }
        bool RecogniseRadioButtons { get; }
        bool RecogniseCheckBoxes { get; }
        bool RecogniseURLs { get; }
        bool RecogniseSpinButtons { get; }
        bool RecognisePromptButtons { get; }
        bool RecogniseHyperlinks { get; }
        bool RecogniseCommandEntryFields { get; }
        bool RecogniseLines { get; }
        bool RecogniseNumericFields { get; }

        /// <summary>
        /// These options refine how recognised controls are handled rather than switching a
        /// category on or off; date format detection is grouped with them.
        /// </summary>
        bool RecogniseAdvancedIgnoreUnwritten { get; }
        bool RecogniseAdvancedReadOnlyControls { get; }
        bool AutoDetectDateFormats { get; }

        /// <summary>
        /// Display switches, kept apart from the recognition flags above.
        /// </summary>
        bool ShowTitle { get; }
        bool ShowScreenInfo { get; }
        bool ShowSubfileOptions { get; }
        bool ShowFieldChoices { get; }
        bool ShowFieldMarkers { get; }
        bool ShowOutputBorders { get; }
        bool ShowAdvancedIgnoreUnderline { get; }
    }
}
