/*
 * Backs the "Screen" page of a properties panel. It describes the display manager's active screen:
 * its title, applied screen IDs, visible text clusters, recognition locations, screen-level rules,
 * and global recognition settings. Every property reads DisplayManager.ActiveScreen again on each
 * get and keeps no cache, so values follow whichever screen is active at the time of reading. List
 * properties come in pairs with a Visibility property, which is Collapsed when the list is null or
 * empty. Global rules combine repository category settings with the host screen's own flags
 * through AddGlobalRule.
 */
using ixrinia.ApplicationContext;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ScreenPropertyCodes = ixrinia.Fields.ScreenPropertyCodes;

namespace ixrinia.RuntimeClient
{
    public class ScreenPropertiesTabPageViewModel : PropertiesTabPageViewModelBase
    {
        /// <summary>
        /// Supplies the active screen on every access and its host session to the base class.
        /// </summary>
        private IDisplayManager DisplayManager { get; }

        private IRepository Repository { get; }

        private Fields.IScreen Screen => DisplayManager.ActiveScreen;

        /// <summary>
        /// Null when there is no active screen or when the active screen is not the concrete Screen
        /// type; most properties below fall back to "None", null or an empty list in that case.
        /// </summary>
        private HostScreen? HostScreen => (Screen as Screen)?.HostScreen;

        public ScreenPropertiesTabPageViewModel(IDisplayManager displayManager, IRepository repository)
            : base(displayManager.DisplayHostSession)
        {
            DisplayManager = displayManager;
            Repository = repository;
        }

        /// <summary>
        /// The tab label is taken from UIStrings.Screen.
        /// </summary>
        public override string Header => UIStrings.Screen;

        public override Visibility Visibility => ScreenTabVisibility;

        /// <summary>
        /// Always Visible, so this page is shown regardless of the screen.
        /// </summary>
        public Visibility ScreenTabVisibility => Visibility.Visible;

        public string ScreenTitle
        {
            get
            {
                // Falls back to UIStrings.None for a null or empty title.
                return Screen?.Title is string value && !string.IsNullOrEmpty(value)
                    ? value
                    : UIStrings.None;
            }
        }

        /// <summary>
        /// Lists the host screen's applied screen IDs one per line, then adds the active screen's
        /// own ID if it is not among them. For example, applied IDs A and B with active ID C give
        /// "A", "B", "C" on separate lines, while active ID A gives just "A" and "B". When nothing
        /// is written, including when there is no ID or host screen, the result is UIStrings.None.
        /// </summary>
        public string ScreenOverrides
        {
            get
            {
                var overrides = new StringBuilder();
                if (Screen?.ScreenID != null && HostScreen != null)
                {
                    foreach (IScreenID? id in HostScreen.AppliedScreenIDs)
                    {
                        // A line break goes before every entry except the first, so the text has
                        // no leading or trailing newline.
                        if (overrides.Length > 0)
                        {
                            overrides.AppendLine();
                        }
                        overrides.Append(id!.Name);
                    }

                    if (!HostScreen.AppliedScreenIDs.Contains(Screen.ScreenID))
                    {
                        if (overrides.Length > 0)
                        {
                            overrides.AppendLine();
                        }
                        overrides.Append(Screen.ScreenID.Name);
                    }
                }

                if (overrides.Length == 0)
                {
                    overrides.Append(UIStrings.None);
                }

                return overrides.ToString();
            }
        }

        /// <summary>
        /// Returns an empty string, not UIStrings.None, when there is no active screen. Otherwise
        /// it lists the trimmed host text of each visible text-cluster field on its own line, in
        /// field order.
        /// </summary>
        public string ScreenInfo
        {
            get
            {
                if (Screen == null)
                {
                    return string.Empty;
                }

                var info = new StringBuilder();

                foreach (Field @field in Screen.Fields.Cast<Field>())
                {
                    if (@field.Class == FieldClass.TextCluster && @field.Visible)
                    {
                        if (info.Length > 0)
                        {
                            info.AppendLine();
                        }

                        string text = @field.HostText.Trim();
                        // Text whose host field is not visible is masked with one asterisk per
                        // character of the trimmed text, so "  abc " becomes "***".
                        if (!@field.HostField.IsVisible)
                        {
                            text = new String('*', text.Length);
                        }

                        info.Append(text);
                    }
                }

                if (info.Length == 0)
                {
                    info.Append(UIStrings.None);
                }

                return info.ToString();
            }
        }

        /// <summary>
        /// These come straight from the host screen and are null when there is none; each paired
        /// Visibility is Visible only for a non-null list with at least one item.
        /// </summary>
        public IList<BorderLocation>? AppliedBorders => HostScreen?.BorderLocations;

        public Visibility AppliedBordersVisibility => (AppliedBorders?.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

        public IList<CheckValueLocation>? AppliedCheckValues => HostScreen?.CheckValueLocations;

        public Visibility AppliedCheckValuesVisibility => (AppliedCheckValues?.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

        public IList<FilterLocation>? AppliedFilters => HostScreen?.FilterLocations;

        public Visibility AppliedFiltersVisibility => (AppliedFilters?.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

        public IList<SubMarkerLocation>? AppliedSubMarkers => HostScreen?.SubMarkerLocations;

        public Visibility AppliedSubMarkersVisibility => (AppliedSubMarkers?.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Builds a new list on every read by keeping each property-bag entry that
        /// GetAppliedScreenProperty accepts. The list is empty when there is no host screen, and
        /// AppliedFormRulesVisibility rebuilds it each time it is read.
        /// </summary>
        public IList<AppliedScreenProperty> AppliedFormRules
        {
            get
            {
                var rules = new List<AppliedScreenProperty>();
                if (HostScreen is not null)
                {
                    foreach (var property in HostScreen.PropertyBag.Properties.Values)
                    {
                        var applied = GetAppliedScreenProperty(property);
                        if (applied is not null)
                        {
                            rules.Add(applied);
                        }
                    }
                }
                return rules;
            }
        }

        public Visibility AppliedFormRulesVisibility => (AppliedFormRules?.Count > 0) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Each call pairs a display label with a repository category setting and the host screen's
        /// matching flag, and AddGlobalRule decides whether a row is added. The rows keep the fixed
        /// order of these calls, and the list is empty when there is no host screen.
        /// </summary>
        public IList<AppliedGlobalRule> AppliedGlobalRules
        {
            get
            {
                ICategoryRules rules = Repository.Categories;
                var categories = new List<AppliedGlobalRule>();
                if (HostScreen == null)
                {
                    return categories;
                }

                AddGlobalRule(categories, UIStrings.RecogniseCheckBoxes, rules.RecogniseCheckBoxes, HostScreen.RecogniseCheckBoxes);
                AddGlobalRule(categories, UIStrings.RecogniseComboBoxes, rules.RecogniseComboBoxes, HostScreen.RecogniseComboBoxes);
                AddGlobalRule(categories, UIStrings.RecogniseCommandCombos, rules.RecogniseCommandEntryFields, HostScreen.RecogniseCommandEntry);
                AddGlobalRule(categories, UIStrings.RecogniseDateCombos, rules.RecogniseDateFields, HostScreen.RecogniseDateFields);
                AddGlobalRule(categories, UIStrings.RecogniseGrids, rules.RecogniseSubfiles, HostScreen.RecogniseSubfiles);
                AddGlobalRule(categories, UIStrings.RecogniseHyperlinks, rules.RecogniseHyperlinks, HostScreen.RecogniseHyperLinks);
                AddGlobalRule(categories, UIStrings.RecogniseLines, rules.RecogniseLines, HostScreen.RecogniseLines);
                AddGlobalRule(categories, UIStrings.RecogniseMenus, rules.RecogniseMenus, HostScreen.RecogniseMenus);
                AddGlobalRule(categories, UIStrings.RecogniseMLEs, rules.RecogniseMLEs, HostScreen.RecogniseMles);
                AddGlobalRule(categories, UIStrings.RecogniseOptionButtons, rules.RecogniseRadioButtons, HostScreen.RecogniseRadioButtons);
                AddGlobalRule(categories, UIStrings.RecognisePromptButtons, rules.RecognisePromptButtons, HostScreen.RecognisePromptButtons);
                AddGlobalRule(categories, UIStrings.RecogniseUpDowns, rules.RecogniseSpinButtons, HostScreen.RecogniseSpinButtons);
                AddGlobalRule(categories, UIStrings.RecogniseURLs, rules.RecogniseURLs, HostScreen.RecogniseUrls);
                AddGlobalRule(categories, UIStrings.IgnoreUnwrittenAreas, rules.RecogniseAdvancedIgnoreUnwritten, HostScreen.RecogniseExIgnoreUnwritten);
                AddGlobalRule(categories, UIStrings.CreateReadOnlyControls, rules.RecogniseAdvancedReadOnlyControls, HostScreen.RecogniseExReadOnlyControls);
                AddGlobalRule(categories, UIStrings.ShowFieldChoices, rules.ShowFieldChoices, HostScreen.ShowFieldChoices);
                AddGlobalRule(categories, UIStrings.ShowFieldMarkers, rules.ShowFieldMarkers, HostScreen.ShowFieldMarkers);
                AddGlobalRule(categories, UIStrings.ShowOutputBorders, rules.ShowOutputBorders, HostScreen.ShowOutputBorders);
                AddGlobalRule(categories, UIStrings.ShowScreenInfo, rules.ShowScreenInfo, HostScreen.ShowScreenInfo);
                AddGlobalRule(categories, UIStrings.ShowScreenTitle, rules.ShowTitle, HostScreen.ShowTitle);
                AddGlobalRule(categories, UIStrings.ShowGridOptions, rules.ShowSubfileOptions, HostScreen.ShowSubfileOptions);
                AddGlobalRule(categories, UIStrings.IgnoreStaticUnderlines, rules.ShowAdvancedIgnoreUnderline, HostScreen.ShowExIgnoreUnderline);

                return categories;
            }
        }

        /// <summary>
        /// A row is added only when globalValue and formValue are equal, and it records
        /// globalValue. For example, true and true add a row holding true, while true and false add
        /// nothing.
        /// </summary>
        private void AddGlobalRule(List<AppliedGlobalRule> categories, string name, bool globalValue, bool formValue)
        {
            if (globalValue != formValue)
            {
                return;
            }

            categories.Add(new AppliedGlobalRule(name, globalValue));
        }

        /// <summary>
        /// Casts the raw property code to ScreenPropertyCodes and accepts only the codes listed,
        /// wrapping them with the current active screen; every other code yields null, so
        /// AppliedFormRules leaves it out.
        /// </summary>
        private AppliedScreenProperty? GetAppliedScreenProperty(Objects.Property property)
        {
            switch ((ScreenPropertyCodes)property.PropertyCode)
            {
                case ScreenPropertyCodes.ScreenLines:
                case ScreenPropertyCodes.ExactScreenLines:
                case ScreenPropertyCodes.AssociationThreshold:
                case ScreenPropertyCodes.IgnoreWhiteSpace:
                case ScreenPropertyCodes.PromptFieldTriggering:
                case ScreenPropertyCodes.RecogniseMultipleRows:
                case ScreenPropertyCodes.PositionLabelsAfterControl:
                case ScreenPropertyCodes.RowOverlayPercentage:
                case ScreenPropertyCodes.CommandEntryRows:
                case ScreenPropertyCodes.AssociateFunctionKeyText:
                case ScreenPropertyCodes.AssociateFieldTips:
                case ScreenPropertyCodes.ScreenInfoRow:
                case ScreenPropertyCodes.ScreenInfoColumn:
                case ScreenPropertyCodes.ScreenInfoRows:
                case ScreenPropertyCodes.ScreenInfoColumns:
                case ScreenPropertyCodes.CharacterWidthMultiple:
                case ScreenPropertyCodes.CharacterHeightMultiple:
                case ScreenPropertyCodes.CharacterWidthOffset:
                case ScreenPropertyCodes.CharacterHeightOffset:
                case ScreenPropertyCodes.PreExistingPointerField:
                case ScreenPropertyCodes.MaximumCharacterWidthMultiple:
                case ScreenPropertyCodes.MinimumCharacterWidthMultiple:
                case ScreenPropertyCodes.MaximumCharacterHeightMultiple:
                case ScreenPropertyCodes.MinimumCharacterHeightMultiple:
                case ScreenPropertyCodes.RowOverlayPercentageOld:
                case ScreenPropertyCodes.InitialisePsWindow:
                case ScreenPropertyCodes.ScreenWindowTolerance:
                case ScreenPropertyCodes.ScreenWindowOffset:
                    return new AppliedScreenProperty(DisplayManager.ActiveScreen, property);
            }

            return null;
        }
    }
}
