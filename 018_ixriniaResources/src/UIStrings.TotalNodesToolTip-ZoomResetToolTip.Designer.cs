namespace ixrinia.Resources {
    using System;
    
    public partial class UIStrings {
        
                public static string TotalNodesToolTip {
            get {
                return ResourceManager.GetString("TotalNodesToolTip", resourceCulture);
            }
        }
        
        public static string TotalOverridesToolTip {
            get {
                return ResourceManager.GetString("TotalOverridesToolTip", resourceCulture);
            }
        }
        
        public static string TotalShownToolTip {
            get {
                return ResourceManager.GetString("TotalShownToolTip", resourceCulture);
            }
        }
        
        public static string TotalVisits {
            get {
                return ResourceManager.GetString("TotalVisits", resourceCulture);
            }
        }
        
        public static string TraceCommsApi {
            get {
                return ResourceManager.GetString("TraceCommsApi", resourceCulture);
            }
        }
        
        public static string TraceCompatibility {
            get {
                return ResourceManager.GetString("TraceCompatibility", resourceCulture);
            }
        }
        
        public static string TraceDatabase {
            get {
                return ResourceManager.GetString("TraceDatabase", resourceCulture);
            }
        }
        
        public static string TraceDatastream {
            get {
                return ResourceManager.GetString("TraceDatastream", resourceCulture);
            }
        }
        
        public static string TraceEventQueue {
            get {
                return ResourceManager.GetString("TraceEventQueue", resourceCulture);
            }
        }
        
        public static string TraceFieldTable {
            get {
                return ResourceManager.GetString("TraceFieldTable", resourceCulture);
            }
        }
        
        public static string TraceFocus {
            get {
                return ResourceManager.GetString("TraceFocus", resourceCulture);
            }
        }
        
        public static string TraceGeneral {
            get {
                return ResourceManager.GetString("TraceGeneral", resourceCulture);
            }
        }
        
        public static string TraceKeyboard {
            get {
                return ResourceManager.GetString("TraceKeyboard", resourceCulture);
            }
        }
        
        public static string TraceLayout {
            get {
                return ResourceManager.GetString("TraceLayout", resourceCulture);
            }
        }
        
        public static string TraceLicensing {
            get {
                return ResourceManager.GetString("TraceLicensing", resourceCulture);
            }
        }
        
        public static string TraceOpenAccess {
            get {
                return ResourceManager.GetString("TraceOpenAccess", resourceCulture);
            }
        }
        
        public static string TraceParser {
            get {
                return ResourceManager.GetString("TraceParser", resourceCulture);
            }
        }
        
        public static string TracePerformance {
            get {
                return ResourceManager.GetString("TracePerformance", resourceCulture);
            }
        }
        
        public static string TracePresentationSpace {
            get {
                return ResourceManager.GetString("TracePresentationSpace", resourceCulture);
            }
        }
        
        public static string TracePrtDatastream {
            get {
                return ResourceManager.GetString("TracePrtDatastream", resourceCulture);
            }
        }
        
        public static string TraceRecognition {
            get {
                return ResourceManager.GetString("TraceRecognition", resourceCulture);
            }
        }
        
        public static string TraceRuntime {
            get {
                return ResourceManager.GetString("TraceRuntime", resourceCulture);
            }
        }
        
        public static string TraceTelnet {
            get {
                return ResourceManager.GetString("TraceTelnet", resourceCulture);
            }
        }
        
        public static string TraceTransPlayer {
            get {
                return ResourceManager.GetString("TraceTransPlayer", resourceCulture);
            }
        }
        
        public static string TrackBar {
            get {
                return ResourceManager.GetString("TrackBar", resourceCulture);
            }
        }
        
        public static string Transaction {
            get {
                return ResourceManager.GetString("Transaction", resourceCulture);
            }
        }
        
        public static string TransactionAidKey {
            get {
                return ResourceManager.GetString("TransactionAidKey", resourceCulture);
            }
        }
        
        public static string TransactionConnect {
            get {
                return ResourceManager.GetString("TransactionConnect", resourceCulture);
            }
        }
        
        public static string TransactionDisconnect {
            get {
                return ResourceManager.GetString("TransactionDisconnect", resourceCulture);
            }
        }
        
        public static string TransactionExists {
            get {
                return ResourceManager.GetString("TransactionExists", resourceCulture);
            }
        }
        
        public static string TransactionFinished {
            get {
                return ResourceManager.GetString("TransactionFinished", resourceCulture);
            }
        }
        
        public static string TransactionInput {
            get {
                return ResourceManager.GetString("TransactionInput", resourceCulture);
            }
        }
        
        public static string TransactionLiteral {
            get {
                return ResourceManager.GetString("TransactionLiteral", resourceCulture);
            }
        }
        
        public static string TransactionMergeMessage {
            get {
                return ResourceManager.GetString("TransactionMergeMessage", resourceCulture);
            }
        }
        
        public static string TransactionNotConnected {
            get {
                return ResourceManager.GetString("TransactionNotConnected", resourceCulture);
            }
        }
        
        public static string TransactionOutput {
            get {
                return ResourceManager.GetString("TransactionOutput", resourceCulture);
            }
        }
        
        public static string TransactionPath {
            get {
                return ResourceManager.GetString("TransactionPath", resourceCulture);
            }
        }
        
        public static string TransactionRecorder {
            get {
                return ResourceManager.GetString("TransactionRecorder", resourceCulture);
            }
        }
        
        public static string TransactionRecorderToolTip {
            get {
                return ResourceManager.GetString("TransactionRecorderToolTip", resourceCulture);
            }
        }
        
        public static string Transactions {
            get {
                return ResourceManager.GetString("Transactions", resourceCulture);
            }
        }
        
        public static string TransactionStep {
            get {
                return ResourceManager.GetString("TransactionStep", resourceCulture);
            }
        }
        
        public static string TransactionStopped {
            get {
                return ResourceManager.GetString("TransactionStopped", resourceCulture);
            }
        }
        
        public static string TreeView {
            get {
                return ResourceManager.GetString("TreeView", resourceCulture);
            }
        }
        
        public static string Triadic {
            get {
                return ResourceManager.GetString("Triadic", resourceCulture);
            }
        }
        
        public static string TriggerKey {
            get {
                return ResourceManager.GetString("TriggerKey", resourceCulture);
            }
        }
        
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        public static string TypeArray {
            get {
                return ResourceManager.GetString("TypeArray", resourceCulture);
            }
        }
        
        public static string TypeCollection {
            get {
                return ResourceManager.GetString("TypeCollection", resourceCulture);
            }
        }
        
        public static string TypeObject {
            get {
                return ResourceManager.GetString("TypeObject", resourceCulture);
            }
        }
        
        public static string TypeUserDefined {
            get {
                return ResourceManager.GetString("TypeUserDefined", resourceCulture);
            }
        }
        
        public static string TypeValue {
            get {
                return ResourceManager.GetString("TypeValue", resourceCulture);
            }
        }
        
        public static string TypeValueReadOnly {
            get {
                return ResourceManager.GetString("TypeValueReadOnly", resourceCulture);
            }
        }
        
        public static string UnableToCheckForUpdates {
            get {
                return ResourceManager.GetString("UnableToCheckForUpdates", resourceCulture);
            }
        }
        
        public static string UnableToCreateMaterialScheme {
            get {
                return ResourceManager.GetString("UnableToCreateMaterialScheme", resourceCulture);
            }
        }
        
        public static string UnableToInstallCertificate {
            get {
                return ResourceManager.GetString("UnableToInstallCertificate", resourceCulture);
            }
        }
        
        public static string UnableToLoadDeployment {
            get {
                return ResourceManager.GetString("UnableToLoadDeployment", resourceCulture);
            }
        }
        
        public static string UnableToLoadRepository {
            get {
                return ResourceManager.GetString("UnableToLoadRepository", resourceCulture);
            }
        }
        
        public static string UnableToLoadSolution {
            get {
                return ResourceManager.GetString("UnableToLoadSolution", resourceCulture);
            }
        }
        
        public static string UnableToOpenFolder {
            get {
                return ResourceManager.GetString("UnableToOpenFolder", resourceCulture);
            }
        }
        
        public static string UnableToRetrieveSourceFile {
            get {
                return ResourceManager.GetString("UnableToRetrieveSourceFile", resourceCulture);
            }
        }
        
        public static string UnableToSaveDeployment {
            get {
                return ResourceManager.GetString("UnableToSaveDeployment", resourceCulture);
            }
        }
        
        public static string Unchecked {
            get {
                return ResourceManager.GetString("Unchecked", resourceCulture);
            }
        }
        
        public static string UncheckedChoice {
            get {
                return ResourceManager.GetString("UncheckedChoice", resourceCulture);
            }
        }
        
        public static string UncheckedValueColumn {
            get {
                return ResourceManager.GetString("UncheckedValueColumn", resourceCulture);
            }
        }
        
        public static string UnexpectedDisconnect {
            get {
                return ResourceManager.GetString("UnexpectedDisconnect", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string UnknownAuthor {
            get {
                return ResourceManager.GetString("UnknownAuthor", resourceCulture);
            }
        }
        
        public static string UnknownEnumValue {
            get {
                return ResourceManager.GetString("UnknownEnumValue", resourceCulture);
            }
        }
        
        public static string UnknownFieldProperty {
            get {
                return ResourceManager.GetString("UnknownFieldProperty", resourceCulture);
            }
        }
        
        public static string UnknownLocation {
            get {
                return ResourceManager.GetString("UnknownLocation", resourceCulture);
            }
        }
        
        public static string UnknownNextStepName {
            get {
                return ResourceManager.GetString("UnknownNextStepName", resourceCulture);
            }
        }
        
        public static string UnknownScreenProperty {
            get {
                return ResourceManager.GetString("UnknownScreenProperty", resourceCulture);
            }
        }
        
        public static string UnknownStepFormName {
            get {
                return ResourceManager.GetString("UnknownStepFormName", resourceCulture);
            }
        }
        
        public static string UnknownTransactionStartFormName {
            get {
                return ResourceManager.GetString("UnknownTransactionStartFormName", resourceCulture);
            }
        }
        
        public static string UnlockCode {
            get {
                return ResourceManager.GetString("UnlockCode", resourceCulture);
            }
        }
        
        public static string UnnamedField {
            get {
                return ResourceManager.GetString("UnnamedField", resourceCulture);
            }
        }
        
        public static string UnsavedAppGraph {
            get {
                return ResourceManager.GetString("UnsavedAppGraph", resourceCulture);
            }
        }
        
        public static string UnsupportedFontName {
            get {
                return ResourceManager.GetString("UnsupportedFontName", resourceCulture);
            }
        }
        
        public static string UnsupportedFontNameInSettings {
            get {
                return ResourceManager.GetString("UnsupportedFontNameInSettings", resourceCulture);
            }
        }
        
        public static string UnsupportedPlatformControl {
            get {
                return ResourceManager.GetString("UnsupportedPlatformControl", resourceCulture);
            }
        }
        
        public static string UnsupportedPlatformProperty {
            get {
                return ResourceManager.GetString("UnsupportedPlatformProperty", resourceCulture);
            }
        }
        
        public static string UnsupportedSkinEnumValue {
            get {
                return ResourceManager.GetString("UnsupportedSkinEnumValue", resourceCulture);
            }
        }
        
        public static string UnsupportedSkinProperty {
            get {
                return ResourceManager.GetString("UnsupportedSkinProperty", resourceCulture);
            }
        }
        
        public static string UpdateErrorMessage {
            get {
                return ResourceManager.GetString("UpdateErrorMessage", resourceCulture);
            }
        }
        
        public static string UpdateErrorTitle {
            get {
                return ResourceManager.GetString("UpdateErrorTitle", resourceCulture);
            }
        }
        
        public static string UpdatingMessage {
            get {
                return ResourceManager.GetString("UpdatingMessage", resourceCulture);
            }
        }
        
        public static string UpDown {
            get {
                return ResourceManager.GetString("UpDown", resourceCulture);
            }
        }
        
        public static string UseAnonymousSignon {
            get {
                return ResourceManager.GetString("UseAnonymousSignon", resourceCulture);
            }
        }
        
        public static string UseCommonCredentials {
            get {
                return ResourceManager.GetString("UseCommonCredentials", resourceCulture);
            }
        }
        
        public static string UseDefaultIcon {
            get {
                return ResourceManager.GetString("UseDefaultIcon", resourceCulture);
            }
        }
        
        public static string UseExistingLocalLicenseButton {
            get {
                return ResourceManager.GetString("UseExistingLocalLicenseButton", resourceCulture);
            }
        }
        
        public static string UseExistingSchemeButton {
            get {
                return ResourceManager.GetString("UseExistingSchemeButton", resourceCulture);
            }
        }
        
        public static string UseFontsToolTip {
            get {
                return ResourceManager.GetString("UseFontsToolTip", resourceCulture);
            }
        }
        
        public static string UseHeatmapToolTip {
            get {
                return ResourceManager.GetString("UseHeatmapToolTip", resourceCulture);
            }
        }
        
        public static string UseHostPaperSize {
            get {
                return ResourceManager.GetString("UseHostPaperSize", resourceCulture);
            }
        }
        
        public static string UseKerberos {
            get {
                return ResourceManager.GetString("UseKerberos", resourceCulture);
            }
        }
        
        public static string UseLayoutClassicAbsolute {
            get {
                return ResourceManager.GetString("UseLayoutClassicAbsolute", resourceCulture);
            }
        }
        
        public static string UseMaskColor {
            get {
                return ResourceManager.GetString("UseMaskColor", resourceCulture);
            }
        }
        
        public static string UseMenuNumbers {
            get {
                return ResourceManager.GetString("UseMenuNumbers", resourceCulture);
            }
        }
        
        public static string UseOpacityToolTip {
            get {
                return ResourceManager.GetString("UseOpacityToolTip", resourceCulture);
            }
        }
        
        public static string UsePenThicknessToolTip {
            get {
                return ResourceManager.GetString("UsePenThicknessToolTip", resourceCulture);
            }
        }
        
        public static string UserAccessPolicies {
            get {
                return ResourceManager.GetString("UserAccessPolicies", resourceCulture);
            }
        }
        
        public static string UserDetails {
            get {
                return ResourceManager.GetString("UserDetails", resourceCulture);
            }
        }
        
        public static string UserInterface {
            get {
                return ResourceManager.GetString("UserInterface", resourceCulture);
            }
        }
        
        public static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
        
        public static string UsernamePrompt {
            get {
                return ResourceManager.GetString("UsernamePrompt", resourceCulture);
            }
        }
        
        public static string UserNotes {
            get {
                return ResourceManager.GetString("UserNotes", resourceCulture);
            }
        }
        
        public static string UserRepository {
            get {
                return ResourceManager.GetString("UserRepository", resourceCulture);
            }
        }
        
        public static string UseTriStateCheckBoxes {
            get {
                return ResourceManager.GetString("UseTriStateCheckBoxes", resourceCulture);
            }
        }
        
        public static string Validate {
            get {
                return ResourceManager.GetString("Validate", resourceCulture);
            }
        }
        
        public static string ValidateAndAsk {
            get {
                return ResourceManager.GetString("ValidateAndAsk", resourceCulture);
            }
        }
        
        public static string ValidCommandLineFormat {
            get {
                return ResourceManager.GetString("ValidCommandLineFormat", resourceCulture);
            }
        }
        
        public static string ValidFrom {
            get {
                return ResourceManager.GetString("ValidFrom", resourceCulture);
            }
        }
        
        public static string ValidTo {
            get {
                return ResourceManager.GetString("ValidTo", resourceCulture);
            }
        }
        
        public static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        public static string ValueInfo {
            get {
                return ResourceManager.GetString("ValueInfo", resourceCulture);
            }
        }
        
        public static string VariableInfo {
            get {
                return ResourceManager.GetString("VariableInfo", resourceCulture);
            }
        }
        
        public static string Verbose {
            get {
                return ResourceManager.GetString("Verbose", resourceCulture);
            }
        }
        
        public static string VerifyingForms {
            get {
                return ResourceManager.GetString("VerifyingForms", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string ViewFolder {
            get {
                return ResourceManager.GetString("ViewFolder", resourceCulture);
            }
        }
        
        public static string VisibleFormat {
            get {
                return ResourceManager.GetString("VisibleFormat", resourceCulture);
            }
        }
        
        public static string VisiblePrefix {
            get {
                return ResourceManager.GetString("VisiblePrefix", resourceCulture);
            }
        }
        
        public static string VisitCount {
            get {
                return ResourceManager.GetString("VisitCount", resourceCulture);
            }
        }
        
        public static string WaitPeriod {
            get {
                return ResourceManager.GetString("WaitPeriod", resourceCulture);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        public static string WarningCommandLineParameters {
            get {
                return ResourceManager.GetString("WarningCommandLineParameters", resourceCulture);
            }
        }
        
        public static string WarningDeletingPackageReference {
            get {
                return ResourceManager.GetString("WarningDeletingPackageReference", resourceCulture);
            }
        }
        
        public static string WarningDescription {
            get {
                return ResourceManager.GetString("WarningDescription", resourceCulture);
            }
        }
        
        public static string WarningLevel {
            get {
                return ResourceManager.GetString("WarningLevel", resourceCulture);
            }
        }
        
        public static string WatchTab {
            get {
                return ResourceManager.GetString("WatchTab", resourceCulture);
            }
        }
        
        public static string WebServiceMergeMessage {
            get {
                return ResourceManager.GetString("WebServiceMergeMessage", resourceCulture);
            }
        }
        
        public static string WebServices {
            get {
                return ResourceManager.GetString("WebServices", resourceCulture);
            }
        }
        
        public static string WebServicesDescription {
            get {
                return ResourceManager.GetString("WebServicesDescription", resourceCulture);
            }
        }
        
        public static string Website {
            get {
                return ResourceManager.GetString("Website", resourceCulture);
            }
        }
        
        public static string WelcomePageDescription {
            get {
                return ResourceManager.GetString("WelcomePageDescription", resourceCulture);
            }
        }
        
        public static string WelcomePageGoNext {
            get {
                return ResourceManager.GetString("WelcomePageGoNext", resourceCulture);
            }
        }
        
        public static string WelcomePageMoreDescription {
            get {
                return ResourceManager.GetString("WelcomePageMoreDescription", resourceCulture);
            }
        }
        
        public static string WelcomePageSummary {
            get {
                return ResourceManager.GetString("WelcomePageSummary", resourceCulture);
            }
        }
        
        public static string WhenDeployed {
            get {
                return ResourceManager.GetString("WhenDeployed", resourceCulture);
            }
        }
        
        public static string WhereOptionsCanBe {
            get {
                return ResourceManager.GetString("WhereOptionsCanBe", resourceCulture);
            }
        }
        
        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        public static string Windows {
            get {
                return ResourceManager.GetString("Windows", resourceCulture);
            }
        }
        
        public static string WindowsEdition {
            get {
                return ResourceManager.GetString("WindowsEdition", resourceCulture);
            }
        }
        
        public static string WindowsEditionToolTip {
            get {
                return ResourceManager.GetString("WindowsEditionToolTip", resourceCulture);
            }
        }
        
        public static string WizardCompletePageAdministratorRequired {
            get {
                return ResourceManager.GetString("WizardCompletePageAdministratorRequired", resourceCulture);
            }
        }
        
        public static string WizardCompletePageCloseMessage {
            get {
                return ResourceManager.GetString("WizardCompletePageCloseMessage", resourceCulture);
            }
        }
        
        public static string WizardCompletePageHostLicenseDescription {
            get {
                return ResourceManager.GetString("WizardCompletePageHostLicenseDescription", resourceCulture);
            }
        }
        
        public static string WizardCompletePageHostLicenseFailedDescription {
            get {
                return ResourceManager.GetString("WizardCompletePageHostLicenseFailedDescription", resourceCulture);
            }
        }
        
        public static string WizardCompletePageHostLicenseFailedSummary {
            get {
                return ResourceManager.GetString("WizardCompletePageHostLicenseFailedSummary", resourceCulture);
            }
        }
        
        public static string WizardCompletePageHostLicenseSummary {
            get {
                return ResourceManager.GetString("WizardCompletePageHostLicenseSummary", resourceCulture);
            }
        }
        
        public static string WizardCompletePageLocalLicenseDescription {
            get {
                return ResourceManager.GetString("WizardCompletePageLocalLicenseDescription", resourceCulture);
            }
        }
        
        public static string WontOverwriteExistingFileToolTip {
            get {
                return ResourceManager.GetString("WontOverwriteExistingFileToolTip", resourceCulture);
            }
        }
        
        public static string WorkstationCustLibrary {
            get {
                return ResourceManager.GetString("WorkstationCustLibrary", resourceCulture);
            }
        }
        
        public static string WorkstationCustName {
            get {
                return ResourceManager.GetString("WorkstationCustName", resourceCulture);
            }
        }
        
        public static string WSDL {
            get {
                return ResourceManager.GetString("WSDL", resourceCulture);
            }
        }
        
        public static string WSDLAddressToolTip {
            get {
                return ResourceManager.GetString("WSDLAddressToolTip", resourceCulture);
            }
        }
        
        public static string WSDLBrowser {
            get {
                return ResourceManager.GetString("WSDLBrowser", resourceCulture);
            }
        }
        
        public static string WSDLBrowserDescription {
            get {
                return ResourceManager.GetString("WSDLBrowserDescription", resourceCulture);
            }
        }
        
        public static string WSDLDocumentation {
            get {
                return ResourceManager.GetString("WSDLDocumentation", resourceCulture);
            }
        }
        
        public static string WSDLElement {
            get {
                return ResourceManager.GetString("WSDLElement", resourceCulture);
            }
        }
        
        public static string WSDLEmpty {
            get {
                return ResourceManager.GetString("WSDLEmpty", resourceCulture);
            }
        }
        
        public static string WSDLError {
            get {
                return ResourceManager.GetString("WSDLError", resourceCulture);
            }
        }
        
        public static string WSDLInput {
            get {
                return ResourceManager.GetString("WSDLInput", resourceCulture);
            }
        }
        
        public static string WSDLMessageName {
            get {
                return ResourceManager.GetString("WSDLMessageName", resourceCulture);
            }
        }
        
        public static string WSDLNamespace {
            get {
                return ResourceManager.GetString("WSDLNamespace", resourceCulture);
            }
        }
        
        public static string WSDLOperations {
            get {
                return ResourceManager.GetString("WSDLOperations", resourceCulture);
            }
        }
        
        public static string WSDLOutput {
            get {
                return ResourceManager.GetString("WSDLOutput", resourceCulture);
            }
        }
        
        public static string WSDLParameterOrder {
            get {
                return ResourceManager.GetString("WSDLParameterOrder", resourceCulture);
            }
        }
        
        public static string WSDLPorts {
            get {
                return ResourceManager.GetString("WSDLPorts", resourceCulture);
            }
        }
        
        public static string WSDLRecursive {
            get {
                return ResourceManager.GetString("WSDLRecursive", resourceCulture);
            }
        }
        
        public static string WSDLRestriction {
            get {
                return ResourceManager.GetString("WSDLRestriction", resourceCulture);
            }
        }
        
        public static string WSDLServices {
            get {
                return ResourceManager.GetString("WSDLServices", resourceCulture);
            }
        }
        
        public static string WSDLType {
            get {
                return ResourceManager.GetString("WSDLType", resourceCulture);
            }
        }
        
        public static string WSDLUrlError {
            get {
                return ResourceManager.GetString("WSDLUrlError", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        public static string YesButWithMinimalRam {
            get {
                return ResourceManager.GetString("YesButWithMinimalRam", resourceCulture);
            }
        }
        
        public static string YesThisIsCorrect {
            get {
                return ResourceManager.GetString("YesThisIsCorrect", resourceCulture);
            }
        }
        
        public static string YesToAll {
            get {
                return ResourceManager.GetString("YesToAll", resourceCulture);
            }
        }
        
        public static string YouDoNotHaveAValidLicense {
            get {
                return ResourceManager.GetString("YouDoNotHaveAValidLicense", resourceCulture);
            }
        }
        
        public static string YouHaveAValidLicense {
            get {
                return ResourceManager.GetString("YouHaveAValidLicense", resourceCulture);
            }
        }
        
        public static string Zoom {
            get {
                return ResourceManager.GetString("Zoom", resourceCulture);
            }
        }
        
        public static string ZoomInToolTip {
            get {
                return ResourceManager.GetString("ZoomInToolTip", resourceCulture);
            }
        }
        
        public static string ZoomOutToolTip {
            get {
                return ResourceManager.GetString("ZoomOutToolTip", resourceCulture);
            }
        }
        
        public static string ZoomResetToolTip {
            get {
                return ResourceManager.GetString("ZoomResetToolTip", resourceCulture);
            }
        }
        
        public static string Row {
            get {
                return ResourceManager.GetString("Row", resourceCulture);
            }
        }
        
        public static string Column {
            get {
                return ResourceManager.GetString("Column", resourceCulture);
            }
        }
        
        public static string ChangeHistoryTab {
            get {
                return ResourceManager.GetString("ChangeHistoryTab", resourceCulture);
            }
        }
        
        public static string CertificateFilesFilter {
            get {
                return ResourceManager.GetString("CertificateFilesFilter", resourceCulture);
            }
        }
        
        public static string CommandLineIsMandatory {
            get {
                return ResourceManager.GetString("CommandLineIsMandatory", resourceCulture);
            }
        }
        
        public static string MenuEnableWpfClient {
            get {
                return ResourceManager.GetString("MenuEnableWpfClient", resourceCulture);
            }
        }
        
        public static string MenuDeploymentWizard {
            get {
                return ResourceManager.GetString("MenuDeploymentWizard", resourceCulture);
            }
        }
        
        public static string MenuToggleWpfRuntime {
            get {
                return ResourceManager.GetString("MenuToggleWpfRuntime", resourceCulture);
            }
        }
        
        public static string Revision {
            get {
                return ResourceManager.GetString("Revision", resourceCulture);
            }
        }
        
        public static string Tests {
            get {
                return ResourceManager.GetString("Tests", resourceCulture);
            }
        }
    }
}
