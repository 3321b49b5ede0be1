namespace ixrinia.Resources {
    using System;
    
    
    public partial class UIStrings {

        public static string MenuMergeRepository {
            get {
                return ResourceManager.GetString("MenuMergeRepository", resourceCulture);
            }
        }

        public static string MenuMobile {
            get {
                return ResourceManager.GetString("MenuMobile", resourceCulture);
            }
        }

        public static string MenuMoveDown {
            get {
                return ResourceManager.GetString("MenuMoveDown", resourceCulture);
            }
        }

        public static string MenuMoveUp {
            get {
                return ResourceManager.GetString("MenuMoveUp", resourceCulture);
            }
        }

        public static string MenuNavigateBackward {
            get {
                return ResourceManager.GetString("MenuNavigateBackward", resourceCulture);
            }
        }

        public static string MenuNavigateForward {
            get {
                return ResourceManager.GetString("MenuNavigateForward", resourceCulture);
            }
        }

        public static string MenuNew {
            get {
                return ResourceManager.GetString("MenuNew", resourceCulture);
            }
        }

        public static string MenuNewAddedForm {
            get {
                return ResourceManager.GetString("MenuNewAddedForm", resourceCulture);
            }
        }

        public static string MenuNewAppGraph {
            get {
                return ResourceManager.GetString("MenuNewAppGraph", resourceCulture);
            }
        }

        public static string MenuNewHostForm {
            get {
                return ResourceManager.GetString("MenuNewHostForm", resourceCulture);
            }
        }

        public static string MenuNewMacro {
            get {
                return ResourceManager.GetString("MenuNewMacro", resourceCulture);
            }
        }

        public static string MenuNewMasterForm {
            get {
                return ResourceManager.GetString("MenuNewMasterForm", resourceCulture);
            }
        }

        public static string MenuNewScript {
            get {
                return ResourceManager.GetString("MenuNewScript", resourceCulture);
            }
        }

        public static string MenuNewSolution {
            get {
                return ResourceManager.GetString("MenuNewSolution", resourceCulture);
            }
        }

        public static string MenuNoArea {
            get {
                return ResourceManager.GetString("MenuNoArea", resourceCulture);
            }
        }

        public static string MenuOpen {
            get {
                return ResourceManager.GetString("MenuOpen", resourceCulture);
            }
        }

        public static string MenuOpenAppGraph {
            get {
                return ResourceManager.GetString("MenuOpenAppGraph", resourceCulture);
            }
        }

        public static string MenuOpenNode {
            get {
                return ResourceManager.GetString("MenuOpenNode", resourceCulture);
            }
        }

        public static string MenuOpenSolution {
            get {
                return ResourceManager.GetString("MenuOpenSolution", resourceCulture);
            }
        }

        public static string MenuOptions {
            get {
                return ResourceManager.GetString("MenuOptions", resourceCulture);
            }
        }

        public static string MenuOrder {
            get {
                return ResourceManager.GetString("MenuOrder", resourceCulture);
            }
        }

        public static string MenuOrderBackward {
            get {
                return ResourceManager.GetString("MenuOrderBackward", resourceCulture);
            }
        }

        public static string MenuOrderBasedOnLayout {
            get {
                return ResourceManager.GetString("MenuOrderBasedOnLayout", resourceCulture);
            }
        }

        public static string MenuOrderForward {
            get {
                return ResourceManager.GetString("MenuOrderForward", resourceCulture);
            }
        }

        public static string MenuOrderToBack {
            get {
                return ResourceManager.GetString("MenuOrderToBack", resourceCulture);
            }
        }

        public static string MenuOrderToFront {
            get {
                return ResourceManager.GetString("MenuOrderToFront", resourceCulture);
            }
        }

        public static string MenuPaste {
            get {
                return ResourceManager.GetString("MenuPaste", resourceCulture);
            }
        }

        public static string MenuPercentage {
            get {
                return ResourceManager.GetString("MenuPercentage", resourceCulture);
            }
        }

        public static string MenuPixels {
            get {
                return ResourceManager.GetString("MenuPixels", resourceCulture);
            }
        }

        public static string MenuPlayStep {
            get {
                return ResourceManager.GetString("MenuPlayStep", resourceCulture);
            }
        }

        public static string MenuPlayTransaction {
            get {
                return ResourceManager.GetString("MenuPlayTransaction", resourceCulture);
            }
        }

        public static string MenuPreviewChrome {
            get {
                return ResourceManager.GetString("MenuPreviewChrome", resourceCulture);
            }
        }

        public static string MenuPreviewFirefox {
            get {
                return ResourceManager.GetString("MenuPreviewFirefox", resourceCulture);
            }
        }

        public static string MenuPreviewIE {
            get {
                return ResourceManager.GetString("MenuPreviewIE", resourceCulture);
            }
        }

        public static string MenuPreviewMobile {
            get {
                return ResourceManager.GetString("MenuPreviewMobile", resourceCulture);
            }
        }

        public static string MenuPreviewSafari {
            get {
                return ResourceManager.GetString("MenuPreviewSafari", resourceCulture);
            }
        }

        public static string MenuPreviewSmartframe {
            get {
                return ResourceManager.GetString("MenuPreviewSmartframe", resourceCulture);
            }
        }

        public static string MenuPrint {
            get {
                return ResourceManager.GetString("MenuPrint", resourceCulture);
            }
        }

        public static string MenuPrintMacro {
            get {
                return ResourceManager.GetString("MenuPrintMacro", resourceCulture);
            }
        }

        public static string MenuProductHelp {
            get {
                return ResourceManager.GetString("MenuProductHelp", resourceCulture);
            }
        }

        public static string MenuRecentFiles {
            get {
                return ResourceManager.GetString("MenuRecentFiles", resourceCulture);
            }
        }

        public static string MenuRecentSolutions {
            get {
                return ResourceManager.GetString("MenuRecentSolutions", resourceCulture);
            }
        }

        public static string MenuRedo {
            get {
                return ResourceManager.GetString("MenuRedo", resourceCulture);
            }
        }

        public static string MenuReload {
            get {
                return ResourceManager.GetString("MenuReload", resourceCulture);
            }
        }

        public static string MenuRemoveActiveSession {
            get {
                return ResourceManager.GetString("MenuRemoveActiveSession", resourceCulture);
            }
        }

        public static string MenuRenameNode {
            get {
                return ResourceManager.GetString("MenuRenameNode", resourceCulture);
            }
        }

        public static string MenuReorder {
            get {
                return ResourceManager.GetString("MenuReorder", resourceCulture);
            }
        }

        public static string MenuReorderDown {
            get {
                return ResourceManager.GetString("MenuReorderDown", resourceCulture);
            }
        }

        public static string MenuReorderUp {
            get {
                return ResourceManager.GetString("MenuReorderUp", resourceCulture);
            }
        }

        public static string MenuReplace {
            get {
                return ResourceManager.GetString("MenuReplace", resourceCulture);
            }
        }

        public static string MenuRepository {
            get {
                return ResourceManager.GetString("MenuRepository", resourceCulture);
            }
        }

        public static string MenuResetUsage {
            get {
                return ResourceManager.GetString("MenuResetUsage", resourceCulture);
            }
        }

        public static string MenuRunRunnable {
            get {
                return ResourceManager.GetString("MenuRunRunnable", resourceCulture);
            }
        }

        public static string MenuRunSolution {
            get {
                return ResourceManager.GetString("MenuRunSolution", resourceCulture);
            }
        }

        public static string MenuRunSolutionWPF {
            get {
                return ResourceManager.GetString("MenuRunSolutionWPF", resourceCulture);
            }
        }

        public static string MenuRunToCursor {
            get {
                return ResourceManager.GetString("MenuRunToCursor", resourceCulture);
            }
        }

        public static string Menus {
            get {
                return ResourceManager.GetString("Menus", resourceCulture);
            }
        }

        public static string MenuSave {
            get {
                return ResourceManager.GetString("MenuSave", resourceCulture);
            }
        }

        public static string MenuSaveAll {
            get {
                return ResourceManager.GetString("MenuSaveAll", resourceCulture);
            }
        }

        public static string MenuSaveAs {
            get {
                return ResourceManager.GetString("MenuSaveAs", resourceCulture);
            }
        }

        public static string MenusDescription {
            get {
                return ResourceManager.GetString("MenusDescription", resourceCulture);
            }
        }

        public static string MenuSelectAll {
            get {
                return ResourceManager.GetString("MenuSelectAll", resourceCulture);
            }
        }

        public static string MenuSelectColumn {
            get {
                return ResourceManager.GetString("MenuSelectColumn", resourceCulture);
            }
        }

        public static string MenuSelectPicture {
            get {
                return ResourceManager.GetString("MenuSelectPicture", resourceCulture);
            }
        }

        public static string MenuSession {
            get {
                return ResourceManager.GetString("MenuSession", resourceCulture);
            }
        }

        public static string MenuSetAsRoot {
            get {
                return ResourceManager.GetString("MenuSetAsRoot", resourceCulture);
            }
        }

        public static string MenuSetDefaultScreenID {
            get {
                return ResourceManager.GetString("MenuSetDefaultScreenID", resourceCulture);
            }
        }

        public static string MenuShow {
            get {
                return ResourceManager.GetString("MenuShow", resourceCulture);
            }
        }

        public static string MenuShowAlignmentToolBar {
            get {
                return ResourceManager.GetString("MenuShowAlignmentToolBar", resourceCulture);
            }
        }

        public static string MenuShowBrowserToolBar {
            get {
                return ResourceManager.GetString("MenuShowBrowserToolBar", resourceCulture);
            }
        }

        public static string MenuShowColumnsEditor {
            get {
                return ResourceManager.GetString("MenuShowColumnsEditor", resourceCulture);
            }
        }

        public static string MenuShowDebuggingToolBar {
            get {
                return ResourceManager.GetString("MenuShowDebuggingToolBar", resourceCulture);
            }
        }

        public static string MenuShowGroupsEditor {
            get {
                return ResourceManager.GetString("MenuShowGroupsEditor", resourceCulture);
            }
        }

        public static string MenuShowHiddenFields {
            get {
                return ResourceManager.GetString("MenuShowHiddenFields", resourceCulture);
            }
        }

        public static string MenuShowHostDatabase {
            get {
                return ResourceManager.GetString("MenuShowHostDatabase", resourceCulture);
            }
        }

        public static string MenuShowItemsEditor {
            get {
                return ResourceManager.GetString("MenuShowItemsEditor", resourceCulture);
            }
        }

        public static string MenuShowMacroEditorToolBar {
            get {
                return ResourceManager.GetString("MenuShowMacroEditorToolBar", resourceCulture);
            }
        }

        public static string MenuShowNextAction {
            get {
                return ResourceManager.GetString("MenuShowNextAction", resourceCulture);
            }
        }

        public static string MenuShowNodesEditor {
            get {
                return ResourceManager.GetString("MenuShowNodesEditor", resourceCulture);
            }
        }

        public static string MenuShowOrderToolBar {
            get {
                return ResourceManager.GetString("MenuShowOrderToolBar", resourceCulture);
            }
        }

        public static string MenuShowOutput {
            get {
                return ResourceManager.GetString("MenuShowOutput", resourceCulture);
            }
        }

        public static string MenuShowProperties {
            get {
                return ResourceManager.GetString("MenuShowProperties", resourceCulture);
            }
        }

        public static string MenuShowRulers {
            get {
                return ResourceManager.GetString("MenuShowRulers", resourceCulture);
            }
        }

        public static string MenuShowSpacingToolBar {
            get {
                return ResourceManager.GetString("MenuShowSpacingToolBar", resourceCulture);
            }
        }

        public static string MenuShowTabOrder {
            get {
                return ResourceManager.GetString("MenuShowTabOrder", resourceCulture);
            }
        }

        public static string MenuShowTabPagesEditor {
            get {
                return ResourceManager.GetString("MenuShowTabPagesEditor", resourceCulture);
            }
        }

        public static string MenuShowToolBox {
            get {
                return ResourceManager.GetString("MenuShowToolBox", resourceCulture);
            }
        }

        public static string MenuSize {
            get {
                return ResourceManager.GetString("MenuSize", resourceCulture);
            }
        }

        public static string MenuSizeSameBoth {
            get {
                return ResourceManager.GetString("MenuSizeSameBoth", resourceCulture);
            }
        }

        public static string MenuSizeSameHeight {
            get {
                return ResourceManager.GetString("MenuSizeSameHeight", resourceCulture);
            }
        }

        public static string MenuSizeSameWidth {
            get {
                return ResourceManager.GetString("MenuSizeSameWidth", resourceCulture);
            }
        }

        public static string MenuSmartframe {
            get {
                return ResourceManager.GetString("MenuSmartframe", resourceCulture);
            }
        }

        public static string MenuSmartframeWPF {
            get {
                return ResourceManager.GetString("MenuSmartframeWPF", resourceCulture);
            }
        }

        public static string MenuSnapTo {
            get {
                return ResourceManager.GetString("MenuSnapTo", resourceCulture);
            }
        }

        public static string MenuSnapToBaseline {
            get {
                return ResourceManager.GetString("MenuSnapToBaseline", resourceCulture);
            }
        }

        public static string MenuSnapToCenter {
            get {
                return ResourceManager.GetString("MenuSnapToCenter", resourceCulture);
            }
        }

        public static string MenuSnapToEdges {
            get {
                return ResourceManager.GetString("MenuSnapToEdges", resourceCulture);
            }
        }

        public static string MenuSnapToEvenSpacing {
            get {
                return ResourceManager.GetString("MenuSnapToEvenSpacing", resourceCulture);
            }
        }

        public static string MenuSnapToRulerGuides {
            get {
                return ResourceManager.GetString("MenuSnapToRulerGuides", resourceCulture);
            }
        }

        public static string MenuSortAlphabetical {
            get {
                return ResourceManager.GetString("MenuSortAlphabetical", resourceCulture);
            }
        }

        public static string MenuSortCategorized {
            get {
                return ResourceManager.GetString("MenuSortCategorized", resourceCulture);
            }
        }

        public static string MenuStartMacro {
            get {
                return ResourceManager.GetString("MenuStartMacro", resourceCulture);
            }
        }

        public static string MenuStartPage {
            get {
                return ResourceManager.GetString("MenuStartPage", resourceCulture);
            }
        }

        public static string MenuStartRecording {
            get {
                return ResourceManager.GetString("MenuStartRecording", resourceCulture);
            }
        }

        public static string MenuStartupSession {
            get {
                return ResourceManager.GetString("MenuStartupSession", resourceCulture);
            }
        }

        public static string MenuStepInto {
            get {
                return ResourceManager.GetString("MenuStepInto", resourceCulture);
            }
        }

        public static string MenuStepOut {
            get {
                return ResourceManager.GetString("MenuStepOut", resourceCulture);
            }
        }

        public static string MenuStepOver {
            get {
                return ResourceManager.GetString("MenuStepOver", resourceCulture);
            }
        }

        public static string MenuStop {
            get {
                return ResourceManager.GetString("MenuStop", resourceCulture);
            }
        }

        public static string MenuStopRecording {
            get {
                return ResourceManager.GetString("MenuStopRecording", resourceCulture);
            }
        }

        public static string MenuStopTransaction {
            get {
                return ResourceManager.GetString("MenuStopTransaction", resourceCulture);
            }
        }

        public static string MenuSupport {
            get {
                return ResourceManager.GetString("MenuSupport", resourceCulture);
            }
        }

        public static string MenuThinClientsOnly {
            get {
                return ResourceManager.GetString("MenuThinClientsOnly", resourceCulture);
            }
        }

        public static string MenuToggleBreakpoint {
            get {
                return ResourceManager.GetString("MenuToggleBreakpoint", resourceCulture);
            }
        }

        public static string MenuToolBars {
            get {
                return ResourceManager.GetString("MenuToolBars", resourceCulture);
            }
        }

        public static string MenuToolBarSize {
            get {
                return ResourceManager.GetString("MenuToolBarSize", resourceCulture);
            }
        }

        public static string MenuToolBarSizeLarge {
            get {
                return ResourceManager.GetString("MenuToolBarSizeLarge", resourceCulture);
            }
        }

        public static string MenuToolBarSizeMedium {
            get {
                return ResourceManager.GetString("MenuToolBarSizeMedium", resourceCulture);
            }
        }

        public static string MenuToolBarSizeSmall {
            get {
                return ResourceManager.GetString("MenuToolBarSizeSmall", resourceCulture);
            }
        }

        public static string MenuTools {
            get {
                return ResourceManager.GetString("MenuTools", resourceCulture);
            }
        }

        public static string MenuTransaction {
            get {
                return ResourceManager.GetString("MenuTransaction", resourceCulture);
            }
        }

        public static string MenuTransactionRecorder {
            get {
                return ResourceManager.GetString("MenuTransactionRecorder", resourceCulture);
            }
        }

        public static string MenuUncommentRow {
            get {
                return ResourceManager.GetString("MenuUncommentRow", resourceCulture);
            }
        }

        public static string MenuUndo {
            get {
                return ResourceManager.GetString("MenuUndo", resourceCulture);
            }
        }

        public static string MenuUnlockControls {
            get {
                return ResourceManager.GetString("MenuUnlockControls", resourceCulture);
            }
        }

        public static string MenuVerifyCompatibility {
            get {
                return ResourceManager.GetString("MenuVerifyCompatibility", resourceCulture);
            }
        }

        public static string MenuVerifyForms {
            get {
                return ResourceManager.GetString("MenuVerifyForms", resourceCulture);
            }
        }

        public static string MenuVertSpacing {
            get {
                return ResourceManager.GetString("MenuVertSpacing", resourceCulture);
            }
        }

        public static string MenuVertSpacingDecrease {
            get {
                return ResourceManager.GetString("MenuVertSpacingDecrease", resourceCulture);
            }
        }

        public static string MenuVertSpacingIncrease {
            get {
                return ResourceManager.GetString("MenuVertSpacingIncrease", resourceCulture);
            }
        }

        public static string MenuVertSpacingMakeEqual {
            get {
                return ResourceManager.GetString("MenuVertSpacingMakeEqual", resourceCulture);
            }
        }

        public static string MenuVertSpacingRemove {
            get {
                return ResourceManager.GetString("MenuVertSpacingRemove", resourceCulture);
            }
        }

        public static string MenuView {
            get {
                return ResourceManager.GetString("MenuView", resourceCulture);
            }
        }

        public static string MenuWebServicesDescription {
            get {
                return ResourceManager.GetString("MenuWebServicesDescription", resourceCulture);
            }
        }

        public static string MenuWhatsNew {
            get {
                return ResourceManager.GetString("MenuWhatsNew", resourceCulture);
            }
        }

        public static string Merge {
            get {
                return ResourceManager.GetString("Merge", resourceCulture);
            }
        }

        public static string MergeRepositoryTitle {
            get {
                return ResourceManager.GetString("MergeRepositoryTitle", resourceCulture);
            }
        }

        public static string MergeSummaryTitle {
            get {
                return ResourceManager.GetString("MergeSummaryTitle", resourceCulture);
            }
        }

        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }

        public static string MessageCategories {
            get {
                return ResourceManager.GetString("MessageCategories", resourceCulture);
            }
        }

        public static string MessageDigest {
            get {
                return ResourceManager.GetString("MessageDigest", resourceCulture);
            }
        }

        public static string MessageHelp {
            get {
                return ResourceManager.GetString("MessageHelp", resourceCulture);
            }
        }

        public static string MessageQueueLibrary {
            get {
                return ResourceManager.GetString("MessageQueueLibrary", resourceCulture);
            }
        }

        public static string MessageQueueName {
            get {
                return ResourceManager.GetString("MessageQueueName", resourceCulture);
            }
        }

        public static string MessageRepeatCount {
            get {
                return ResourceManager.GetString("MessageRepeatCount", resourceCulture);
            }
        }

        public static string Milliseconds {
            get {
                return ResourceManager.GetString("Milliseconds", resourceCulture);
            }
        }

        public static string Minimized {
            get {
                return ResourceManager.GetString("Minimized", resourceCulture);
            }
        }

        public static string Miscellaneous {
            get {
                return ResourceManager.GetString("Miscellaneous", resourceCulture);
            }
        }

        public static string MissingFileMessageIndicator {
            get {
                return ResourceManager.GetString("MissingFileMessageIndicator", resourceCulture);
            }
        }

        public static string MissingFiles {
            get {
                return ResourceManager.GetString("MissingFiles", resourceCulture);
            }
        }

        public static string MobileClients {
            get {
                return ResourceManager.GetString("MobileClients", resourceCulture);
            }
        }

        public static string MobilePreview {
            get {
                return ResourceManager.GetString("MobilePreview", resourceCulture);
            }
        }

        public static string ModifiedByPrompt {
            get {
                return ResourceManager.GetString("ModifiedByPrompt", resourceCulture);
            }
        }

        public static string Monochromatic {
            get {
                return ResourceManager.GetString("Monochromatic", resourceCulture);
            }
        }

        public static string MoveBottomToolTip {
            get {
                return ResourceManager.GetString("MoveBottomToolTip", resourceCulture);
            }
        }

        public static string MoveDownToolTip {
            get {
                return ResourceManager.GetString("MoveDownToolTip", resourceCulture);
            }
        }

        public static string MoveTopToolTip {
            get {
                return ResourceManager.GetString("MoveTopToolTip", resourceCulture);
            }
        }

        public static string MoveUpToolTip {
            get {
                return ResourceManager.GetString("MoveUpToolTip", resourceCulture);
            }
        }

        public static string MultipleColors {
            get {
                return ResourceManager.GetString("MultipleColors", resourceCulture);
            }
        }

        public static string MultipleColumnsOnlyInReportView {
            get {
                return ResourceManager.GetString("MultipleColumnsOnlyInReportView", resourceCulture);
            }
        }

        public static string MultiplePerField {
            get {
                return ResourceManager.GetString("MultiplePerField", resourceCulture);
            }
        }

        public static string MultipleSelected {
            get {
                return ResourceManager.GetString("MultipleSelected", resourceCulture);
            }
        }

        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }

        public static string NamedColor {
            get {
                return ResourceManager.GetString("NamedColor", resourceCulture);
            }
        }

        public static string NameIsAlreadyUsed {
            get {
                return ResourceManager.GetString("NameIsAlreadyUsed", resourceCulture);
            }
        }

        public static string NameIsInvalid {
            get {
                return ResourceManager.GetString("NameIsInvalid", resourceCulture);
            }
        }

        public static string NameIsinvalidOrAlreadyUsed {
            get {
                return ResourceManager.GetString("NameIsinvalidOrAlreadyUsed", resourceCulture);
            }
        }

        public static string NameIsMandatory {
            get {
                return ResourceManager.GetString("NameIsMandatory", resourceCulture);
            }
        }

        public static string NameIsReserved {
            get {
                return ResourceManager.GetString("NameIsReserved", resourceCulture);
            }
        }

        public static string NegativeSymbol {
            get {
                return ResourceManager.GetString("NegativeSymbol", resourceCulture);
            }
        }

        public static string Never {
            get {
                return ResourceManager.GetString("Never", resourceCulture);
            }
        }

        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }

        public static string NewlookLicenseError {
            get {
                return ResourceManager.GetString("NewlookLicenseError", resourceCulture);
            }
        }

        public static string NewlookPrintingErrorCaption {
            get {
                return ResourceManager.GetString("NewlookPrintingErrorCaption", resourceCulture);
            }
        }

        public static string NewlookPrintingErrorMessage {
            get {
                return ResourceManager.GetString("NewlookPrintingErrorMessage", resourceCulture);
            }
        }

        public static string NewPackageName {
            get {
                return ResourceManager.GetString("NewPackageName", resourceCulture);
            }
        }

        public static string NewPackageTitle {
            get {
                return ResourceManager.GetString("NewPackageTitle", resourceCulture);
            }
        }

        public static string NewPackageWarning {
            get {
                return ResourceManager.GetString("NewPackageWarning", resourceCulture);
            }
        }

        public static string NewSessionButton {
            get {
                return ResourceManager.GetString("NewSessionButton", resourceCulture);
            }
        }

        public static string NewSessionDialogTitle {
            get {
                return ResourceManager.GetString("NewSessionDialogTitle", resourceCulture);
            }
        }

        public static string NewSolution {
            get {
                return ResourceManager.GetString("NewSolution", resourceCulture);
            }
        }

        public static string NewsUnavailable {
            get {
                return ResourceManager.GetString("NewsUnavailable", resourceCulture);
            }
        }

        public static string NewTransaction {
            get {
                return ResourceManager.GetString("NewTransaction", resourceCulture);
            }
        }

        public static string NewVersionDeploymentMessage {
            get {
                return ResourceManager.GetString("NewVersionDeploymentMessage", resourceCulture);
            }
        }

        public static string NewVersionMessage {
            get {
                return ResourceManager.GetString("NewVersionMessage", resourceCulture);
            }
        }

        public static string NewVersionTitle {
            get {
                return ResourceManager.GetString("NewVersionTitle", resourceCulture);
            }
        }

        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }

        public static string NextField {
            get {
                return ResourceManager.GetString("NextField", resourceCulture);
            }
        }

        public static string NextMessage {
            get {
                return ResourceManager.GetString("NextMessage", resourceCulture);
            }
        }

        public static string NlFileFilter {
            get {
                return ResourceManager.GetString("NlFileFilter", resourceCulture);
            }
        }

        public static string NllFileFilter {
            get {
                return ResourceManager.GetString("NllFileFilter", resourceCulture);
            }
        }

        public static string NLV {
            get {
                return ResourceManager.GetString("NLV", resourceCulture);
            }
        }

        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }

        public static string NoArea {
            get {
                return ResourceManager.GetString("NoArea", resourceCulture);
            }
        }

        public static string NoAreasDefined {
            get {
                return ResourceManager.GetString("NoAreasDefined", resourceCulture);
            }
        }

        public static string NoConsoleMessages {
            get {
                return ResourceManager.GetString("NoConsoleMessages", resourceCulture);
            }
        }

        public static string NoErrors {
            get {
                return ResourceManager.GetString("NoErrors", resourceCulture);
            }
        }

        public static string NoGoogleMapApiKey {
            get {
                return ResourceManager.GetString("NoGoogleMapApiKey", resourceCulture);
            }
        }

        public static string NoGroupDesc {
            get {
                return ResourceManager.GetString("NoGroupDesc", resourceCulture);
            }
        }

        public static string NoIntersectingGroups {
            get {
                return ResourceManager.GetString("NoIntersectingGroups", resourceCulture);
            }
        }

        public static string NoItemSelected {
            get {
                return ResourceManager.GetString("NoItemSelected", resourceCulture);
            }
        }

        public static string NoItemsFound {
            get {
                return ResourceManager.GetString("NoItemsFound", resourceCulture);
            }
        }

        public static string NoLogFileCreated {
            get {
                return ResourceManager.GetString("NoLogFileCreated", resourceCulture);
            }
        }

        public static string NoMail {
            get {
                return ResourceManager.GetString("NoMail", resourceCulture);
            }
        }

        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }

        public static string NoPackages {
            get {
                return ResourceManager.GetString("NoPackages", resourceCulture);
            }
        }

        public static string NoRecentSolutions {
            get {
                return ResourceManager.GetString("NoRecentSolutions", resourceCulture);
            }
        }

        public static string Normal {
            get {
                return ResourceManager.GetString("Normal", resourceCulture);
            }
        }

        public static string NormalWindow {
            get {
                return ResourceManager.GetString("NormalWindow", resourceCulture);
            }
        }

        public static string NoScreenIDFields {
            get {
                return ResourceManager.GetString("NoScreenIDFields", resourceCulture);
            }
        }

        public static string NoScreens {
            get {
                return ResourceManager.GetString("NoScreens", resourceCulture);
            }
        }

        public static string NoShortcutsDefined {
            get {
                return ResourceManager.GetString("NoShortcutsDefined", resourceCulture);
            }
        }

        public static string NoShortcutsDefinedWarning {
            get {
                return ResourceManager.GetString("NoShortcutsDefinedWarning", resourceCulture);
            }
        }

        public static string NotAvailable {
            get {
                return ResourceManager.GetString("NotAvailable", resourceCulture);
            }
        }

        public static string NotEnabled {
            get {
                return ResourceManager.GetString("NotEnabled", resourceCulture);
            }
        }

        public static string NothingSelected {
            get {
                return ResourceManager.GetString("NothingSelected", resourceCulture);
            }
        }

        public static string NoThisIsADifferentScreen {
            get {
                return ResourceManager.GetString("NoThisIsADifferentScreen", resourceCulture);
            }
        }

        public static string NotifySaveScreen {
            get {
                return ResourceManager.GetString("NotifySaveScreen", resourceCulture);
            }
        }

        public static string NotYetImplemented {
            get {
                return ResourceManager.GetString("NotYetImplemented", resourceCulture);
            }
        }

        public static string NotYetImplementedAndModified {
            get {
                return ResourceManager.GetString("NotYetImplementedAndModified", resourceCulture);
            }
        }

        public static string NotYetImplementedConnection {
            get {
                return ResourceManager.GetString("NotYetImplementedConnection", resourceCulture);
            }
        }

        public static string NotYetImplementedFieldEnumValue {
            get {
                return ResourceManager.GetString("NotYetImplementedFieldEnumValue", resourceCulture);
            }
        }

        public static string NotYetImplementedFieldProperty {
            get {
                return ResourceManager.GetString("NotYetImplementedFieldProperty", resourceCulture);
            }
        }

        public static string NotYetImplementedItems {
            get {
                return ResourceManager.GetString("NotYetImplementedItems", resourceCulture);
            }
        }

        public static string NotYetImplementedMessageIndicator {
            get {
                return ResourceManager.GetString("NotYetImplementedMessageIndicator", resourceCulture);
            }
        }

        public static string NotYetImplementedValue {
            get {
                return ResourceManager.GetString("NotYetImplementedValue", resourceCulture);
            }
        }

        public static string NoVersion {
            get {
                return ResourceManager.GetString("NoVersion", resourceCulture);
            }
        }

        public static string NuGetBuildMessage {
            get {
                return ResourceManager.GetString("NuGetBuildMessage", resourceCulture);
            }
        }

        public static string NumericCombo {
            get {
                return ResourceManager.GetString("NumericCombo", resourceCulture);
            }
        }

        public static string NumericFormat {
            get {
                return ResourceManager.GetString("NumericFormat", resourceCulture);
            }
        }

        public static string NumericRangeFiltering {
            get {
                return ResourceManager.GetString("NumericRangeFiltering", resourceCulture);
            }
        }

        public static string Object {
            get {
                return ResourceManager.GetString("Object", resourceCulture);
            }
        }

        public static string ObjectFile {
            get {
                return ResourceManager.GetString("ObjectFile", resourceCulture);
            }
        }

        public static string ObjectLibrary {
            get {
                return ResourceManager.GetString("ObjectLibrary", resourceCulture);
            }
        }

        public static string Obsolete {
            get {
                return ResourceManager.GetString("Obsolete", resourceCulture);
            }
        }

        public static string ObsoleteControl {
            get {
                return ResourceManager.GetString("ObsoleteControl", resourceCulture);
            }
        }

        public static string ObsoleteFieldEnumValue {
            get {
                return ResourceManager.GetString("ObsoleteFieldEnumValue", resourceCulture);
            }
        }

        public static string ObsoleteFieldProperty {
            get {
                return ResourceManager.GetString("ObsoleteFieldProperty", resourceCulture);
            }
        }

        public static string ObsoleteItems {
            get {
                return ResourceManager.GetString("ObsoleteItems", resourceCulture);
            }
        }
    }
}
