namespace ixrinia.Resources {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class UIStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UIStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ixrinia.Resources.UIStrings", typeof(UIStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Action {
            get {
                return ResourceManager.GetString("Action", resourceCulture);
            }
        }
        
        public static string ActionDescription {
            get {
                return ResourceManager.GetString("ActionDescription", resourceCulture);
            }
        }
        
        public static string ActionPrefix {
            get {
                return ResourceManager.GetString("ActionPrefix", resourceCulture);
            }
        }
        
        public static string Active {
            get {
                return ResourceManager.GetString("Active", resourceCulture);
            }
        }
        
        public static string ActiveMaintenance {
            get {
                return ResourceManager.GetString("ActiveMaintenance", resourceCulture);
            }
        }
        
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        public static string AddDirectoryPrefix {
            get {
                return ResourceManager.GetString("AddDirectoryPrefix", resourceCulture);
            }
        }
        
        public static string AddedForms {
            get {
                return ResourceManager.GetString("AddedForms", resourceCulture);
            }
        }
        
        public static string AddedFormsDescription {
            get {
                return ResourceManager.GetString("AddedFormsDescription", resourceCulture);
            }
        }
        
        public static string AddFolder {
            get {
                return ResourceManager.GetString("AddFolder", resourceCulture);
            }
        }
        
        public static string AddFolderDescription {
            get {
                return ResourceManager.GetString("AddFolderDescription", resourceCulture);
            }
        }
        
        public static string AdditionalArguments {
            get {
                return ResourceManager.GetString("AdditionalArguments", resourceCulture);
            }
        }
        
        public static string AddNewDatabaseFields {
            get {
                return ResourceManager.GetString("AddNewDatabaseFields", resourceCulture);
            }
        }
        
        public static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }
        
        public static string AddToolTip {
            get {
                return ResourceManager.GetString("AddToolTip", resourceCulture);
            }
        }
        
        public static string Advanced {
            get {
                return ResourceManager.GetString("Advanced", resourceCulture);
            }
        }
        
        public static string AdvancedRight {
            get {
                return ResourceManager.GetString("AdvancedRight", resourceCulture);
            }
        }
        
        public static string Alignment {
            get {
                return ResourceManager.GetString("Alignment", resourceCulture);
            }
        }
        
        public static string AlignmentBottomCenter {
            get {
                return ResourceManager.GetString("AlignmentBottomCenter", resourceCulture);
            }
        }
        
        public static string AlignmentBottomLeft {
            get {
                return ResourceManager.GetString("AlignmentBottomLeft", resourceCulture);
            }
        }
        
        public static string AlignmentBottomRight {
            get {
                return ResourceManager.GetString("AlignmentBottomRight", resourceCulture);
            }
        }
        
        public static string AlignmentCenter {
            get {
                return ResourceManager.GetString("AlignmentCenter", resourceCulture);
            }
        }
        
        public static string AlignmentLeft {
            get {
                return ResourceManager.GetString("AlignmentLeft", resourceCulture);
            }
        }
        
        public static string AlignmentRight {
            get {
                return ResourceManager.GetString("AlignmentRight", resourceCulture);
            }
        }
        
        public static string AlignmentTopCenter {
            get {
                return ResourceManager.GetString("AlignmentTopCenter", resourceCulture);
            }
        }
        
        public static string AlignmentTopLeft {
            get {
                return ResourceManager.GetString("AlignmentTopLeft", resourceCulture);
            }
        }
        
        public static string AlignmentTopRight {
            get {
                return ResourceManager.GetString("AlignmentTopRight", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AllColors {
            get {
                return ResourceManager.GetString("AllColors", resourceCulture);
            }
        }
        
        public static string AllColumns {
            get {
                return ResourceManager.GetString("AllColumns", resourceCulture);
            }
        }
        
        public static string AllConnections {
            get {
                return ResourceManager.GetString("AllConnections", resourceCulture);
            }
        }
        
        public static string AllDoneMessage {
            get {
                return ResourceManager.GetString("AllDoneMessage", resourceCulture);
            }
        }
        
        public static string AllFilesFilter {
            get {
                return ResourceManager.GetString("AllFilesFilter", resourceCulture);
            }
        }
        
        public static string AllGroups {
            get {
                return ResourceManager.GetString("AllGroups", resourceCulture);
            }
        }
        
        public static string AllGroupsDesc {
            get {
                return ResourceManager.GetString("AllGroupsDesc", resourceCulture);
            }
        }
        
        public static string AllHostFiles {
            get {
                return ResourceManager.GetString("AllHostFiles", resourceCulture);
            }
        }
        
        public static string AllLocales {
            get {
                return ResourceManager.GetString("AllLocales", resourceCulture);
            }
        }
        
        public static string AllowRemoteAccess {
            get {
                return ResourceManager.GetString("AllowRemoteAccess", resourceCulture);
            }
        }
        
        public static string AllowSortDefault {
            get {
                return ResourceManager.GetString("AllowSortDefault", resourceCulture);
            }
        }
        
        public static string AllRows {
            get {
                return ResourceManager.GetString("AllRows", resourceCulture);
            }
        }
        
        public static string AllSQLColumns {
            get {
                return ResourceManager.GetString("AllSQLColumns", resourceCulture);
            }
        }
        
        public static string AllTab {
            get {
                return ResourceManager.GetString("AllTab", resourceCulture);
            }
        }
        
        public static string AlwaysOnTop {
            get {
                return ResourceManager.GetString("AlwaysOnTop", resourceCulture);
            }
        }
        
        public static string Analogous {
            get {
                return ResourceManager.GetString("Analogous", resourceCulture);
            }
        }
        
        public static string AnimateDeveloperBar {
            get {
                return ResourceManager.GetString("AnimateDeveloperBar", resourceCulture);
            }
        }
        
        public static string AnonymousSignon {
            get {
                return ResourceManager.GetString("AnonymousSignon", resourceCulture);
            }
        }
        
        public static string AnyClient {
            get {
                return ResourceManager.GetString("AnyClient", resourceCulture);
            }
        }
        
        public static string AppendSaveScreen {
            get {
                return ResourceManager.GetString("AppendSaveScreen", resourceCulture);
            }
        }
        
        public static string ApplicationGraphTitle {
            get {
                return ResourceManager.GetString("ApplicationGraphTitle", resourceCulture);
            }
        }
        
        public static string AppliedBorders {
            get {
                return ResourceManager.GetString("AppliedBorders", resourceCulture);
            }
        }
        
        public static string AppliedCheckValues {
            get {
                return ResourceManager.GetString("AppliedCheckValues", resourceCulture);
            }
        }
        
        public static string AppliedFilters {
            get {
                return ResourceManager.GetString("AppliedFilters", resourceCulture);
            }
        }
        
        public static string AppliedFormRules {
            get {
                return ResourceManager.GetString("AppliedFormRules", resourceCulture);
            }
        }
        
        public static string AppliedGlobalRules {
            get {
                return ResourceManager.GetString("AppliedGlobalRules", resourceCulture);
            }
        }
        
        public static string AppliedRules {
            get {
                return ResourceManager.GetString("AppliedRules", resourceCulture);
            }
        }
        
        public static string AppliedSubMarkers {
            get {
                return ResourceManager.GetString("AppliedSubMarkers", resourceCulture);
            }
        }
        
        public static string ApplyHostLicenseButton {
            get {
                return ResourceManager.GetString("ApplyHostLicenseButton", resourceCulture);
            }
        }
        
        public static string ApplyHostLicenses {
            get {
                return ResourceManager.GetString("ApplyHostLicenses", resourceCulture);
            }
        }
        
        public static string ApplyHostLicensesDescription {
            get {
                return ResourceManager.GetString("ApplyHostLicensesDescription", resourceCulture);
            }
        }
        
        public static string ApplyLicense {
            get {
                return ResourceManager.GetString("ApplyLicense", resourceCulture);
            }
        }
        
        public static string ApplyLocalLicensePageRegistrationNumber {
            get {
                return ResourceManager.GetString("ApplyLocalLicensePageRegistrationNumber", resourceCulture);
            }
        }
        
        public static string ApplyLocalLicensePageSummary {
            get {
                return ResourceManager.GetString("ApplyLocalLicensePageSummary", resourceCulture);
            }
        }
        
        public static string ApplyLocalLicensePageUnlockCode {
            get {
                return ResourceManager.GetString("ApplyLocalLicensePageUnlockCode", resourceCulture);
            }
        }
        
        public static string ApplyOverridesTo {
            get {
                return ResourceManager.GetString("ApplyOverridesTo", resourceCulture);
            }
        }
        
        public static string ApplyUnlockCodeButton {
            get {
                return ResourceManager.GetString("ApplyUnlockCodeButton", resourceCulture);
            }
        }
        
        public static string Area {
            get {
                return ResourceManager.GetString("Area", resourceCulture);
            }
        }
        
        public static string AreaName {
            get {
                return ResourceManager.GetString("AreaName", resourceCulture);
            }
        }
        
        public static string Areas {
            get {
                return ResourceManager.GetString("Areas", resourceCulture);
            }
        }
        
        public static string AreasDescription {
            get {
                return ResourceManager.GetString("AreasDescription", resourceCulture);
            }
        }
        
        public static string AreasTitle {
            get {
                return ResourceManager.GetString("AreasTitle", resourceCulture);
            }
        }
        
        public static string AreaUsedBy {
            get {
                return ResourceManager.GetString("AreaUsedBy", resourceCulture);
            }
        }
        
        public static string Arguments {
            get {
                return ResourceManager.GetString("Arguments", resourceCulture);
            }
        }
        
        public static string Assign {
            get {
                return ResourceManager.GetString("Assign", resourceCulture);
            }
        }
        
        public static string AssignAllChildNodes {
            get {
                return ResourceManager.GetString("AssignAllChildNodes", resourceCulture);
            }
        }
        
        public static string AssignedByHost {
            get {
                return ResourceManager.GetString("AssignedByHost", resourceCulture);
            }
        }
        
        public static string Author {
            get {
                return ResourceManager.GetString("Author", resourceCulture);
            }
        }
        
        public static string AuthorPrompt {
            get {
                return ResourceManager.GetString("AuthorPrompt", resourceCulture);
            }
        }
        
        public static string Auto {
            get {
                return ResourceManager.GetString("Auto", resourceCulture);
            }
        }
        
        public static string AutoDetectAlignedFields {
            get {
                return ResourceManager.GetString("AutoDetectAlignedFields", resourceCulture);
            }
        }
        
        public static string AutoDetectDateFormats {
            get {
                return ResourceManager.GetString("AutoDetectDateFormats", resourceCulture);
            }
        }
        
        public static string AutoDetectGridColumns {
            get {
                return ResourceManager.GetString("AutoDetectGridColumns", resourceCulture);
            }
        }
        
        public static string AutoDownloadLibraryList {
            get {
                return ResourceManager.GetString("AutoDownloadLibraryList", resourceCulture);
            }
        }
        
        public static string AutoFitColumnsTurnedOff {
            get {
                return ResourceManager.GetString("AutoFitColumnsTurnedOff", resourceCulture);
            }
        }
        
        public static string AutoFitGridColumns {
            get {
                return ResourceManager.GetString("AutoFitGridColumns", resourceCulture);
            }
        }
        
        public static string AutoHideOptionColumn {
            get {
                return ResourceManager.GetString("AutoHideOptionColumn", resourceCulture);
            }
        }
        
        public static string AutoHideVerticalScrollbar {
            get {
                return ResourceManager.GetString("AutoHideVerticalScrollbar", resourceCulture);
            }
        }
        
        public static string AutoLoadLastIniFile {
            get {
                return ResourceManager.GetString("AutoLoadLastIniFile", resourceCulture);
            }
        }
        
        public static string AutomaticallyIncrement {
            get {
                return ResourceManager.GetString("AutomaticallyIncrement", resourceCulture);
            }
        }
        
        public static string AutomaticallySignon {
            get {
                return ResourceManager.GetString("AutomaticallySignon", resourceCulture);
            }
        }
        
        public static string AutoSaveScreen {
            get {
                return ResourceManager.GetString("AutoSaveScreen", resourceCulture);
            }
        }
        
        public static string AutoSaving {
            get {
                return ResourceManager.GetString("AutoSaving", resourceCulture);
            }
        }
        
        public static string AutoTab {
            get {
                return ResourceManager.GetString("AutoTab", resourceCulture);
            }
        }
        
        public static string AverageTime {
            get {
                return ResourceManager.GetString("AverageTime", resourceCulture);
            }
        }
        
        public static string Background {
            get {
                return ResourceManager.GetString("Background", resourceCulture);
            }
        }
        
        public static string BackgroundColor {
            get {
                return ResourceManager.GetString("BackgroundColor", resourceCulture);
            }
        }
        
        public static string BackgroundDescription {
            get {
                return ResourceManager.GetString("BackgroundDescription", resourceCulture);
            }
        }
        
        public static string BackgroundProcess {
            get {
                return ResourceManager.GetString("BackgroundProcess", resourceCulture);
            }
        }
        
        public static string BatchFile {
            get {
                return ResourceManager.GetString("BatchFile", resourceCulture);
            }
        }
        
        public static string BatchFileName {
            get {
                return ResourceManager.GetString("BatchFileName", resourceCulture);
            }
        }
        
        public static string BitmapFileFilter {
            get {
                return ResourceManager.GetString("BitmapFileFilter", resourceCulture);
            }
        }
        
        public static string Border {
            get {
                return ResourceManager.GetString("Border", resourceCulture);
            }
        }
        
        public static string BorderMergeMessage {
            get {
                return ResourceManager.GetString("BorderMergeMessage", resourceCulture);
            }
        }
        
        public static string Borders {
            get {
                return ResourceManager.GetString("Borders", resourceCulture);
            }
        }
        
        public static string BordersDescription {
            get {
                return ResourceManager.GetString("BordersDescription", resourceCulture);
            }
        }
        
        public static string Bottom {
            get {
                return ResourceManager.GetString("Bottom", resourceCulture);
            }
        }
        
        public static string BrowseForFolder {
            get {
                return ResourceManager.GetString("BrowseForFolder", resourceCulture);
            }
        }
        
        public static string BrowseNewSolutionFolder {
            get {
                return ResourceManager.GetString("BrowseNewSolutionFolder", resourceCulture);
            }
        }
        
        public static string BrowserNotes {
            get {
                return ResourceManager.GetString("BrowserNotes", resourceCulture);
            }
        }
        
        public static string BrowseToolTip {
            get {
                return ResourceManager.GetString("BrowseToolTip", resourceCulture);
            }
        }
        
        public static string BrowsingRepository {
            get {
                return ResourceManager.GetString("BrowsingRepository", resourceCulture);
            }
        }
        
        public static string BrowsingSmartFrame {
            get {
                return ResourceManager.GetString("BrowsingSmartFrame", resourceCulture);
            }
        }
        
        public static string BuddyKey {
            get {
                return ResourceManager.GetString("BuddyKey", resourceCulture);
            }
        }
        
        public static string BuddyProperty {
            get {
                return ResourceManager.GetString("BuddyProperty", resourceCulture);
            }
        }
        
        public static string BuddyValue {
            get {
                return ResourceManager.GetString("BuddyValue", resourceCulture);
            }
        }
        
        public static string Build {
            get {
                return ResourceManager.GetString("Build", resourceCulture);
            }
        }
        
        public static string BuildCompleteMessage {
            get {
                return ResourceManager.GetString("BuildCompleteMessage", resourceCulture);
            }
        }
        
        public static string BuildFolder {
            get {
                return ResourceManager.GetString("BuildFolder", resourceCulture);
            }
        }
        
        public static string BuildFolderAlreadyInUse {
            get {
                return ResourceManager.GetString("BuildFolderAlreadyInUse", resourceCulture);
            }
        }
        
        public static string BuildFolderDescription {
            get {
                return ResourceManager.GetString("BuildFolderDescription", resourceCulture);
            }
        }
        
        public static string BuildFolderIsMandatory {
            get {
                return ResourceManager.GetString("BuildFolderIsMandatory", resourceCulture);
            }
        }
        
        public static string BuildFolderNote {
            get {
                return ResourceManager.GetString("BuildFolderNote", resourceCulture);
            }
        }
        
        public static string BuildInProgress {
            get {
                return ResourceManager.GetString("BuildInProgress", resourceCulture);
            }
        }
        
        public static string BuildProcessFailed {
            get {
                return ResourceManager.GetString("BuildProcessFailed", resourceCulture);
            }
        }
        
        public static string ButtonAppearance {
            get {
                return ResourceManager.GetString("ButtonAppearance", resourceCulture);
            }
        }
        
        public static string ByTimeMessage1 {
            get {
                return ResourceManager.GetString("ByTimeMessage1", resourceCulture);
            }
        }
        
        public static string ByTimeMessage2 {
            get {
                return ResourceManager.GetString("ByTimeMessage2", resourceCulture);
            }
        }
        
        public static string ByVisitsMessage1 {
            get {
                return ResourceManager.GetString("ByVisitsMessage1", resourceCulture);
            }
        }
        
        public static string ByVisitsMessage2 {
            get {
                return ResourceManager.GetString("ByVisitsMessage2", resourceCulture);
            }
        }
        
        public static string Calendar {
            get {
                return ResourceManager.GetString("Calendar", resourceCulture);
            }
        }
        
        public static string CallTechnicalSupport {
            get {
                return ResourceManager.GetString("CallTechnicalSupport", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CancelChanges {
            get {
                return ResourceManager.GetString("CancelChanges", resourceCulture);
            }
        }
        
        public static string CannotAssignAreaToolTip {
            get {
                return ResourceManager.GetString("CannotAssignAreaToolTip", resourceCulture);
            }
        }
        
        public static string CannotFindDependentPackage {
            get {
                return ResourceManager.GetString("CannotFindDependentPackage", resourceCulture);
            }
        }
        
        public static string CapsLockOn {
            get {
                return ResourceManager.GetString("CapsLockOn", resourceCulture);
            }
        }
        
        public static string CaptionTitles {
            get {
                return ResourceManager.GetString("CaptionTitles", resourceCulture);
            }
        }
        
        public static string CaptionTitlesDescription {
            get {
                return ResourceManager.GetString("CaptionTitlesDescription", resourceCulture);
            }
        }
        
        public static string CaseSensitive {
            get {
                return ResourceManager.GetString("CaseSensitive", resourceCulture);
            }
        }
        
        public static string CaseSensitivePasswords {
            get {
                return ResourceManager.GetString("CaseSensitivePasswords", resourceCulture);
            }
        }
        
        public static string Categories {
            get {
                return ResourceManager.GetString("Categories", resourceCulture);
            }
        }
        
        public static string Category {
            get {
                return ResourceManager.GetString("Category", resourceCulture);
            }
        }
        
        public static string CategoryDefault {
            get {
                return ResourceManager.GetString("CategoryDefault", resourceCulture);
            }
        }
        
        public static string CCSID {
            get {
                return ResourceManager.GetString("CCSID", resourceCulture);
            }
        }
        
        public static string CentralServer {
            get {
                return ResourceManager.GetString("CentralServer", resourceCulture);
            }
        }
        
        public static string Certificate {
            get {
                return ResourceManager.GetString("Certificate", resourceCulture);
            }
        }
        
        public static string CertificateNotValid {
            get {
                return ResourceManager.GetString("CertificateNotValid", resourceCulture);
            }
        }
        
        public static string CertificatePassword {
            get {
                return ResourceManager.GetString("CertificatePassword", resourceCulture);
            }
        }
        
        public static string CertificatePasswordDescription {
            get {
                return ResourceManager.GetString("CertificatePasswordDescription", resourceCulture);
            }
        }
        
        public static string Certificates {
            get {
                return ResourceManager.GetString("Certificates", resourceCulture);
            }
        }
        
        public static string ChangeScreenID {
            get {
                return ResourceManager.GetString("ChangeScreenID", resourceCulture);
            }
        }
        
        public static string ChangeScreenIDDescription {
            get {
                return ResourceManager.GetString("ChangeScreenIDDescription", resourceCulture);
            }
        }
        
        public static string CharacterBottomLeftToolTip {
            get {
                return ResourceManager.GetString("CharacterBottomLeftToolTip", resourceCulture);
            }
        }
        
        public static string CharacterBottomMiddleToolTip {
            get {
                return ResourceManager.GetString("CharacterBottomMiddleToolTip", resourceCulture);
            }
        }
        
        public static string CharacterBottomRightToolTip {
            get {
                return ResourceManager.GetString("CharacterBottomRightToolTip", resourceCulture);
            }
        }
        
        public static string CharacterMiddleLeftToolTip {
            get {
                return ResourceManager.GetString("CharacterMiddleLeftToolTip", resourceCulture);
            }
        }
        
        public static string CharacterMiddleRightToolTip {
            get {
                return ResourceManager.GetString("CharacterMiddleRightToolTip", resourceCulture);
            }
        }
        
        public static string Characters {
            get {
                return ResourceManager.GetString("Characters", resourceCulture);
            }
        }
        
        public static string CharactersDescription {
            get {
                return ResourceManager.GetString("CharactersDescription", resourceCulture);
            }
        }
        
        public static string CharacterTopLeftToolTip {
            get {
                return ResourceManager.GetString("CharacterTopLeftToolTip", resourceCulture);
            }
        }
        
        public static string CharacterTopMiddleToolTip {
            get {
                return ResourceManager.GetString("CharacterTopMiddleToolTip", resourceCulture);
            }
        }
        
        public static string CharacterTopRightToolTip {
            get {
                return ResourceManager.GetString("CharacterTopRightToolTip", resourceCulture);
            }
        }
        
        public static string CheckBox {
            get {
                return ResourceManager.GetString("CheckBox", resourceCulture);
            }
        }
        
        public static string Checked {
            get {
                return ResourceManager.GetString("Checked", resourceCulture);
            }
        }
        
        public static string CheckedChoice {
            get {
                return ResourceManager.GetString("CheckedChoice", resourceCulture);
            }
        }
        
        public static string CheckedValueColumn {
            get {
                return ResourceManager.GetString("CheckedValueColumn", resourceCulture);
            }
        }
        
        public static string CheckField {
            get {
                return ResourceManager.GetString("CheckField", resourceCulture);
            }
        }
        
        public static string CheckFieldOptions {
            get {
                return ResourceManager.GetString("CheckFieldOptions", resourceCulture);
            }
        }
        
        public static string CheckFields {
            get {
                return ResourceManager.GetString("CheckFields", resourceCulture);
            }
        }
        
        public static string CheckFieldsDescription {
            get {
                return ResourceManager.GetString("CheckFieldsDescription", resourceCulture);
            }
        }
        
        public static string CheckFileErrors {
            get {
                return ResourceManager.GetString("CheckFileErrors", resourceCulture);
            }
        }
        
        public static string CheckForUpdates {
            get {
                return ResourceManager.GetString("CheckForUpdates", resourceCulture);
            }
        }
        
        public static string Checking {
            get {
                return ResourceManager.GetString("Checking", resourceCulture);
            }
        }
        
        public static string CheckValueMergeMessage {
            get {
                return ResourceManager.GetString("CheckValueMergeMessage", resourceCulture);
            }
        }
        
        public static string Choices {
            get {
                return ResourceManager.GetString("Choices", resourceCulture);
            }
        }
        
        public static string ChoicesDescription {
            get {
                return ResourceManager.GetString("ChoicesDescription", resourceCulture);
            }
        }
        
        public static string ClassicSkin {
            get {
                return ResourceManager.GetString("ClassicSkin", resourceCulture);
            }
        }
        
        public static string ClassicSkinMessageIndicator {
            get {
                return ResourceManager.GetString("ClassicSkinMessageIndicator", resourceCulture);
            }
        }
        
        public static string ClassicSkinOnly {
            get {
                return ResourceManager.GetString("ClassicSkinOnly", resourceCulture);
            }
        }
        
        public static string ClassicSkinOnlyValue {
            get {
                return ResourceManager.GetString("ClassicSkinOnlyValue", resourceCulture);
            }
        }
        
        public static string ClearOutput {
            get {
                return ResourceManager.GetString("ClearOutput", resourceCulture);
            }
        }
        
        public static string ClickAndDragToReorder {
            get {
                return ResourceManager.GetString("ClickAndDragToReorder", resourceCulture);
            }
        }
        
        public static string ClickHere {
            get {
                return ResourceManager.GetString("ClickHere", resourceCulture);
            }
        }
        
        public static string ClickHereForErrors {
            get {
                return ResourceManager.GetString("ClickHereForErrors", resourceCulture);
            }
        }
        
        public static string ClickHereForMail {
            get {
                return ResourceManager.GetString("ClickHereForMail", resourceCulture);
            }
        }
        
        public static string ClientOnly {
            get {
                return ResourceManager.GetString("ClientOnly", resourceCulture);
            }
        }
        
        public static string ClientUpdate {
            get {
                return ResourceManager.GetString("ClientUpdate", resourceCulture);
            }
        }
        
        public static string ClientUpdateConfirmRestart {
            get {
                return ResourceManager.GetString("ClientUpdateConfirmRestart", resourceCulture);
            }
        }
        
        public static string ClientUpdateInstalled {
            get {
                return ResourceManager.GetString("ClientUpdateInstalled", resourceCulture);
            }
        }
        
        public static string ClientUpdateLocation {
            get {
                return ResourceManager.GetString("ClientUpdateLocation", resourceCulture);
            }
        }
        
        public static string ClientUpdateLocationDescription {
            get {
                return ResourceManager.GetString("ClientUpdateLocationDescription", resourceCulture);
            }
        }
        
        public static string ClientUpdateLocationHint {
            get {
                return ResourceManager.GetString("ClientUpdateLocationHint", resourceCulture);
            }
        }
        
        public static string ClientUpdateLocationIsMandatory {
            get {
                return ResourceManager.GetString("ClientUpdateLocationIsMandatory", resourceCulture);
            }
        }
        
        public static string ClientUpdateMode {
            get {
                return ResourceManager.GetString("ClientUpdateMode", resourceCulture);
            }
        }
        
        public static string ClientUpdateModeManual {
            get {
                return ResourceManager.GetString("ClientUpdateModeManual", resourceCulture);
            }
        }
        
        public static string ClientUpdateModePrompt {
            get {
                return ResourceManager.GetString("ClientUpdateModePrompt", resourceCulture);
            }
        }
        
        public static string ClientUpdateModeSilent {
            get {
                return ResourceManager.GetString("ClientUpdateModeSilent", resourceCulture);
            }
        }
        
        public static string ClientUpdateRestart {
            get {
                return ResourceManager.GetString("ClientUpdateRestart", resourceCulture);
            }
        }
        
        public static string ClipboardCopyFailed {
            get {
                return ResourceManager.GetString("ClipboardCopyFailed", resourceCulture);
            }
        }
        
        public static string ClipboardOperations {
            get {
                return ResourceManager.GetString("ClipboardOperations", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string CloseAreaToolTip {
            get {
                return ResourceManager.GetString("CloseAreaToolTip", resourceCulture);
            }
        }
        
        public static string ClosePopups {
            get {
                return ResourceManager.GetString("ClosePopups", resourceCulture);
            }
        }
        
        public static string CloseRuntime {
            get {
                return ResourceManager.GetString("CloseRuntime", resourceCulture);
            }
        }
        
        public static string CodeEditingDisabled {
            get {
                return ResourceManager.GetString("CodeEditingDisabled", resourceCulture);
            }
        }
        
        public static string CodePage899Support {
            get {
                return ResourceManager.GetString("CodePage899Support", resourceCulture);
            }
        }
        
        public static string Cold {
            get {
                return ResourceManager.GetString("Cold", resourceCulture);
            }
        }
        
        public static string CollapseAll {
            get {
                return ResourceManager.GetString("CollapseAll", resourceCulture);
            }
        }
        
        public static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }
        
        public static string ColorAutomatic {
            get {
                return ResourceManager.GetString("ColorAutomatic", resourceCulture);
            }
        }
        
        public static string ColorBlackAndWhite {
            get {
                return ResourceManager.GetString("ColorBlackAndWhite", resourceCulture);
            }
        }
        
        public static string ColorCombinations {
            get {
                return ResourceManager.GetString("ColorCombinations", resourceCulture);
            }
        }
        
        public static string ColorGrayscale {
            get {
                return ResourceManager.GetString("ColorGrayscale", resourceCulture);
            }
        }
        
        public static string Colors {
            get {
                return ResourceManager.GetString("Colors", resourceCulture);
            }
        }
        
        public static string ColorSettings {
            get {
                return ResourceManager.GetString("ColorSettings", resourceCulture);
            }
        }
        
        public static string ColorWatermark {
            get {
                return ResourceManager.GetString("ColorWatermark", resourceCulture);
            }
        }
        
        public static string ColumnCollectionEditor {
            get {
                return ResourceManager.GetString("ColumnCollectionEditor", resourceCulture);
            }
        }
        
        public static string ColumnPropertiesOnlyForShowColumnOnly {
            get {
                return ResourceManager.GetString("ColumnPropertiesOnlyForShowColumnOnly", resourceCulture);
            }
        }
        
        public static string ColumnRange {
            get {
                return ResourceManager.GetString("ColumnRange", resourceCulture);
            }
        }
        
        public static string Combined {
            get {
                return ResourceManager.GetString("Combined", resourceCulture);
            }
        }
        
        public static string ComboBox {
            get {
                return ResourceManager.GetString("ComboBox", resourceCulture);
            }
        }
        
        public static string ComboBoxAutoComplete {
            get {
                return ResourceManager.GetString("ComboBoxAutoComplete", resourceCulture);
            }
        }
        
        public static string ComboFields {
            get {
                return ResourceManager.GetString("ComboFields", resourceCulture);
            }
        }
        
        public static string ComboFieldsDescription {
            get {
                return ResourceManager.GetString("ComboFieldsDescription", resourceCulture);
            }
        }
        
        public static string CommandButton {
            get {
                return ResourceManager.GetString("CommandButton", resourceCulture);
            }
        }
        
        public static string CommandEntryAutoEnter {
            get {
                return ResourceManager.GetString("CommandEntryAutoEnter", resourceCulture);
            }
        }
        
        public static string CommandErrorDialog {
            get {
                return ResourceManager.GetString("CommandErrorDialog", resourceCulture);
            }
        }
        
        public static string CommandErrorDialogDetails {
            get {
                return ResourceManager.GetString("CommandErrorDialogDetails", resourceCulture);
            }
        }
        
        public static string CommandErrorDialogErrorFormatString {
            get {
                return ResourceManager.GetString("CommandErrorDialogErrorFormatString", resourceCulture);
            }
        }
        
        public static string CommandLine {
            get {
                return ResourceManager.GetString("CommandLine", resourceCulture);
            }
        }
        
        public static string CommandLines {
            get {
                return ResourceManager.GetString("CommandLines", resourceCulture);
            }
        }
        
        public static string Commands {
            get {
                return ResourceManager.GetString("Commands", resourceCulture);
            }
        }
        
        public static string CommandsDescription {
            get {
                return ResourceManager.GetString("CommandsDescription", resourceCulture);
            }
        }
        
        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        public static string Comments {
            get {
                return ResourceManager.GetString("Comments", resourceCulture);
            }
        }
        
        public static string CommentsPrompt {
            get {
                return ResourceManager.GetString("CommentsPrompt", resourceCulture);
            }
        }
        
        public static string CommitDescription {
            get {
                return ResourceManager.GetString("CommitDescription", resourceCulture);
            }
        }
        
        public static string CommitDialog {
            get {
                return ResourceManager.GetString("CommitDialog", resourceCulture);
            }
        }
    }
}
