#pragma warning disable 1591

namespace ixrinia.Resources {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class UIStrings {
        
        public static string ErrorSavingFile {
            get {
                return ResourceManager.GetString("ErrorSavingFile", resourceCulture);
            }
        }
        
        public static string EventError {
            get {
                return ResourceManager.GetString("EventError", resourceCulture);
            }
        }
        
        public static string EventPrefix {
            get {
                return ResourceManager.GetString("EventPrefix", resourceCulture);
            }
        }
        
        public static string Executable {
            get {
                return ResourceManager.GetString("Executable", resourceCulture);
            }
        }
        
        public static string ExecutableIsMandatory {
            get {
                return ResourceManager.GetString("ExecutableIsMandatory", resourceCulture);
            }
        }
        
        public static string ExecutableNotInPackage {
            get {
                return ResourceManager.GetString("ExecutableNotInPackage", resourceCulture);
            }
        }
        
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        public static string ExpandAll {
            get {
                return ResourceManager.GetString("ExpandAll", resourceCulture);
            }
        }
        
        public static string Expiry {
            get {
                return ResourceManager.GetString("Expiry", resourceCulture);
            }
        }
        
        public static string ExplicitChoicesRequired {
            get {
                return ResourceManager.GetString("ExplicitChoicesRequired", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        public static string ExportClearSource {
            get {
                return ResourceManager.GetString("ExportClearSource", resourceCulture);
            }
        }
        
        public static string ExportClearSourceWarning {
            get {
                return ResourceManager.GetString("ExportClearSourceWarning", resourceCulture);
            }
        }
        
        public static string ExportComplete {
            get {
                return ResourceManager.GetString("ExportComplete", resourceCulture);
            }
        }
        
        public static string ExportFailed {
            get {
                return ResourceManager.GetString("ExportFailed", resourceCulture);
            }
        }
        
        public static string ExportingRepository {
            get {
                return ResourceManager.GetString("ExportingRepository", resourceCulture);
            }
        }
        
        public static string ExportLocation {
            get {
                return ResourceManager.GetString("ExportLocation", resourceCulture);
            }
        }
        
        public static string ExportRepository {
            get {
                return ResourceManager.GetString("ExportRepository", resourceCulture);
            }
        }
        
        public static string ExportSelectFolder {
            get {
                return ResourceManager.GetString("ExportSelectFolder", resourceCulture);
            }
        }
        
        public static string ExportWarning {
            get {
                return ResourceManager.GetString("ExportWarning", resourceCulture);
            }
        }
        
        public static string Expression {
            get {
                return ResourceManager.GetString("Expression", resourceCulture);
            }
        }
        
        public static string ExpressionBuilder {
            get {
                return ResourceManager.GetString("ExpressionBuilder", resourceCulture);
            }
        }
        
        public static string ExpressionError {
            get {
                return ResourceManager.GetString("ExpressionError", resourceCulture);
            }
        }
        
        public static string ExtensionlessFilesNotSupported {
            get {
                return ResourceManager.GetString("ExtensionlessFilesNotSupported", resourceCulture);
            }
        }
        
        public static string FailToFix {
            get {
                return ResourceManager.GetString("FailToFix", resourceCulture);
            }
        }
        
        public static string FeedbackHappy {
            get {
                return ResourceManager.GetString("FeedbackHappy", resourceCulture);
            }
        }
        
        public static string FeedbackMeh {
            get {
                return ResourceManager.GetString("FeedbackMeh", resourceCulture);
            }
        }
        
        public static string FeedbackSad {
            get {
                return ResourceManager.GetString("FeedbackSad", resourceCulture);
            }
        }
        
        public static string FeedbackTitle {
            get {
                return ResourceManager.GetString("FeedbackTitle", resourceCulture);
            }
        }
        
        public static string FieldName {
            get {
                return ResourceManager.GetString("FieldName", resourceCulture);
            }
        }
        
        public static string FieldRecognition {
            get {
                return ResourceManager.GetString("FieldRecognition", resourceCulture);
            }
        }
        
        public static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }
        
        public static string FileDoesNotExist {
            get {
                return ResourceManager.GetString("FileDoesNotExist", resourceCulture);
            }
        }
        
        public static string FileNameConflicts {
            get {
                return ResourceManager.GetString("FileNameConflicts", resourceCulture);
            }
        }
        
        public static string FileNotRelativeMessageIndicator {
            get {
                return ResourceManager.GetString("FileNotRelativeMessageIndicator", resourceCulture);
            }
        }
        
        public static string FileNotSpecified {
            get {
                return ResourceManager.GetString("FileNotSpecified", resourceCulture);
            }
        }
        
        public static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        
        public static string FileSaved {
            get {
                return ResourceManager.GetString("FileSaved", resourceCulture);
            }
        }
        
        public static string FilesCopiedToClientLocation {
            get {
                return ResourceManager.GetString("FilesCopiedToClientLocation", resourceCulture);
            }
        }
        
        public static string FileTransfer {
            get {
                return ResourceManager.GetString("FileTransfer", resourceCulture);
            }
        }
        
        public static string FileTransferDescription {
            get {
                return ResourceManager.GetString("FileTransferDescription", resourceCulture);
            }
        }
        
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        public static string FilterList {
            get {
                return ResourceManager.GetString("FilterList", resourceCulture);
            }
        }
        
        public static string FilterMergeMessage {
            get {
                return ResourceManager.GetString("FilterMergeMessage", resourceCulture);
            }
        }
        
        public static string Filters {
            get {
                return ResourceManager.GetString("Filters", resourceCulture);
            }
        }
        
        public static string FiltersDescription {
            get {
                return ResourceManager.GetString("FiltersDescription", resourceCulture);
            }
        }
        
        public static string FindAll {
            get {
                return ResourceManager.GetString("FindAll", resourceCulture);
            }
        }
        
        public static string FindAllTitle {
            get {
                return ResourceManager.GetString("FindAllTitle", resourceCulture);
            }
        }
        
        public static string FindControl {
            get {
                return ResourceManager.GetString("FindControl", resourceCulture);
            }
        }
        
        public static string FindIn {
            get {
                return ResourceManager.GetString("FindIn", resourceCulture);
            }
        }
        
        public static string FindMatchCase {
            get {
                return ResourceManager.GetString("FindMatchCase", resourceCulture);
            }
        }
        
        public static string FindReplaceWith {
            get {
                return ResourceManager.GetString("FindReplaceWith", resourceCulture);
            }
        }
        
        public static string FindResults {
            get {
                return ResourceManager.GetString("FindResults", resourceCulture);
            }
        }
        
        public static string FindStop {
            get {
                return ResourceManager.GetString("FindStop", resourceCulture);
            }
        }
        
        public static string FindText {
            get {
                return ResourceManager.GetString("FindText", resourceCulture);
            }
        }
        
        public static string FindWhat {
            get {
                return ResourceManager.GetString("FindWhat", resourceCulture);
            }
        }
        
        public static string FixAndRestart {
            get {
                return ResourceManager.GetString("FixAndRestart", resourceCulture);
            }
        }
        
        public static string Fixed {
            get {
                return ResourceManager.GetString("Fixed", resourceCulture);
            }
        }
        
        public static string FixLicenseConfirmation {
            get {
                return ResourceManager.GetString("FixLicenseConfirmation", resourceCulture);
            }
        }
        
        public static string Folder {
            get {
                return ResourceManager.GetString("Folder", resourceCulture);
            }
        }
        
        public static string FolderAlreadyInPackage {
            get {
                return ResourceManager.GetString("FolderAlreadyInPackage", resourceCulture);
            }
        }
        
        public static string Font {
            get {
                return ResourceManager.GetString("Font", resourceCulture);
            }
        }
        
        public static string FontAspectRatio {
            get {
                return ResourceManager.GetString("FontAspectRatio", resourceCulture);
            }
        }
        
        public static string FontAspectRatio24x80 {
            get {
                return ResourceManager.GetString("FontAspectRatio24x80", resourceCulture);
            }
        }
        
        public static string FontAspectRatio27x132 {
            get {
                return ResourceManager.GetString("FontAspectRatio27x132", resourceCulture);
            }
        }
        
        public static string FontName {
            get {
                return ResourceManager.GetString("FontName", resourceCulture);
            }
        }
        
        public static string FontSize {
            get {
                return ResourceManager.GetString("FontSize", resourceCulture);
            }
        }
        
        public static string ForegroundColor {
            get {
                return ResourceManager.GetString("ForegroundColor", resourceCulture);
            }
        }
        
        public static string Formatting {
            get {
                return ResourceManager.GetString("Formatting", resourceCulture);
            }
        }
        
        public static string FormExists {
            get {
                return ResourceManager.GetString("FormExists", resourceCulture);
            }
        }
        
        public static string FormFeed {
            get {
                return ResourceManager.GetString("FormFeed", resourceCulture);
            }
        }
        
        public static string FormLocaleDescription {
            get {
                return ResourceManager.GetString("FormLocaleDescription", resourceCulture);
            }
        }
        
        public static string FormMergeMessage {
            get {
                return ResourceManager.GetString("FormMergeMessage", resourceCulture);
            }
        }
        
        public static string ForMoreInformation {
            get {
                return ResourceManager.GetString("ForMoreInformation", resourceCulture);
            }
        }
        
        public static string FormPrefix {
            get {
                return ResourceManager.GetString("FormPrefix", resourceCulture);
            }
        }
        
        public static string Forms {
            get {
                return ResourceManager.GetString("Forms", resourceCulture);
            }
        }
        
        public static string FoundField {
            get {
                return ResourceManager.GetString("FoundField", resourceCulture);
            }
        }
        
        public static string Frame {
            get {
                return ResourceManager.GetString("Frame", resourceCulture);
            }
        }
        
        public static string FromTheBottom {
            get {
                return ResourceManager.GetString("FromTheBottom", resourceCulture);
            }
        }
        
        public static string FromTheLeft {
            get {
                return ResourceManager.GetString("FromTheLeft", resourceCulture);
            }
        }
        
        public static string FromTheRight {
            get {
                return ResourceManager.GetString("FromTheRight", resourceCulture);
            }
        }
        
        public static string FromTheTop {
            get {
                return ResourceManager.GetString("FromTheTop", resourceCulture);
            }
        }
        
        public static string FtpDownloaded {
            get {
                return ResourceManager.GetString("FtpDownloaded", resourceCulture);
            }
        }
        
        public static string FtpDownloading {
            get {
                return ResourceManager.GetString("FtpDownloading", resourceCulture);
            }
        }
        
        public static string FTPLibraryList {
            get {
                return ResourceManager.GetString("FTPLibraryList", resourceCulture);
            }
        }
        
        public static string FTPLibraryListDescription {
            get {
                return ResourceManager.GetString("FTPLibraryListDescription", resourceCulture);
            }
        }
        
        public static string FTPListFormats {
            get {
                return ResourceManager.GetString("FTPListFormats", resourceCulture);
            }
        }
        
        public static string FTPListFormatsDescription {
            get {
                return ResourceManager.GetString("FTPListFormatsDescription", resourceCulture);
            }
        }
        
        public static string FTPServer {
            get {
                return ResourceManager.GetString("FTPServer", resourceCulture);
            }
        }
        
        public static string FtpUploaded {
            get {
                return ResourceManager.GetString("FtpUploaded", resourceCulture);
            }
        }
        
        public static string FtpUploading {
            get {
                return ResourceManager.GetString("FtpUploading", resourceCulture);
            }
        }
        
        public static string Function {
            get {
                return ResourceManager.GetString("Function", resourceCulture);
            }
        }
        
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        public static string GeneralRules {
            get {
                return ResourceManager.GetString("GeneralRules", resourceCulture);
            }
        }
        
        public static string GeneralRulesDescription {
            get {
                return ResourceManager.GetString("GeneralRulesDescription", resourceCulture);
            }
        }
        
        public static string GeneralSettings {
            get {
                return ResourceManager.GetString("GeneralSettings", resourceCulture);
            }
        }
        
        public static string GeneralSettingsDescription {
            get {
                return ResourceManager.GetString("GeneralSettingsDescription", resourceCulture);
            }
        }
        
        public static string Generate {
            get {
                return ResourceManager.GetString("Generate", resourceCulture);
            }
        }
        
        public static string GeneratedCOBOL {
            get {
                return ResourceManager.GetString("GeneratedCOBOL", resourceCulture);
            }
        }
        
        public static string GeneratedDDS {
            get {
                return ResourceManager.GetString("GeneratedDDS", resourceCulture);
            }
        }
        
        public static string GeneratedForm {
            get {
                return ResourceManager.GetString("GeneratedForm", resourceCulture);
            }
        }
        
        public static string GeneratedRPG {
            get {
                return ResourceManager.GetString("GeneratedRPG", resourceCulture);
            }
        }
        
        public static string GenerateTab {
            get {
                return ResourceManager.GetString("GenerateTab", resourceCulture);
            }
        }
        
        public static string GetStarted {
            get {
                return ResourceManager.GetString("GetStarted", resourceCulture);
            }
        }
        
        public static string GettingApiKey {
            get {
                return ResourceManager.GetString("GettingApiKey", resourceCulture);
            }
        }
        
        public static string GlobalRule {
            get {
                return ResourceManager.GetString("GlobalRule", resourceCulture);
            }
        }
        
        public static string Go {
            get {
                return ResourceManager.GetString("Go", resourceCulture);
            }
        }
        
        public static string GoogleBarChart {
            get {
                return ResourceManager.GetString("GoogleBarChart", resourceCulture);
            }
        }
        
        public static string GoogleMap {
            get {
                return ResourceManager.GetString("GoogleMap", resourceCulture);
            }
        }
        
        public static string GoogleMapRequiresApiKey {
            get {
                return ResourceManager.GetString("GoogleMapRequiresApiKey", resourceCulture);
            }
        }
        
        public static string GoogleMapsApiKey {
            get {
                return ResourceManager.GetString("GoogleMapsApiKey", resourceCulture);
            }
        }
        
        public static string GooglePieChart {
            get {
                return ResourceManager.GetString("GooglePieChart", resourceCulture);
            }
        }
        
        public static string GotoFolderToolTip {
            get {
                return ResourceManager.GetString("GotoFolderToolTip", resourceCulture);
            }
        }
        
        public static string Graphical {
            get {
                return ResourceManager.GetString("Graphical", resourceCulture);
            }
        }
        
        public static string GraphicalDescription {
            get {
                return ResourceManager.GetString("GraphicalDescription", resourceCulture);
            }
        }
        
        public static string GraphicalForm {
            get {
                return ResourceManager.GetString("GraphicalForm", resourceCulture);
            }
        }
        
        public static string GraphicalView {
            get {
                return ResourceManager.GetString("GraphicalView", resourceCulture);
            }
        }
        
        public static string Grid {
            get {
                return ResourceManager.GetString("Grid", resourceCulture);
            }
        }
        
        public static string GridOptionAutoEnter {
            get {
                return ResourceManager.GetString("GridOptionAutoEnter", resourceCulture);
            }
        }
        
        public static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        public static string GroupConnectionLimited {
            get {
                return ResourceManager.GetString("GroupConnectionLimited", resourceCulture);
            }
        }
        
        public static string GroupConnectionUnknownName {
            get {
                return ResourceManager.GetString("GroupConnectionUnknownName", resourceCulture);
            }
        }
        
        public static string GroupDescription {
            get {
                return ResourceManager.GetString("GroupDescription", resourceCulture);
            }
        }
        
        public static string GroupFilterToolTip {
            get {
                return ResourceManager.GetString("GroupFilterToolTip", resourceCulture);
            }
        }
        
        public static string Groups {
            get {
                return ResourceManager.GetString("Groups", resourceCulture);
            }
        }
        
        public static string GroupWarning {
            get {
                return ResourceManager.GetString("GroupWarning", resourceCulture);
            }
        }
        
        public static string HardwareAcceleration {
            get {
                return ResourceManager.GetString("HardwareAcceleration", resourceCulture);
            }
        }
        
        public static string HardwareAccelerationToolTip {
            get {
                return ResourceManager.GetString("HardwareAccelerationToolTip", resourceCulture);
            }
        }
        
        public static string HaveLatestVersion {
            get {
                return ResourceManager.GetString("HaveLatestVersion", resourceCulture);
            }
        }
        
        public static string HeatLevelToolTip {
            get {
                return ResourceManager.GetString("HeatLevelToolTip", resourceCulture);
            }
        }
        
        public static string HeatType {
            get {
                return ResourceManager.GetString("HeatType", resourceCulture);
            }
        }
        
        public static string HeatTypeToolTip {
            get {
                return ResourceManager.GetString("HeatTypeToolTip", resourceCulture);
            }
        }
        
        public static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        public static string HelpAboutTitle {
            get {
                return ResourceManager.GetString("HelpAboutTitle", resourceCulture);
            }
        }
        
        public static string HelpFile {
            get {
                return ResourceManager.GetString("HelpFile", resourceCulture);
            }
        }
        
        public static string HelpToolTip {
            get {
                return ResourceManager.GetString("HelpToolTip", resourceCulture);
            }
        }
        
        public static string HideConnectionProgressDialog {
            get {
                return ResourceManager.GetString("HideConnectionProgressDialog", resourceCulture);
            }
        }
        
        public static string HideDetails {
            get {
                return ResourceManager.GetString("HideDetails", resourceCulture);
            }
        }
        
        public static string Host {
            get {
                return ResourceManager.GetString("Host", resourceCulture);
            }
        }
        
        public static string HostColors {
            get {
                return ResourceManager.GetString("HostColors", resourceCulture);
            }
        }
        
        public static string HostDatabase {
            get {
                return ResourceManager.GetString("HostDatabase", resourceCulture);
            }
        }
        
        public static string HostForms {
            get {
                return ResourceManager.GetString("HostForms", resourceCulture);
            }
        }
        
        public static string HostFormsDescription {
            get {
                return ResourceManager.GetString("HostFormsDescription", resourceCulture);
            }
        }
        
        public static string HostLicenceCountSummaryPageTitle {
            get {
                return ResourceManager.GetString("HostLicenceCountSummaryPageTitle", resourceCulture);
            }
        }
        
        public static string HostLicense {
            get {
                return ResourceManager.GetString("HostLicense", resourceCulture);
            }
        }
        
        public static string HostLicenseConfiguration {
            get {
                return ResourceManager.GetString("HostLicenseConfiguration", resourceCulture);
            }
        }
        
        public static string HostLicenseConnection {
            get {
                return ResourceManager.GetString("HostLicenseConnection", resourceCulture);
            }
        }
        
        public static string HostLicenseConnectionDescription {
            get {
                return ResourceManager.GetString("HostLicenseConnectionDescription", resourceCulture);
            }
        }
        
        public static string HostLicensePrompt {
            get {
                return ResourceManager.GetString("HostLicensePrompt", resourceCulture);
            }
        }
        
        public static string HostLicenseResultsSummaryPageTitle {
            get {
                return ResourceManager.GetString("HostLicenseResultsSummaryPageTitle", resourceCulture);
            }
        }
        
        public static string HostPrintFontSize {
            get {
                return ResourceManager.GetString("HostPrintFontSize", resourceCulture);
            }
        }
        
        public static string HostPrintTransform {
            get {
                return ResourceManager.GetString("HostPrintTransform", resourceCulture);
            }
        }
        
        public static string HostPrintTransformDescription {
            get {
                return ResourceManager.GetString("HostPrintTransformDescription", resourceCulture);
            }
        }
        
        public static string HostPrintTransformGroup {
            get {
                return ResourceManager.GetString("HostPrintTransformGroup", resourceCulture);
            }
        }
        
        public static string HostScreen {
            get {
                return ResourceManager.GetString("HostScreen", resourceCulture);
            }
        }
        
        public static string HostScreenColor {
            get {
                return ResourceManager.GetString("HostScreenColor", resourceCulture);
            }
        }
        
        public static string Hot {
            get {
                return ResourceManager.GetString("Hot", resourceCulture);
            }
        }
        
        public static string Hover {
            get {
                return ResourceManager.GetString("Hover", resourceCulture);
            }
        }
        
        public static string HowAreYouFeeling {
            get {
                return ResourceManager.GetString("HowAreYouFeeling", resourceCulture);
            }
        }
        
        public static string HtaNotSupported {
            get {
                return ResourceManager.GetString("HtaNotSupported", resourceCulture);
            }
        }
        
        public static string Html {
            get {
                return ResourceManager.GetString("Html", resourceCulture);
            }
        }
        
        public static string HtmlEditorTitle {
            get {
                return ResourceManager.GetString("HtmlEditorTitle", resourceCulture);
            }
        }
        
        public static string Icon {
            get {
                return ResourceManager.GetString("Icon", resourceCulture);
            }
        }
        
        public static string IconFileNotInPackage {
            get {
                return ResourceManager.GetString("IconFileNotInPackage", resourceCulture);
            }
        }
        
        public static string IconFilesFilter {
            get {
                return ResourceManager.GetString("IconFilesFilter", resourceCulture);
            }
        }
        
        public static string IdentifiedAs {
            get {
                return ResourceManager.GetString("IdentifiedAs", resourceCulture);
            }
        }
        
        public static string Identify {
            get {
                return ResourceManager.GetString("Identify", resourceCulture);
            }
        }
        
        public static string IdentifyCategories {
            get {
                return ResourceManager.GetString("IdentifyCategories", resourceCulture);
            }
        }
        
        public static string IdentifyCheckField {
            get {
                return ResourceManager.GetString("IdentifyCheckField", resourceCulture);
            }
        }
        
        public static string IdentifyChoiceDescription {
            get {
                return ResourceManager.GetString("IdentifyChoiceDescription", resourceCulture);
            }
        }
        
        public static string IdentifyChoiceValue {
            get {
                return ResourceManager.GetString("IdentifyChoiceValue", resourceCulture);
            }
        }
        
        public static string IdentifyComboEntry {
            get {
                return ResourceManager.GetString("IdentifyComboEntry", resourceCulture);
            }
        }
        
        public static string IdentifyCommand {
            get {
                return ResourceManager.GetString("IdentifyCommand", resourceCulture);
            }
        }
        
        public static string IdentifyCommandEntry {
            get {
                return ResourceManager.GetString("IdentifyCommandEntry", resourceCulture);
            }
        }
        
        public static string IdentifyCommandPrompt {
            get {
                return ResourceManager.GetString("IdentifyCommandPrompt", resourceCulture);
            }
        }
        
        public static string IdentifyCommands {
            get {
                return ResourceManager.GetString("IdentifyCommands", resourceCulture);
            }
        }
        
        public static string IdentifyDateEntry {
            get {
                return ResourceManager.GetString("IdentifyDateEntry", resourceCulture);
            }
        }
        
        public static string IdentifyEntireField {
            get {
                return ResourceManager.GetString("IdentifyEntireField", resourceCulture);
            }
        }
        
        public static string IdentifyEntryField {
            get {
                return ResourceManager.GetString("IdentifyEntryField", resourceCulture);
            }
        }
        
        public static string IdentifyField {
            get {
                return ResourceManager.GetString("IdentifyField", resourceCulture);
            }
        }
        
        public static string IdentifyFieldMarker {
            get {
                return ResourceManager.GetString("IdentifyFieldMarker", resourceCulture);
            }
        }
        
        public static string IdentifyFieldPrompt {
            get {
                return ResourceManager.GetString("IdentifyFieldPrompt", resourceCulture);
            }
        }
        
        public static string IdentifyFixed {
            get {
                return ResourceManager.GetString("IdentifyFixed", resourceCulture);
            }
        }
        
        public static string IdentifyFunctionKey {
            get {
                return ResourceManager.GetString("IdentifyFunctionKey", resourceCulture);
            }
        }
        
        public static string IdentifyGroupFields {
            get {
                return ResourceManager.GetString("IdentifyGroupFields", resourceCulture);
            }
        }
        
        public static string IdentifyHelpText {
            get {
                return ResourceManager.GetString("IdentifyHelpText", resourceCulture);
            }
        }
        
        public static string IdentifyHyperlink {
            get {
                return ResourceManager.GetString("IdentifyHyperlink", resourceCulture);
            }
        }
        
        public static string IdentifyIgnore {
            get {
                return ResourceManager.GetString("IdentifyIgnore", resourceCulture);
            }
        }
        
        public static string IdentifyInstruction {
            get {
                return ResourceManager.GetString("IdentifyInstruction", resourceCulture);
            }
        }
        
        public static string IdentifyLine {
            get {
                return ResourceManager.GetString("IdentifyLine", resourceCulture);
            }
        }
        
        public static string IdentifyMatchedPortion {
            get {
                return ResourceManager.GetString("IdentifyMatchedPortion", resourceCulture);
            }
        }
        
        public static string IdentifyMenu {
            get {
                return ResourceManager.GetString("IdentifyMenu", resourceCulture);
            }
        }
        
        public static string IdentifyMenuEntry {
            get {
                return ResourceManager.GetString("IdentifyMenuEntry", resourceCulture);
            }
        }
        
        public static string IdentifyMenuHeading {
            get {
                return ResourceManager.GetString("IdentifyMenuHeading", resourceCulture);
            }
        }
        
        public static string IdentifyMenuItem {
            get {
                return ResourceManager.GetString("IdentifyMenuItem", resourceCulture);
            }
        }
        
        public static string IdentifyMessage {
            get {
                return ResourceManager.GetString("IdentifyMessage", resourceCulture);
            }
        }
        
        public static string IdentifyMessageMarker {
            get {
                return ResourceManager.GetString("IdentifyMessageMarker", resourceCulture);
            }
        }
        
        public static string IdentifyMiscellaneous {
            get {
                return ResourceManager.GetString("IdentifyMiscellaneous", resourceCulture);
            }
        }
        
        public static string IdentifyMLE {
            get {
                return ResourceManager.GetString("IdentifyMLE", resourceCulture);
            }
        }
        
        public static string IdentifyNumericEntry {
            get {
                return ResourceManager.GetString("IdentifyNumericEntry", resourceCulture);
            }
        }
        
        public static string IdentifyOptionField {
            get {
                return ResourceManager.GetString("IdentifyOptionField", resourceCulture);
            }
        }
        
        public static string IdentifyOutputField {
            get {
                return ResourceManager.GetString("IdentifyOutputField", resourceCulture);
            }
        }
        
        public static string IdentifyPromptableCombo {
            get {
                return ResourceManager.GetString("IdentifyPromptableCombo", resourceCulture);
            }
        }
        
        public static string IdentifyPromptableEntry {
            get {
                return ResourceManager.GetString("IdentifyPromptableEntry", resourceCulture);
            }
        }
        
        public static string IdentifyScreen {
            get {
                return ResourceManager.GetString("IdentifyScreen", resourceCulture);
            }
        }
        
        public static string IdentifyScreenInfo {
            get {
                return ResourceManager.GetString("IdentifyScreenInfo", resourceCulture);
            }
        }
        
        public static string IdentifyScreenTitle {
            get {
                return ResourceManager.GetString("IdentifyScreenTitle", resourceCulture);
            }
        }
        
        public static string IdentifySetScreenID {
            get {
                return ResourceManager.GetString("IdentifySetScreenID", resourceCulture);
            }
        }
        
        public static string IdentifySetWindowArea {
            get {
                return ResourceManager.GetString("IdentifySetWindowArea", resourceCulture);
            }
        }
        
        public static string IdentifySubfile {
            get {
                return ResourceManager.GetString("IdentifySubfile", resourceCulture);
            }
        }
        
        public static string IdentifySubfileData {
            get {
                return ResourceManager.GetString("IdentifySubfileData", resourceCulture);
            }
        }
        
        public static string IdentifySubfileHeading {
            get {
                return ResourceManager.GetString("IdentifySubfileHeading", resourceCulture);
            }
        }
        
        public static string IdentifySubfileMarker {
            get {
                return ResourceManager.GetString("IdentifySubfileMarker", resourceCulture);
            }
        }
        
        public static string IdentifySubfileOption {
            get {
                return ResourceManager.GetString("IdentifySubfileOption", resourceCulture);
            }
        }
        
        public static string IdentifyTab {
            get {
                return ResourceManager.GetString("IdentifyTab", resourceCulture);
            }
        }
        
        public static string IdentifyToolTip {
            get {
                return ResourceManager.GetString("IdentifyToolTip", resourceCulture);
            }
        }
        
        public static string IdentifyUngroupFields {
            get {
                return ResourceManager.GetString("IdentifyUngroupFields", resourceCulture);
            }
        }
        
        public static string IdentifyUnknown {
            get {
                return ResourceManager.GetString("IdentifyUnknown", resourceCulture);
            }
        }
        
        public static string IdentifyURL {
            get {
                return ResourceManager.GetString("IdentifyURL", resourceCulture);
            }
        }
        
        public static string IFrame {
            get {
                return ResourceManager.GetString("IFrame", resourceCulture);
            }
        }
        
        public static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        
        public static string IgnoreBorders {
            get {
                return ResourceManager.GetString("IgnoreBorders", resourceCulture);
            }
        }
        
        public static string IgnoreStaticUnderlines {
            get {
                return ResourceManager.GetString("IgnoreStaticUnderlines", resourceCulture);
            }
        }
        
        public static string IgnoreUnwrittenAreas {
            get {
                return ResourceManager.GetString("IgnoreUnwrittenAreas", resourceCulture);
            }
        }
        
        public static string ImageList {
            get {
                return ResourceManager.GetString("ImageList", resourceCulture);
            }
        }
        
        public static string ImageListFilesEditor {
            get {
                return ResourceManager.GetString("ImageListFilesEditor", resourceCulture);
            }
        }
        
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        public static string ImportAdded {
            get {
                return ResourceManager.GetString("ImportAdded", resourceCulture);
            }
        }
        
        public static string ImportantPrefix {
            get {
                return ResourceManager.GetString("ImportantPrefix", resourceCulture);
            }
        }
        
        public static string ImportCombined {
            get {
                return ResourceManager.GetString("ImportCombined", resourceCulture);
            }
        }
        
        public static string ImportComplete {
            get {
                return ResourceManager.GetString("ImportComplete", resourceCulture);
            }
        }
        
        public static string ImportDeleted {
            get {
                return ResourceManager.GetString("ImportDeleted", resourceCulture);
            }
        }
        
        public static string ImportedNothing {
            get {
                return ResourceManager.GetString("ImportedNothing", resourceCulture);
            }
        }
        
        public static string ImportFailed {
            get {
                return ResourceManager.GetString("ImportFailed", resourceCulture);
            }
        }
        
        public static string ImportFileOf {
            get {
                return ResourceManager.GetString("ImportFileOf", resourceCulture);
            }
        }
        
        public static string ImportGroupDesc1 {
            get {
                return ResourceManager.GetString("ImportGroupDesc1", resourceCulture);
            }
        }
        
        public static string ImportGroupDesc2 {
            get {
                return ResourceManager.GetString("ImportGroupDesc2", resourceCulture);
            }
        }
        
        public static string ImportGroupTitle {
            get {
                return ResourceManager.GetString("ImportGroupTitle", resourceCulture);
            }
        }
        
        public static string Importing {
            get {
                return ResourceManager.GetString("Importing", resourceCulture);
            }
        }
        
        public static string ImportingRepository {
            get {
                return ResourceManager.GetString("ImportingRepository", resourceCulture);
            }
        }
        
        public static string ImportLocation {
            get {
                return ResourceManager.GetString("ImportLocation", resourceCulture);
            }
        }
        
        public static string ImportReordered {
            get {
                return ResourceManager.GetString("ImportReordered", resourceCulture);
            }
        }
        
        public static string ImportRepository {
            get {
                return ResourceManager.GetString("ImportRepository", resourceCulture);
            }
        }
        
        public static string ImportSelectFolder {
            get {
                return ResourceManager.GetString("ImportSelectFolder", resourceCulture);
            }
        }
        
        public static string ImportUpdated {
            get {
                return ResourceManager.GetString("ImportUpdated", resourceCulture);
            }
        }
        
        public static string ImportWarning {
            get {
                return ResourceManager.GetString("ImportWarning", resourceCulture);
            }
        }
        
        public static string Include {
            get {
                return ResourceManager.GetString("Include", resourceCulture);
            }
        }
        
        public static string IncludeDescription {
            get {
                return ResourceManager.GetString("IncludeDescription", resourceCulture);
            }
        }
    }
}
