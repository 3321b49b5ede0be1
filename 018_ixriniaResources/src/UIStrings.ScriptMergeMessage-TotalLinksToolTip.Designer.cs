namespace ixrinia.Resources {
    public partial class UIStrings {

        public static string ScriptMergeMessage {
            get {
                return ResourceManager.GetString("ScriptMergeMessage", resourceCulture);
            }
        }

        public static string ScriptPrefix {
            get {
                return ResourceManager.GetString("ScriptPrefix", resourceCulture);
            }
        }

        public static string Scripts {
            get {
                return ResourceManager.GetString("Scripts", resourceCulture);
            }
        }
        
        public static string ScriptsDescription {
            get {
                return ResourceManager.GetString("ScriptsDescription", resourceCulture);
            }
        }

        public static string ScrollBar {
            get {
                return ResourceManager.GetString("ScrollBar", resourceCulture);
            }
        }

        public static string SCSPrinting {
            get {
                return ResourceManager.GetString("SCSPrinting", resourceCulture);
            }
        }

        public static string SCSPrintingDescription {
            get {
                return ResourceManager.GetString("SCSPrintingDescription", resourceCulture);
            }
        }

        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }

        public static string SearchAll {
            get {
                return ResourceManager.GetString("SearchAll", resourceCulture);
            }
        }

        public static string SearchEfficiency {
            get {
                return ResourceManager.GetString("SearchEfficiency", resourceCulture);
            }
        }

        public static string SearchFor {
            get {
                return ResourceManager.GetString("SearchFor", resourceCulture);
            }
        }

        public static string SearchForms {
            get {
                return ResourceManager.GetString("SearchForms", resourceCulture);
            }
        }

        public static string SearchRunnables {
            get {
                return ResourceManager.GetString("SearchRunnables", resourceCulture);
            }
        }

        public static string SearchString {
            get {
                return ResourceManager.GetString("SearchString", resourceCulture);
            }
        }

        public static string SearchTextNotFound {
            get {
                return ResourceManager.GetString("SearchTextNotFound", resourceCulture);
            }
        }

        public static string Secondary {
            get {
                return ResourceManager.GetString("Secondary", resourceCulture);
            }
        }

        public static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }

        public static string Secure {
            get {
                return ResourceManager.GetString("Secure", resourceCulture);
            }
        }

        public static string SecureConnection {
            get {
                return ResourceManager.GetString("SecureConnection", resourceCulture);
            }
        }

        public static string Security {
            get {
                return ResourceManager.GetString("Security", resourceCulture);
            }
        }

        public static string SecurityAlert {
            get {
                return ResourceManager.GetString("SecurityAlert", resourceCulture);
            }
        }

        public static string SecurityAlertDescription {
            get {
                return ResourceManager.GetString("SecurityAlertDescription", resourceCulture);
            }
        }

        public static string SecurityDescription {
            get {
                return ResourceManager.GetString("SecurityDescription", resourceCulture);
            }
        }

        public static string SecurityWarning {
            get {
                return ResourceManager.GetString("SecurityWarning", resourceCulture);
            }
        }

        public static string SecurityWarningHelp {
            get {
                return ResourceManager.GetString("SecurityWarningHelp", resourceCulture);
            }
        }

        public static string SeeLogFile {
            get {
                return ResourceManager.GetString("SeeLogFile", resourceCulture);
            }
        }

        public static string SelectAColor {
            get {
                return ResourceManager.GetString("SelectAColor", resourceCulture);
            }
        }

        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }

        public static string SelectConnection {
            get {
                return ResourceManager.GetString("SelectConnection", resourceCulture);
            }
        }

        public static string SelectConnectionDescription {
            get {
                return ResourceManager.GetString("SelectConnectionDescription", resourceCulture);
            }
        }

        public static string SelectConnectionPageSelectConnection {
            get {
                return ResourceManager.GetString("SelectConnectionPageSelectConnection", resourceCulture);
            }
        }

        public static string SelectConnectionPageSummary {
            get {
                return ResourceManager.GetString("SelectConnectionPageSummary", resourceCulture);
            }
        }

        public static string SelectDatabase {
            get {
                return ResourceManager.GetString("SelectDatabase", resourceCulture);
            }
        }

        public static string SelectDeployedFileInstructions {
            get {
                return ResourceManager.GetString("SelectDeployedFileInstructions", resourceCulture);
            }
        }

        public static string SelectDeployedFileTitle {
            get {
                return ResourceManager.GetString("SelectDeployedFileTitle", resourceCulture);
            }
        }

        public static string SelectDeployedIconTitle {
            get {
                return ResourceManager.GetString("SelectDeployedIconTitle", resourceCulture);
            }
        }

        public static string SelectFileTitle {
            get {
                return ResourceManager.GetString("SelectFileTitle", resourceCulture);
            }
        }

        public static string SelectFileToolTip {
            get {
                return ResourceManager.GetString("SelectFileToolTip", resourceCulture);
            }
        }

        public static string SelectHostDatabaseDescription {
            get {
                return ResourceManager.GetString("SelectHostDatabaseDescription", resourceCulture);
            }
        }

        public static string SelectHostLicenseCountPageCount {
            get {
                return ResourceManager.GetString("SelectHostLicenseCountPageCount", resourceCulture);
            }
        }

        public static string SelectHostLicenseCountPageDescription {
            get {
                return ResourceManager.GetString("SelectHostLicenseCountPageDescription", resourceCulture);
            }
        }

        public static string SelectHostLicenseCountPageExpiry {
            get {
                return ResourceManager.GetString("SelectHostLicenseCountPageExpiry", resourceCulture);
            }
        }

        public static string SelectHostLicenseCountPageKey {
            get {
                return ResourceManager.GetString("SelectHostLicenseCountPageKey", resourceCulture);
            }
        }

        public static string SelectLicense {
            get {
                return ResourceManager.GetString("SelectLicense", resourceCulture);
            }
        }

        public static string SelectMacroToStart {
            get {
                return ResourceManager.GetString("SelectMacroToStart", resourceCulture);
            }
        }

        public static string SelectNone {
            get {
                return ResourceManager.GetString("SelectNone", resourceCulture);
            }
        }

        public static string SelectOptionsPageChoose {
            get {
                return ResourceManager.GetString("SelectOptionsPageChoose", resourceCulture);
            }
        }

        public static string SelectOptionsPageConfigureHostLicensing {
            get {
                return ResourceManager.GetString("SelectOptionsPageConfigureHostLicensing", resourceCulture);
            }
        }

        public static string SelectOptionsPageRequestHostLicense {
            get {
                return ResourceManager.GetString("SelectOptionsPageRequestHostLicense", resourceCulture);
            }
        }

        public static string SelectOptionsPageRequestLocalLicense {
            get {
                return ResourceManager.GetString("SelectOptionsPageRequestLocalLicense", resourceCulture);
            }
        }

        public static string SelectOptionsPageSummary {
            get {
                return ResourceManager.GetString("SelectOptionsPageSummary", resourceCulture);
            }
        }

        public static string SelectorBarAddedForms {
            get {
                return ResourceManager.GetString("SelectorBarAddedForms", resourceCulture);
            }
        }

        public static string SelectorBarAppGraph {
            get {
                return ResourceManager.GetString("SelectorBarAppGraph", resourceCulture);
            }
        }

        public static string SelectorBarBorders {
            get {
                return ResourceManager.GetString("SelectorBarBorders", resourceCulture);
            }
        }

        public static string SelectorBarCheckFields {
            get {
                return ResourceManager.GetString("SelectorBarCheckFields", resourceCulture);
            }
        }

        public static string SelectorBarColors {
            get {
                return ResourceManager.GetString("SelectorBarColors", resourceCulture);
            }
        }

        public static string SelectorBarComboFields {
            get {
                return ResourceManager.GetString("SelectorBarComboFields", resourceCulture);
            }
        }

        public static string SelectorBarCommands {
            get {
                return ResourceManager.GetString("SelectorBarCommands", resourceCulture);
            }
        }

        public static string SelectorBarConnections {
            get {
                return ResourceManager.GetString("SelectorBarConnections", resourceCulture);
            }
        }

        public static string SelectorBarContactUs {
            get {
                return ResourceManager.GetString("SelectorBarContactUs", resourceCulture);
            }
        }

        public static string SelectorBarDisplay {
            get {
                return ResourceManager.GetString("SelectorBarDisplay", resourceCulture);
            }
        }

        public static string SelectorBarFeedback {
            get {
                return ResourceManager.GetString("SelectorBarFeedback", resourceCulture);
            }
        }

        public static string SelectorBarFilters {
            get {
                return ResourceManager.GetString("SelectorBarFilters", resourceCulture);
            }
        }

        public static string SelectorBarForms {
            get {
                return ResourceManager.GetString("SelectorBarForms", resourceCulture);
            }
        }

        public static string SelectorBarGeneralRules {
            get {
                return ResourceManager.GetString("SelectorBarGeneralRules", resourceCulture);
            }
        }

        public static string SelectorBarGeneralSettings {
            get {
                return ResourceManager.GetString("SelectorBarGeneralSettings", resourceCulture);
            }
        }

        public static string SelectorBarHostForms {
            get {
                return ResourceManager.GetString("SelectorBarHostForms", resourceCulture);
            }
        }

        public static string SelectorBarKeyboard {
            get {
                return ResourceManager.GetString("SelectorBarKeyboard", resourceCulture);
            }
        }

        public static string SelectorBarLogic {
            get {
                return ResourceManager.GetString("SelectorBarLogic", resourceCulture);
            }
        }

        public static string SelectorBarMacros {
            get {
                return ResourceManager.GetString("SelectorBarMacros", resourceCulture);
            }
        }

        public static string SelectorBarMasterForms {
            get {
                return ResourceManager.GetString("SelectorBarMasterForms", resourceCulture);
            }
        }

        public static string SelectorBarPinToList {
            get {
                return ResourceManager.GetString("SelectorBarPinToList", resourceCulture);
            }
        }

        public static string SelectorBarPreferences {
            get {
                return ResourceManager.GetString("SelectorBarPreferences", resourceCulture);
            }
        }

        public static string SelectorBarPromptButtons {
            get {
                return ResourceManager.GetString("SelectorBarPromptButtons", resourceCulture);
            }
        }

        public static string SelectorBarRecentForms {
            get {
                return ResourceManager.GetString("SelectorBarRecentForms", resourceCulture);
            }
        }

        public static string SelectorBarRecentLogic {
            get {
                return ResourceManager.GetString("SelectorBarRecentLogic", resourceCulture);
            }
        }

        public static string SelectorBarRemoveFromList {
            get {
                return ResourceManager.GetString("SelectorBarRemoveFromList", resourceCulture);
            }
        }

        public static string SelectorBarRules {
            get {
                return ResourceManager.GetString("SelectorBarRules", resourceCulture);
            }
        }

        public static string SelectorBarScripts {
            get {
                return ResourceManager.GetString("SelectorBarScripts", resourceCulture);
            }
        }

        public static string SelectorBarSettings {
            get {
                return ResourceManager.GetString("SelectorBarSettings", resourceCulture);
            }
        }

        public static string SelectorBarSubfiles {
            get {
                return ResourceManager.GetString("SelectorBarSubfiles", resourceCulture);
            }
        }

        public static string SelectorBarSupport {
            get {
                return ResourceManager.GetString("SelectorBarSupport", resourceCulture);
            }
        }

        public static string SelectorBarTransactions {
            get {
                return ResourceManager.GetString("SelectorBarTransactions", resourceCulture);
            }
        }

        public static string SelectorBarUnpinFromList {
            get {
                return ResourceManager.GetString("SelectorBarUnpinFromList", resourceCulture);
            }
        }

        public static string SelectorBarWebServices {
            get {
                return ResourceManager.GetString("SelectorBarWebServices", resourceCulture);
            }
        }

        public static string SelectOverride {
            get {
                return ResourceManager.GetString("SelectOverride", resourceCulture);
            }
        }

        public static string SelectSettingsFile {
            get {
                return ResourceManager.GetString("SelectSettingsFile", resourceCulture);
            }
        }

        public static string SendButton {
            get {
                return ResourceManager.GetString("SendButton", resourceCulture);
            }
        }

        public static string SendScreenCapture {
            get {
                return ResourceManager.GetString("SendScreenCapture", resourceCulture);
            }
        }

        public static string SendUserDetails {
            get {
                return ResourceManager.GetString("SendUserDetails", resourceCulture);
            }
        }

        public static string SendWithNoComment {
            get {
                return ResourceManager.GetString("SendWithNoComment", resourceCulture);
            }
        }

        public static string SerialNumber {
            get {
                return ResourceManager.GetString("SerialNumber", resourceCulture);
            }
        }

        public static string ServerOnly {
            get {
                return ResourceManager.GetString("ServerOnly", resourceCulture);
            }
        }

        public static string SessionNamePlaceholderText {
            get {
                return ResourceManager.GetString("SessionNamePlaceholderText", resourceCulture);
            }
        }

        public static string SessionPrefix {
            get {
                return ResourceManager.GetString("SessionPrefix", resourceCulture);
            }
        }

        public static string SessionStartupConnection {
            get {
                return ResourceManager.GetString("SessionStartupConnection", resourceCulture);
            }
        }

        public static string SessionStartupDefault {
            get {
                return ResourceManager.GetString("SessionStartupDefault", resourceCulture);
            }
        }

        public static string SessionStartupFile {
            get {
                return ResourceManager.GetString("SessionStartupFile", resourceCulture);
            }
        }

        public static string SessionStartupForm {
            get {
                return ResourceManager.GetString("SessionStartupForm", resourceCulture);
            }
        }

        public static string SessionStartupLogic {
            get {
                return ResourceManager.GetString("SessionStartupLogic", resourceCulture);
            }
        }

        public static string SessionType {
            get {
                return ResourceManager.GetString("SessionType", resourceCulture);
            }
        }

        public static string SettingsLabel {
            get {
                return ResourceManager.GetString("SettingsLabel", resourceCulture);
            }
        }

        public static string SetTooltip {
            get {
                return ResourceManager.GetString("SetTooltip", resourceCulture);
            }
        }

        public static string SetVariableNameConflict {
            get {
                return ResourceManager.GetString("SetVariableNameConflict", resourceCulture);
            }
        }

        public static string SetVariableNameRequired {
            get {
                return ResourceManager.GetString("SetVariableNameRequired", resourceCulture);
            }
        }

        public static string SetVariableNameStartCharInvalid {
            get {
                return ResourceManager.GetString("SetVariableNameStartCharInvalid", resourceCulture);
            }
        }

        public static string SetVariableTitle {
            get {
                return ResourceManager.GetString("SetVariableTitle", resourceCulture);
            }
        }

        public static string SetVariableValueInvalid {
            get {
                return ResourceManager.GetString("SetVariableValueInvalid", resourceCulture);
            }
        }

        public static string SharedRepository {
            get {
                return ResourceManager.GetString("SharedRepository", resourceCulture);
            }
        }

        public static string Shortcut {
            get {
                return ResourceManager.GetString("Shortcut", resourceCulture);
            }
        }

        public static string ShortcutIcon {
            get {
                return ResourceManager.GetString("ShortcutIcon", resourceCulture);
            }
        }

        public static string Shortcuts {
            get {
                return ResourceManager.GetString("Shortcuts", resourceCulture);
            }
        }

        public static string ShortcutTextIsAlreadyInUse {
            get {
                return ResourceManager.GetString("ShortcutTextIsAlreadyInUse", resourceCulture);
            }
        }

        public static string ShortcutTextIsMandatory {
            get {
                return ResourceManager.GetString("ShortcutTextIsMandatory", resourceCulture);
            }
        }

        public static string ShowAtStartup {
            get {
                return ResourceManager.GetString("ShowAtStartup", resourceCulture);
            }
        }

        public static string ShowDetails {
            get {
                return ResourceManager.GetString("ShowDetails", resourceCulture);
            }
        }

        public static string ShowFieldChoices {
            get {
                return ResourceManager.GetString("ShowFieldChoices", resourceCulture);
            }
        }

        public static string ShowFieldMarkers {
            get {
                return ResourceManager.GetString("ShowFieldMarkers", resourceCulture);
            }
        }

        public static string ShowGridOptions {
            get {
                return ResourceManager.GetString("ShowGridOptions", resourceCulture);
            }
        }

        public static string ShowInFolder {
            get {
                return ResourceManager.GetString("ShowInFolder", resourceCulture);
            }
        }

        public static string ShowInMenuFor {
            get {
                return ResourceManager.GetString("ShowInMenuFor", resourceCulture);
            }
        }

        public static string ShowLess {
            get {
                return ResourceManager.GetString("ShowLess", resourceCulture);
            }
        }

        public static string ShowMore {
            get {
                return ResourceManager.GetString("ShowMore", resourceCulture);
            }
        }

        public static string ShowOutputBorders {
            get {
                return ResourceManager.GetString("ShowOutputBorders", resourceCulture);
            }
        }

        public static string ShowOutputWhenStartingSolution {
            get {
                return ResourceManager.GetString("ShowOutputWhenStartingSolution", resourceCulture);
            }
        }

        public static string ShowPageAtStartup {
            get {
                return ResourceManager.GetString("ShowPageAtStartup", resourceCulture);
            }
        }

        public static string ShowScreenInfo {
            get {
                return ResourceManager.GetString("ShowScreenInfo", resourceCulture);
            }
        }

        public static string ShowScreenTitle {
            get {
                return ResourceManager.GetString("ShowScreenTitle", resourceCulture);
            }
        }

        public static string ShowStartPage {
            get {
                return ResourceManager.GetString("ShowStartPage", resourceCulture);
            }
        }

        public static string SignatureAlgorithm {
            get {
                return ResourceManager.GetString("SignatureAlgorithm", resourceCulture);
            }
        }

        public static string Signing {
            get {
                return ResourceManager.GetString("Signing", resourceCulture);
            }
        }

        public static string Signon {
            get {
                return ResourceManager.GetString("Signon", resourceCulture);
            }
        }

        public static string SignonDescription {
            get {
                return ResourceManager.GetString("SignonDescription", resourceCulture);
            }
        }

        public static string SignonServer {
            get {
                return ResourceManager.GetString("SignonServer", resourceCulture);
            }
        }

        public static string SimpleLeft {
            get {
                return ResourceManager.GetString("SimpleLeft", resourceCulture);
            }
        }

        public static string Size {
            get {
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }

        public static string SizeClip {
            get {
                return ResourceManager.GetString("SizeClip", resourceCulture);
            }
        }

        public static string SizeStretch {
            get {
                return ResourceManager.GetString("SizeStretch", resourceCulture);
            }
        }

        public static string SizeTile {
            get {
                return ResourceManager.GetString("SizeTile", resourceCulture);
            }
        }

        public static string SizeZoom {
            get {
                return ResourceManager.GetString("SizeZoom", resourceCulture);
            }
        }

        public static string Skin {
            get {
                return ResourceManager.GetString("Skin", resourceCulture);
            }
        }

        public static string SkinTheme {
            get {
                return ResourceManager.GetString("SkinTheme", resourceCulture);
            }
        }

        public static string Skip {
            get {
                return ResourceManager.GetString("Skip", resourceCulture);
            }
        }

        public static string SkipPaddingFields {
            get {
                return ResourceManager.GetString("SkipPaddingFields", resourceCulture);
            }
        }

        public static string SkipThisVersion {
            get {
                return ResourceManager.GetString("SkipThisVersion", resourceCulture);
            }
        }

        public static string SmartChoiceFiltering {
            get {
                return ResourceManager.GetString("SmartChoiceFiltering", resourceCulture);
            }
        }

        public static string Smartclient {
            get {
                return ResourceManager.GetString("Smartclient", resourceCulture);
            }
        }

        public static string SmartClients {
            get {
                return ResourceManager.GetString("SmartClients", resourceCulture);
            }
        }

        public static string SmartclientUsers {
            get {
                return ResourceManager.GetString("SmartclientUsers", resourceCulture);
            }
        }

        public static string SmartControls {
            get {
                return ResourceManager.GetString("SmartControls", resourceCulture);
            }
        }

        public static string SmartFrame {
            get {
                return ResourceManager.GetString("SmartFrame", resourceCulture);
            }
        }

        public static string SmartframeNotInPackage {
            get {
                return ResourceManager.GetString("SmartframeNotInPackage", resourceCulture);
            }
        }

        public static string SmartframeTemplate {
            get {
                return ResourceManager.GetString("SmartframeTemplate", resourceCulture);
            }
        }

        public static string SmartFrameURL {
            get {
                return ResourceManager.GetString("SmartFrameURL", resourceCulture);
            }
        }

        public static string SmartframeUrlIsMandatory {
            get {
                return ResourceManager.GetString("SmartframeUrlIsMandatory", resourceCulture);
            }
        }

        public static string SmartNav {
            get {
                return ResourceManager.GetString("SmartNav", resourceCulture);
            }
        }

        public static string SolutionComponentsAlreadyExists {
            get {
                return ResourceManager.GetString("SolutionComponentsAlreadyExists", resourceCulture);
            }
        }

        public static string Sounds {
            get {
                return ResourceManager.GetString("Sounds", resourceCulture);
            }
        }

        public static string Source {
            get {
                return ResourceManager.GetString("Source", resourceCulture);
            }
        }

        public static string SourceFile {
            get {
                return ResourceManager.GetString("SourceFile", resourceCulture);
            }
        }

        public static string SourceLibrary {
            get {
                return ResourceManager.GetString("SourceLibrary", resourceCulture);
            }
        }

        public static string SourcePrefix {
            get {
                return ResourceManager.GetString("SourcePrefix", resourceCulture);
            }
        }

        public static string SpecifyCredentials {
            get {
                return ResourceManager.GetString("SpecifyCredentials", resourceCulture);
            }
        }

        public static string SpecifySolutionName {
            get {
                return ResourceManager.GetString("SpecifySolutionName", resourceCulture);
            }
        }

        public static string SplashScreen {
            get {
                return ResourceManager.GetString("SplashScreen", resourceCulture);
            }
        }

        public static string SQL {
            get {
                return ResourceManager.GetString("SQL", resourceCulture);
            }
        }

        public static string SQLBuilderTitle {
            get {
                return ResourceManager.GetString("SQLBuilderTitle", resourceCulture);
            }
        }

        public static string SquirrelBuildMessage {
            get {
                return ResourceManager.GetString("SquirrelBuildMessage", resourceCulture);
            }
        }

        public static string Stage {
            get {
                return ResourceManager.GetString("Stage", resourceCulture);
            }
        }

        public static string Standard {
            get {
                return ResourceManager.GetString("Standard", resourceCulture);
            }
        }

        public static string StandardConnection {
            get {
                return ResourceManager.GetString("StandardConnection", resourceCulture);
            }
        }

        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }

        public static string Start3270DisplaySession {
            get {
                return ResourceManager.GetString("Start3270DisplaySession", resourceCulture);
            }
        }

        public static string Start5250DisplaySession {
            get {
                return ResourceManager.GetString("Start5250DisplaySession", resourceCulture);
            }
        }

        public static string Start5250PrinterSession {
            get {
                return ResourceManager.GetString("Start5250PrinterSession", resourceCulture);
            }
        }

        public static string StartColumn {
            get {
                return ResourceManager.GetString("StartColumn", resourceCulture);
            }
        }

        public static string StartFileTransferSession {
            get {
                return ResourceManager.GetString("StartFileTransferSession", resourceCulture);
            }
        }

        public static string StartFolder {
            get {
                return ResourceManager.GetString("StartFolder", resourceCulture);
            }
        }

        public static string StartMacroTitle {
            get {
                return ResourceManager.GetString("StartMacroTitle", resourceCulture);
            }
        }

        public static string StartPageTitle {
            get {
                return ResourceManager.GetString("StartPageTitle", resourceCulture);
            }
        }

        public static string StartRow {
            get {
                return ResourceManager.GetString("StartRow", resourceCulture);
            }
        }

        public static string StartScreen {
            get {
                return ResourceManager.GetString("StartScreen", resourceCulture);
            }
        }

        public static string Startup {
            get {
                return ResourceManager.GetString("Startup", resourceCulture);
            }
        }

        public static string StartupConnection {
            get {
                return ResourceManager.GetString("StartupConnection", resourceCulture);
            }
        }

        public static string StartupError {
            get {
                return ResourceManager.GetString("StartupError", resourceCulture);
            }
        }

        public static string StartupMacroScript {
            get {
                return ResourceManager.GetString("StartupMacroScript", resourceCulture);
            }
        }

        public static string StartupSolution {
            get {
                return ResourceManager.GetString("StartupSolution", resourceCulture);
            }
        }

        public static string StartupSolutionNotInPackage {
            get {
                return ResourceManager.GetString("StartupSolutionNotInPackage", resourceCulture);
            }
        }

        public static string StepCompleted {
            get {
                return ResourceManager.GetString("StepCompleted", resourceCulture);
            }
        }

        public static string StepError {
            get {
                return ResourceManager.GetString("StepError", resourceCulture);
            }
        }

        public static string StepInProgress {
            get {
                return ResourceManager.GetString("StepInProgress", resourceCulture);
            }
        }

        public static string StepSkipped {
            get {
                return ResourceManager.GetString("StepSkipped", resourceCulture);
            }
        }

        public static string StopAutoSave {
            get {
                return ResourceManager.GetString("StopAutoSave", resourceCulture);
            }
        }

        public static string Stretch {
            get {
                return ResourceManager.GetString("Stretch", resourceCulture);
            }
        }

        public static string SubfileMarker {
            get {
                return ResourceManager.GetString("SubfileMarker", resourceCulture);
            }
        }

        public static string SubfileOptions {
            get {
                return ResourceManager.GetString("SubfileOptions", resourceCulture);
            }
        }

        public static string Subfiles {
            get {
                return ResourceManager.GetString("Subfiles", resourceCulture);
            }
        }

        public static string SubfilesDescription {
            get {
                return ResourceManager.GetString("SubfilesDescription", resourceCulture);
            }
        }

        public static string Subject {
            get {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }

        public static string SubMarkerMergeMessage {
            get {
                return ResourceManager.GetString("SubMarkerMergeMessage", resourceCulture);
            }
        }

        public static string Submit {
            get {
                return ResourceManager.GetString("Submit", resourceCulture);
            }
        }

        public static string Summary {
            get {
                return ResourceManager.GetString("Summary", resourceCulture);
            }
        }

        public static string SupportDescription {
            get {
                return ResourceManager.GetString("SupportDescription", resourceCulture);
            }
        }

        public static string SupportPortal {
            get {
                return ResourceManager.GetString("SupportPortal", resourceCulture);
            }
        }

        public static string SupportTitle {
            get {
                return ResourceManager.GetString("SupportTitle", resourceCulture);
            }
        }

        public static string SvgFilesFilter {
            get {
                return ResourceManager.GetString("SvgFilesFilter", resourceCulture);
            }
        }

        public static string SwitchLayoutButton {
            get {
                return ResourceManager.GetString("SwitchLayoutButton", resourceCulture);
            }
        }

        public static string SystemInfoDescription {
            get {
                return ResourceManager.GetString("SystemInfoDescription", resourceCulture);
            }
        }

        public static string SystemInfoTitle {
            get {
                return ResourceManager.GetString("SystemInfoTitle", resourceCulture);
            }
        }

        public static string TabControl {
            get {
                return ResourceManager.GetString("TabControl", resourceCulture);
            }
        }

        public static string TabOrder {
            get {
                return ResourceManager.GetString("TabOrder", resourceCulture);
            }
        }

        public static string TargetPlatform {
            get {
                return ResourceManager.GetString("TargetPlatform", resourceCulture);
            }
        }

        public static string TargetSkin {
            get {
                return ResourceManager.GetString("TargetSkin", resourceCulture);
            }
        }

        public static string TCPIP {
            get {
                return ResourceManager.GetString("TCPIP", resourceCulture);
            }
        }

        public static string TCPIPDescription {
            get {
                return ResourceManager.GetString("TCPIPDescription", resourceCulture);
            }
        }

        public static string TelnetServer {
            get {
                return ResourceManager.GetString("TelnetServer", resourceCulture);
            }
        }

        public static string TempDirMissingSidFile {
            get {
                return ResourceManager.GetString("TempDirMissingSidFile", resourceCulture);
            }
        }

        public static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }

        public static string TextBox {
            get {
                return ResourceManager.GetString("TextBox", resourceCulture);
            }
        }

        public static string TextCanOccur {
            get {
                return ResourceManager.GetString("TextCanOccur", resourceCulture);
            }
        }

        public static string TextFile {
            get {
                return ResourceManager.GetString("TextFile", resourceCulture);
            }
        }

        public static string TextFileFilter {
            get {
                return ResourceManager.GetString("TextFileFilter", resourceCulture);
            }
        }

        public static string ThankYouForYourFeedback {
            get {
                return ResourceManager.GetString("ThankYouForYourFeedback", resourceCulture);
            }
        }

        public static string TheFileDoesNotExist {
            get {
                return ResourceManager.GetString("TheFileDoesNotExist", resourceCulture);
            }
        }

        public static string TheFollowingFilesCreated {
            get {
                return ResourceManager.GetString("TheFollowingFilesCreated", resourceCulture);
            }
        }

        public static string Theme {
            get {
                return ResourceManager.GetString("Theme", resourceCulture);
            }
        }

        public static string ThemedColor {
            get {
                return ResourceManager.GetString("ThemedColor", resourceCulture);
            }
        }

        public static string ThinClients {
            get {
                return ResourceManager.GetString("ThinClients", resourceCulture);
            }
        }

        public static string Tile {
            get {
                return ResourceManager.GetString("Tile", resourceCulture);
            }
        }

        public static string TileBottom {
            get {
                return ResourceManager.GetString("TileBottom", resourceCulture);
            }
        }

        public static string TileLeft {
            get {
                return ResourceManager.GetString("TileLeft", resourceCulture);
            }
        }

        public static string TileLeftAndBottom {
            get {
                return ResourceManager.GetString("TileLeftAndBottom", resourceCulture);
            }
        }

        public static string TileLeftAndRight {
            get {
                return ResourceManager.GetString("TileLeftAndRight", resourceCulture);
            }
        }

        public static string TileLeftAndTop {
            get {
                return ResourceManager.GetString("TileLeftAndTop", resourceCulture);
            }
        }

        public static string TileRight {
            get {
                return ResourceManager.GetString("TileRight", resourceCulture);
            }
        }

        public static string TileRightAndBottom {
            get {
                return ResourceManager.GetString("TileRightAndBottom", resourceCulture);
            }
        }

        public static string TileRightAndTop {
            get {
                return ResourceManager.GetString("TileRightAndTop", resourceCulture);
            }
        }

        public static string TileTexture {
            get {
                return ResourceManager.GetString("TileTexture", resourceCulture);
            }
        }

        public static string TileTop {
            get {
                return ResourceManager.GetString("TileTop", resourceCulture);
            }
        }

        public static string TileTopAndBottom {
            get {
                return ResourceManager.GetString("TileTopAndBottom", resourceCulture);
            }
        }

        public static string TimeSpent {
            get {
                return ResourceManager.GetString("TimeSpent", resourceCulture);
            }
        }

        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        public static string Top {
            get {
                return ResourceManager.GetString("Top", resourceCulture);
            }
        }

        public static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }

        public static string TotalLinksToolTip {
            get {
                return ResourceManager.GetString("TotalLinksToolTip", resourceCulture);
            }
        }
    }
}
