namespace ixrinia.Resources {
    using System;
    
    
    public partial class UIStrings {
        
        public static string ObsoleteMessageIndicator {
            get {
                return ResourceManager.GetString("ObsoleteMessageIndicator", resourceCulture);
            }
        }
        
        public static string ObsoleteValue {
            get {
                return ResourceManager.GetString("ObsoleteValue", resourceCulture);
            }
        }
        
        public static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string On {
            get {
                return ResourceManager.GetString("On", resourceCulture);
            }
        }
        
        public static string OnColor {
            get {
                return ResourceManager.GetString("OnColor", resourceCulture);
            }
        }
        
        public static string OnlineHelp {
            get {
                return ResourceManager.GetString("OnlineHelp", resourceCulture);
            }
        }
        
        public static string OnlyOncePerField {
            get {
                return ResourceManager.GetString("OnlyOncePerField", resourceCulture);
            }
        }
        
        public static string OnlyOncePerScreen {
            get {
                return ResourceManager.GetString("OnlyOncePerScreen", resourceCulture);
            }
        }
        
        public static string OnOffValue {
            get {
                return ResourceManager.GetString("OnOffValue", resourceCulture);
            }
        }
        
        public static string Opacity {
            get {
                return ResourceManager.GetString("Opacity", resourceCulture);
            }
        }
        
        public static string OpenForm1 {
            get {
                return ResourceManager.GetString("OpenForm1", resourceCulture);
            }
        }
        
        public static string OpenForm2 {
            get {
                return ResourceManager.GetString("OpenForm2", resourceCulture);
            }
        }
        
        public static string OpenHostFile {
            get {
                return ResourceManager.GetString("OpenHostFile", resourceCulture);
            }
        }
        
        public static string OpenHostFileToolTip {
            get {
                return ResourceManager.GetString("OpenHostFileToolTip", resourceCulture);
            }
        }
        
        public static string OpenInstead {
            get {
                return ResourceManager.GetString("OpenInstead", resourceCulture);
            }
        }
        
        public static string OpenLook {
            get {
                return ResourceManager.GetString("OpenLook", resourceCulture);
            }
        }
        
        public static string OpenobdeRio {
            get {
                return ResourceManager.GetString("OpenobdeRio", resourceCulture);
            }
        }
        
        public static string OpenSelectedOverride {
            get {
                return ResourceManager.GetString("OpenSelectedOverride", resourceCulture);
            }
        }
        
        public static string OpenSolution {
            get {
                return ResourceManager.GetString("OpenSolution", resourceCulture);
            }
        }
        
        public static string OpenSolutionToolTip {
            get {
                return ResourceManager.GetString("OpenSolutionToolTip", resourceCulture);
            }
        }
        
        public static string OpenTransactionDesc {
            get {
                return ResourceManager.GetString("OpenTransactionDesc", resourceCulture);
            }
        }
        
        public static string OpenTransactionTitle {
            get {
                return ResourceManager.GetString("OpenTransactionTitle", resourceCulture);
            }
        }
        
        public static string OptionButton {
            get {
                return ResourceManager.GetString("OptionButton", resourceCulture);
            }
        }
        
        public static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        public static string OptionsBrowser {
            get {
                return ResourceManager.GetString("OptionsBrowser", resourceCulture);
            }
        }
        
        public static string OptionsDialogTitle {
            get {
                return ResourceManager.GetString("OptionsDialogTitle", resourceCulture);
            }
        }
        
        public static string OptionsGeneral {
            get {
                return ResourceManager.GetString("OptionsGeneral", resourceCulture);
            }
        }
        
        public static string OptionsUser {
            get {
                return ResourceManager.GetString("OptionsUser", resourceCulture);
            }
        }
        
        public static string Orientation {
            get {
                return ResourceManager.GetString("Orientation", resourceCulture);
            }
        }
        
        public static string OtherLinks {
            get {
                return ResourceManager.GetString("OtherLinks", resourceCulture);
            }
        }
        
        public static string Others {
            get {
                return ResourceManager.GetString("Others", resourceCulture);
            }
        }
        
        public static string Output {
            get {
                return ResourceManager.GetString("Output", resourceCulture);
            }
        }
        
        public static string OutputFiles {
            get {
                return ResourceManager.GetString("OutputFiles", resourceCulture);
            }
        }
        
        public static string OutputFolderIsMandatory {
            get {
                return ResourceManager.GetString("OutputFolderIsMandatory", resourceCulture);
            }
        }
        
        public static string OverriddenScreenProperty {
            get {
                return ResourceManager.GetString("OverriddenScreenProperty", resourceCulture);
            }
        }
        
        public static string OverrideImageToolTip {
            get {
                return ResourceManager.GetString("OverrideImageToolTip", resourceCulture);
            }
        }
        
        public static string OvertypeIsOff {
            get {
                return ResourceManager.GetString("OvertypeIsOff", resourceCulture);
            }
        }
        
        public static string OvertypeIsOn {
            get {
                return ResourceManager.GetString("OvertypeIsOn", resourceCulture);
            }
        }
        
        public static string OverwriteConnection {
            get {
                return ResourceManager.GetString("OverwriteConnection", resourceCulture);
            }
        }
        
        public static string OverwriteConnectionDesc {
            get {
                return ResourceManager.GetString("OverwriteConnectionDesc", resourceCulture);
            }
        }
        
        public static string OverwriteConnectionWith {
            get {
                return ResourceManager.GetString("OverwriteConnectionWith", resourceCulture);
            }
        }
        
        public static string OverwriteExistingFile {
            get {
                return ResourceManager.GetString("OverwriteExistingFile", resourceCulture);
            }
        }
        
        public static string OverwriteFile {
            get {
                return ResourceManager.GetString("OverwriteFile", resourceCulture);
            }
        }
        
        public static string Package {
            get {
                return ResourceManager.GetString("Package", resourceCulture);
            }
        }
        
        public static string PackageCreatesCircularDependency {
            get {
                return ResourceManager.GetString("PackageCreatesCircularDependency", resourceCulture);
            }
        }
        
        public static string PackageDoesNotExist {
            get {
                return ResourceManager.GetString("PackageDoesNotExist", resourceCulture);
            }
        }
        
        public static string PackageMissingSidFile {
            get {
                return ResourceManager.GetString("PackageMissingSidFile", resourceCulture);
            }
        }
        
        public static string PackageNameInfo {
            get {
                return ResourceManager.GetString("PackageNameInfo", resourceCulture);
            }
        }
        
        public static string PackageOutputFolder {
            get {
                return ResourceManager.GetString("PackageOutputFolder", resourceCulture);
            }
        }
        
        public static string PackageOutputFolderDescription {
            get {
                return ResourceManager.GetString("PackageOutputFolderDescription", resourceCulture);
            }
        }
        
        public static string PackageOutputFolderHint {
            get {
                return ResourceManager.GetString("PackageOutputFolderHint", resourceCulture);
            }
        }
        
        public static string Packages {
            get {
                return ResourceManager.GetString("Packages", resourceCulture);
            }
        }
        
        public static string PackageTitle {
            get {
                return ResourceManager.GetString("PackageTitle", resourceCulture);
            }
        }
        
        public static string PackageTitleDescription {
            get {
                return ResourceManager.GetString("PackageTitleDescription", resourceCulture);
            }
        }
        
        public static string PackageTitleInfo {
            get {
                return ResourceManager.GetString("PackageTitleInfo", resourceCulture);
            }
        }
        
        public static string PackageTitleIsMandatory {
            get {
                return ResourceManager.GetString("PackageTitleIsMandatory", resourceCulture);
            }
        }
        
        public static string PageDown {
            get {
                return ResourceManager.GetString("PageDown", resourceCulture);
            }
        }
        
        public static string PageUp {
            get {
                return ResourceManager.GetString("PageUp", resourceCulture);
            }
        }
        
        public static string Paging {
            get {
                return ResourceManager.GetString("Paging", resourceCulture);
            }
        }
        
        public static string Panel {
            get {
                return ResourceManager.GetString("Panel", resourceCulture);
            }
        }
        
        public static string Paper {
            get {
                return ResourceManager.GetString("Paper", resourceCulture);
            }
        }
        
        public static string PaperSource1 {
            get {
                return ResourceManager.GetString("PaperSource1", resourceCulture);
            }
        }
        
        public static string PaperSource2 {
            get {
                return ResourceManager.GetString("PaperSource2", resourceCulture);
            }
        }
        
        public static string Parameters {
            get {
                return ResourceManager.GetString("Parameters", resourceCulture);
            }
        }
        
        public static string ParserError {
            get {
                return ResourceManager.GetString("ParserError", resourceCulture);
            }
        }
        
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        public static string PasswordCache {
            get {
                return ResourceManager.GetString("PasswordCache", resourceCulture);
            }
        }
        
        public static string PasswordIsCaseSensitive {
            get {
                return ResourceManager.GetString("PasswordIsCaseSensitive", resourceCulture);
            }
        }
        
        public static string PasswordIsUpperCase {
            get {
                return ResourceManager.GetString("PasswordIsUpperCase", resourceCulture);
            }
        }
        
        public static string PasswordPrompt {
            get {
                return ResourceManager.GetString("PasswordPrompt", resourceCulture);
            }
        }
        
        public static string PasswordsDoNotMatch {
            get {
                return ResourceManager.GetString("PasswordsDoNotMatch", resourceCulture);
            }
        }
        
        public static string Path {
            get {
                return ResourceManager.GetString("Path", resourceCulture);
            }
        }
        
        public static string PDFFile {
            get {
                return ResourceManager.GetString("PDFFile", resourceCulture);
            }
        }
        
        public static string PercentOfTime {
            get {
                return ResourceManager.GetString("PercentOfTime", resourceCulture);
            }
        }
        
        public static string PercentOfVisits {
            get {
                return ResourceManager.GetString("PercentOfVisits", resourceCulture);
            }
        }
        
        public static string Picture {
            get {
                return ResourceManager.GetString("Picture", resourceCulture);
            }
        }
        
        public static string PictureBox {
            get {
                return ResourceManager.GetString("PictureBox", resourceCulture);
            }
        }
        
        public static string Pictures {
            get {
                return ResourceManager.GetString("Pictures", resourceCulture);
            }
        }
        
        public static string PlainNo {
            get {
                return ResourceManager.GetString("PlainNo", resourceCulture);
            }
        }
        
        public static string PlainYes {
            get {
                return ResourceManager.GetString("PlainYes", resourceCulture);
            }
        }
        
        public static string PleaseChooseOneOfTheFollowing {
            get {
                return ResourceManager.GetString("PleaseChooseOneOfTheFollowing", resourceCulture);
            }
        }
        
        public static string PleaseStandBy {
            get {
                return ResourceManager.GetString("PleaseStandBy", resourceCulture);
            }
        }
        
        public static string Policies {
            get {
                return ResourceManager.GetString("Policies", resourceCulture);
            }
        }
        
        public static string PopupCloseExit {
            get {
                return ResourceManager.GetString("PopupCloseExit", resourceCulture);
            }
        }
        
        public static string PopupCloseNone {
            get {
                return ResourceManager.GetString("PopupCloseNone", resourceCulture);
            }
        }
        
        public static string PortNumber {
            get {
                return ResourceManager.GetString("PortNumber", resourceCulture);
            }
        }
        
        public static string Portrait {
            get {
                return ResourceManager.GetString("Portrait", resourceCulture);
            }
        }
        
        public static string PortRangeEnd {
            get {
                return ResourceManager.GetString("PortRangeEnd", resourceCulture);
            }
        }
        
        public static string PortRangeStart {
            get {
                return ResourceManager.GetString("PortRangeStart", resourceCulture);
            }
        }
        
        public static string Ports {
            get {
                return ResourceManager.GetString("Ports", resourceCulture);
            }
        }
        
        public static string Preferences {
            get {
                return ResourceManager.GetString("Preferences", resourceCulture);
            }
        }
        
        public static string PreferencesDescription {
            get {
                return ResourceManager.GetString("PreferencesDescription", resourceCulture);
            }
        }
        
        public static string Pressed {
            get {
                return ResourceManager.GetString("Pressed", resourceCulture);
            }
        }
        
        public static string PreviewObderio {
            get {
                return ResourceManager.GetString("PreviewObderio", resourceCulture);
            }
        }
        
        public static string Previous {
            get {
                return ResourceManager.GetString("Previous", resourceCulture);
            }
        }
        
        public static string PreviousField {
            get {
                return ResourceManager.GetString("PreviousField", resourceCulture);
            }
        }
        
        public static string PreviousMessage {
            get {
                return ResourceManager.GetString("PreviousMessage", resourceCulture);
            }
        }
        
        public static string Primary {
            get {
                return ResourceManager.GetString("Primary", resourceCulture);
            }
        }
        
        public static string Printer {
            get {
                return ResourceManager.GetString("Printer", resourceCulture);
            }
        }
        
        public static string PrinterDefinitionFile {
            get {
                return ResourceManager.GetString("PrinterDefinitionFile", resourceCulture);
            }
        }
        
        public static string PrinterDescription {
            get {
                return ResourceManager.GetString("PrinterDescription", resourceCulture);
            }
        }
        
        public static string PrinterDevice {
            get {
                return ResourceManager.GetString("PrinterDevice", resourceCulture);
            }
        }
        
        public static string PrinterFontSize {
            get {
                return ResourceManager.GetString("PrinterFontSize", resourceCulture);
            }
        }
        
        public static string PrinterNotConnected {
            get {
                return ResourceManager.GetString("PrinterNotConnected", resourceCulture);
            }
        }
        
        public static string PrinterProperties {
            get {
                return ResourceManager.GetString("PrinterProperties", resourceCulture);
            }
        }
        
        public static string PrinterPropertiesToolTip {
            get {
                return ResourceManager.GetString("PrinterPropertiesToolTip", resourceCulture);
            }
        }
        
        public static string PrintToFile {
            get {
                return ResourceManager.GetString("PrintToFile", resourceCulture);
            }
        }
        
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        public static string ProgrammingLanguage {
            get {
                return ResourceManager.GetString("ProgrammingLanguage", resourceCulture);
            }
        }
        
        public static string ProgressBar {
            get {
                return ResourceManager.GetString("ProgressBar", resourceCulture);
            }
        }
        
        public static string PromptButtons {
            get {
                return ResourceManager.GetString("PromptButtons", resourceCulture);
            }
        }
        
        public static string PromptButtonsDescription {
            get {
                return ResourceManager.GetString("PromptButtonsDescription", resourceCulture);
            }
        }
        
        public static string Properties {
            get {
                return ResourceManager.GetString("Properties", resourceCulture);
            }
        }
        
        public static string PropertiesButton {
            get {
                return ResourceManager.GetString("PropertiesButton", resourceCulture);
            }
        }
        
        public static string PropertyFileDoesntExist {
            get {
                return ResourceManager.GetString("PropertyFileDoesntExist", resourceCulture);
            }
        }
        
        public static string PropertyFileNotRelative {
            get {
                return ResourceManager.GetString("PropertyFileNotRelative", resourceCulture);
            }
        }
        
        public static string PropertyPrefix {
            get {
                return ResourceManager.GetString("PropertyPrefix", resourceCulture);
            }
        }
        
        public static string Protocol {
            get {
                return ResourceManager.GetString("Protocol", resourceCulture);
            }
        }
        
        public static string PublicKey {
            get {
                return ResourceManager.GetString("PublicKey", resourceCulture);
            }
        }
        
        public static string Quality {
            get {
                return ResourceManager.GetString("Quality", resourceCulture);
            }
        }
        
        public static string QualityAutomatic {
            get {
                return ResourceManager.GetString("QualityAutomatic", resourceCulture);
            }
        }
        
        public static string QualityFast {
            get {
                return ResourceManager.GetString("QualityFast", resourceCulture);
            }
        }
        
        public static string QualityHigh {
            get {
                return ResourceManager.GetString("QualityHigh", resourceCulture);
            }
        }
        
        public static string RandomPortNumber {
            get {
                return ResourceManager.GetString("RandomPortNumber", resourceCulture);
            }
        }
        
        public static string Range {
            get {
                return ResourceManager.GetString("Range", resourceCulture);
            }
        }
        
        public static string RangeDescription {
            get {
                return ResourceManager.GetString("RangeDescription", resourceCulture);
            }
        }
        
        public static string ReadOnlyIniWarning {
            get {
                return ResourceManager.GetString("ReadOnlyIniWarning", resourceCulture);
            }
        }
        
        public static string ReadOnlyRepository {
            get {
                return ResourceManager.GetString("ReadOnlyRepository", resourceCulture);
            }
        }
        
        public static string ReadOnlySolution {
            get {
                return ResourceManager.GetString("ReadOnlySolution", resourceCulture);
            }
        }
        
        public static string Recent {
            get {
                return ResourceManager.GetString("Recent", resourceCulture);
            }
        }
        
        public static string RecogniseAs24x80 {
            get {
                return ResourceManager.GetString("RecogniseAs24x80", resourceCulture);
            }
        }
        
        public static string RecogniseCheckBoxes {
            get {
                return ResourceManager.GetString("RecogniseCheckBoxes", resourceCulture);
            }
        }
        
        public static string RecogniseComboBoxes {
            get {
                return ResourceManager.GetString("RecogniseComboBoxes", resourceCulture);
            }
        }
        
        public static string RecogniseCommandCombos {
            get {
                return ResourceManager.GetString("RecogniseCommandCombos", resourceCulture);
            }
        }
        
        public static string RecogniseDateCombos {
            get {
                return ResourceManager.GetString("RecogniseDateCombos", resourceCulture);
            }
        }
        
        public static string RecogniseGrids {
            get {
                return ResourceManager.GetString("RecogniseGrids", resourceCulture);
            }
        }
        
        public static string RecogniseHyperlinks {
            get {
                return ResourceManager.GetString("RecogniseHyperlinks", resourceCulture);
            }
        }
        
        public static string RecogniseLines {
            get {
                return ResourceManager.GetString("RecogniseLines", resourceCulture);
            }
        }
        
        public static string RecogniseMenus {
            get {
                return ResourceManager.GetString("RecogniseMenus", resourceCulture);
            }
        }
        
        public static string RecogniseMLEs {
            get {
                return ResourceManager.GetString("RecogniseMLEs", resourceCulture);
            }
        }
        
        public static string RecogniseOptionButtons {
            get {
                return ResourceManager.GetString("RecogniseOptionButtons", resourceCulture);
            }
        }
        
        public static string RecognisePromptButtons {
            get {
                return ResourceManager.GetString("RecognisePromptButtons", resourceCulture);
            }
        }
        
        public static string RecogniseUpDowns {
            get {
                return ResourceManager.GetString("RecogniseUpDowns", resourceCulture);
            }
        }
        
        public static string RecogniseURLs {
            get {
                return ResourceManager.GetString("RecogniseURLs", resourceCulture);
            }
        }
        
        public static string Recognition {
            get {
                return ResourceManager.GetString("Recognition", resourceCulture);
            }
        }
        
        public static string RecognizedAs {
            get {
                return ResourceManager.GetString("RecognizedAs", resourceCulture);
            }
        }
        
        public static string RecordFormat {
            get {
                return ResourceManager.GetString("RecordFormat", resourceCulture);
            }
        }
        
        public static string RecordFormatName {
            get {
                return ResourceManager.GetString("RecordFormatName", resourceCulture);
            }
        }
        
        public static string Recording {
            get {
                return ResourceManager.GetString("Recording", resourceCulture);
            }
        }
        
        public static string Recordset {
            get {
                return ResourceManager.GetString("Recordset", resourceCulture);
            }
        }
        
        public static string RectangleCoords {
            get {
                return ResourceManager.GetString("RectangleCoords", resourceCulture);
            }
        }
        
        public static string RefreshAllToolTip {
            get {
                return ResourceManager.GetString("RefreshAllToolTip", resourceCulture);
            }
        }
        
        public static string RefreshToolTip {
            get {
                return ResourceManager.GetString("RefreshToolTip", resourceCulture);
            }
        }
        
        public static string Regional {
            get {
                return ResourceManager.GetString("Regional", resourceCulture);
            }
        }
        
        public static string RegionalDescription {
            get {
                return ResourceManager.GetString("RegionalDescription", resourceCulture);
            }
        }
        
        public static string RegisterLocalLicense {
            get {
                return ResourceManager.GetString("RegisterLocalLicense", resourceCulture);
            }
        }
        
        public static string RegistrationCode {
            get {
                return ResourceManager.GetString("RegistrationCode", resourceCulture);
            }
        }
        
        public static string RemindMeLater {
            get {
                return ResourceManager.GetString("RemindMeLater", resourceCulture);
            }
        }
        
        public static string RemoteCertificateNameMismatch {
            get {
                return ResourceManager.GetString("RemoteCertificateNameMismatch", resourceCulture);
            }
        }
        
        public static string RemoteCertificateNotAvailable {
            get {
                return ResourceManager.GetString("RemoteCertificateNotAvailable", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemoveAll {
            get {
                return ResourceManager.GetString("RemoveAll", resourceCulture);
            }
        }
        
        public static string RemoveFolder {
            get {
                return ResourceManager.GetString("RemoveFolder", resourceCulture);
            }
        }
        
        public static string RemoveProperty {
            get {
                return ResourceManager.GetString("RemoveProperty", resourceCulture);
            }
        }
        
        public static string RemovePropertyToolTip {
            get {
                return ResourceManager.GetString("RemovePropertyToolTip", resourceCulture);
            }
        }
        
        public static string RemoveToolTip {
            get {
                return ResourceManager.GetString("RemoveToolTip", resourceCulture);
            }
        }
        
        public static string Rename {
            get {
                return ResourceManager.GetString("Rename", resourceCulture);
            }
        }
        
        public static string RenameDescription {
            get {
                return ResourceManager.GetString("RenameDescription", resourceCulture);
            }
        }
        
        public static string RenameTo {
            get {
                return ResourceManager.GetString("RenameTo", resourceCulture);
            }
        }
        
        public static string Reorder {
            get {
                return ResourceManager.GetString("Reorder", resourceCulture);
            }
        }
        
        public static string ReorderDescription {
            get {
                return ResourceManager.GetString("ReorderDescription", resourceCulture);
            }
        }
        
        public static string Replace {
            get {
                return ResourceManager.GetString("Replace", resourceCulture);
            }
        }
        
        public static string ReplaceEntireField {
            get {
                return ResourceManager.GetString("ReplaceEntireField", resourceCulture);
            }
        }
        
        public static string ReplaceFile {
            get {
                return ResourceManager.GetString("ReplaceFile", resourceCulture);
            }
        }
        
        public static string ReplaceMatchedPortion {
            get {
                return ResourceManager.GetString("ReplaceMatchedPortion", resourceCulture);
            }
        }
        
        public static string ReplaceString {
            get {
                return ResourceManager.GetString("ReplaceString", resourceCulture);
            }
        }
        
        public static string ReplaceWith {
            get {
                return ResourceManager.GetString("ReplaceWith", resourceCulture);
            }
        }
        
        public static string RepositoriesCannotBeSame {
            get {
                return ResourceManager.GetString("RepositoriesCannotBeSame", resourceCulture);
            }
        }
        
        public static string Repository {
            get {
                return ResourceManager.GetString("Repository", resourceCulture);
            }
        }
        
        public static string RequestHostLicense {
            get {
                return ResourceManager.GetString("RequestHostLicense", resourceCulture);
            }
        }
        
        public static string RequestHostLicenseButton {
            get {
                return ResourceManager.GetString("RequestHostLicenseButton", resourceCulture);
            }
        }
        
        public static string Rescan {
            get {
                return ResourceManager.GetString("Rescan", resourceCulture);
            }
        }
        
        public static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        public static string RespectFieldExitRequired {
            get {
                return ResourceManager.GetString("RespectFieldExitRequired", resourceCulture);
            }
        }
        
        public static string RestartingTitle {
            get {
                return ResourceManager.GetString("RestartingTitle", resourceCulture);
            }
        }
        
        public static string RestartMessage {
            get {
                return ResourceManager.GetString("RestartMessage", resourceCulture);
            }
        }
        
        public static string Results {
            get {
                return ResourceManager.GetString("Results", resourceCulture);
            }
        }
        
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        public static string ReturnType {
            get {
                return ResourceManager.GetString("ReturnType", resourceCulture);
            }
        }
        
        public static string ReverseImage {
            get {
                return ResourceManager.GetString("ReverseImage", resourceCulture);
            }
        }
        
        public static string ReverseParameterOrder {
            get {
                return ResourceManager.GetString("ReverseParameterOrder", resourceCulture);
            }
        }
        
        public static string Right {
            get {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }
        
        public static string Root {
            get {
                return ResourceManager.GetString("Root", resourceCulture);
            }
        }
        
        public static string RowColumn {
            get {
                return ResourceManager.GetString("RowColumn", resourceCulture);
            }
        }
        
        public static string RowRange {
            get {
                return ResourceManager.GetString("RowRange", resourceCulture);
            }
        }
        
        public static string RPCServer {
            get {
                return ResourceManager.GetString("RPCServer", resourceCulture);
            }
        }
        
        public static string RulesMergeMessageTemplate {
            get {
                return ResourceManager.GetString("RulesMergeMessageTemplate", resourceCulture);
            }
        }
        
        public static string Run {
            get {
                return ResourceManager.GetString("Run", resourceCulture);
            }
        }
        
        public static string RunAs {
            get {
                return ResourceManager.GetString("RunAs", resourceCulture);
            }
        }
        
        public static string RunCompatibility {
            get {
                return ResourceManager.GetString("RunCompatibility", resourceCulture);
            }
        }
        
        public static string RunnableDeprecatedConstant {
            get {
                return ResourceManager.GetString("RunnableDeprecatedConstant", resourceCulture);
            }
        }
        
        public static string RunnableDeprecatedMethod {
            get {
                return ResourceManager.GetString("RunnableDeprecatedMethod", resourceCulture);
            }
        }
        
        public static string RunnableDeprecatedProperty {
            get {
                return ResourceManager.GetString("RunnableDeprecatedProperty", resourceCulture);
            }
        }
        
        public static string RunnableNotDefined {
            get {
                return ResourceManager.GetString("RunnableNotDefined", resourceCulture);
            }
        }
        
        public static string RunnableNotYetImplementedConstant {
            get {
                return ResourceManager.GetString("RunnableNotYetImplementedConstant", resourceCulture);
            }
        }
        
        public static string RunnableNotYetImplementedMethod {
            get {
                return ResourceManager.GetString("RunnableNotYetImplementedMethod", resourceCulture);
            }
        }
        
        public static string RunnableNotYetImplementedProperty {
            get {
                return ResourceManager.GetString("RunnableNotYetImplementedProperty", resourceCulture);
            }
        }
        
        public static string RunnableObsoleteConstant {
            get {
                return ResourceManager.GetString("RunnableObsoleteConstant", resourceCulture);
            }
        }
        
        public static string RunnableObsoleteMethod {
            get {
                return ResourceManager.GetString("RunnableObsoleteMethod", resourceCulture);
            }
        }
        
        public static string RunnableObsoleteProperty {
            get {
                return ResourceManager.GetString("RunnableObsoleteProperty", resourceCulture);
            }
        }
        
        public static string Runtime {
            get {
                return ResourceManager.GetString("Runtime", resourceCulture);
            }
        }
        
        public static string RuntimeError {
            get {
                return ResourceManager.GetString("RuntimeError", resourceCulture);
            }
        }
        
        public static string Sample {
            get {
                return ResourceManager.GetString("Sample", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveAs {
            get {
                return ResourceManager.GetString("SaveAs", resourceCulture);
            }
        }
        
        public static string SaveFormAs {
            get {
                return ResourceManager.GetString("SaveFormAs", resourceCulture);
            }
        }
        
        public static string SaveFormDescription {
            get {
                return ResourceManager.GetString("SaveFormDescription", resourceCulture);
            }
        }
        
        public static string SaveFormOptionsDescription {
            get {
                return ResourceManager.GetString("SaveFormOptionsDescription", resourceCulture);
            }
        }
        
        public static string SaveHostFile {
            get {
                return ResourceManager.GetString("SaveHostFile", resourceCulture);
            }
        }
        
        public static string SaveHostFileTitle {
            get {
                return ResourceManager.GetString("SaveHostFileTitle", resourceCulture);
            }
        }
        
        public static string SaveHostFileToolTip {
            get {
                return ResourceManager.GetString("SaveHostFileToolTip", resourceCulture);
            }
        }
        
        public static string SavePassword {
            get {
                return ResourceManager.GetString("SavePassword", resourceCulture);
            }
        }
        
        public static string SaveTitle {
            get {
                return ResourceManager.GetString("SaveTitle", resourceCulture);
            }
        }
        
        public static string Scaling {
            get {
                return ResourceManager.GetString("Scaling", resourceCulture);
            }
        }
        
        public static string ScalingDescription {
            get {
                return ResourceManager.GetString("ScalingDescription", resourceCulture);
            }
        }
        
        public static string Scheme {
            get {
                return ResourceManager.GetString("Scheme", resourceCulture);
            }
        }
        
        public static string SchemeBackground {
            get {
                return ResourceManager.GetString("SchemeBackground", resourceCulture);
            }
        }
        
        public static string SchemeBackgroundDescription {
            get {
                return ResourceManager.GetString("SchemeBackgroundDescription", resourceCulture);
            }
        }
        
        public static string SchemeForeground {
            get {
                return ResourceManager.GetString("SchemeForeground", resourceCulture);
            }
        }
        
        public static string SchemeForegroundDescription {
            get {
                return ResourceManager.GetString("SchemeForegroundDescription", resourceCulture);
            }
        }
        
        public static string SchemeName {
            get {
                return ResourceManager.GetString("SchemeName", resourceCulture);
            }
        }
        
        public static string SchemeProperties {
            get {
                return ResourceManager.GetString("SchemeProperties", resourceCulture);
            }
        }
        
        public static string Schemes {
            get {
                return ResourceManager.GetString("Schemes", resourceCulture);
            }
        }
        
        public static string Screen {
            get {
                return ResourceManager.GetString("Screen", resourceCulture);
            }
        }
        
        public static string ScreenCapture {
            get {
                return ResourceManager.GetString("ScreenCapture", resourceCulture);
            }
        }
        
        public static string ScreenConflictDescription1 {
            get {
                return ResourceManager.GetString("ScreenConflictDescription1", resourceCulture);
            }
        }
        
        public static string ScreenConflictDescription2 {
            get {
                return ResourceManager.GetString("ScreenConflictDescription2", resourceCulture);
            }
        }
        
        public static string ScreenFileName {
            get {
                return ResourceManager.GetString("ScreenFileName", resourceCulture);
            }
        }
        
        public static string ScreenID {
            get {
                return ResourceManager.GetString("ScreenID", resourceCulture);
            }
        }
        
        public static string ScreenIdentification {
            get {
                return ResourceManager.GetString("ScreenIdentification", resourceCulture);
            }
        }
        
        public static string ScreenInfo {
            get {
                return ResourceManager.GetString("ScreenInfo", resourceCulture);
            }
        }
        
        public static string ScreenMatchesMultiple {
            get {
                return ResourceManager.GetString("ScreenMatchesMultiple", resourceCulture);
            }
        }
        
        public static string ScreenOverrideConflict {
            get {
                return ResourceManager.GetString("ScreenOverrideConflict", resourceCulture);
            }
        }
        
        public static string ScreenResolution {
            get {
                return ResourceManager.GetString("ScreenResolution", resourceCulture);
            }
        }
        
        public static string ScreenResolutionToolTip {
            get {
                return ResourceManager.GetString("ScreenResolutionToolTip", resourceCulture);
            }
        }
        
        public static string ScreenSize {
            get {
                return ResourceManager.GetString("ScreenSize", resourceCulture);
            }
        }
        
        public static string ScreenTools {
            get {
                return ResourceManager.GetString("ScreenTools", resourceCulture);
            }
        }
        
        public static string Script {
            get {
                return ResourceManager.GetString("Script", resourceCulture);
            }
        }
        
        public static string ScriptLanguage {
            get {
                return ResourceManager.GetString("ScriptLanguage", resourceCulture);
            }
        }
    }
}
