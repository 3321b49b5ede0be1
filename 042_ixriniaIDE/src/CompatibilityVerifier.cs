/*
 * Walks every screen record in the solution's repository on a progress-dialog worker thread and
 * rebuilds each screen on its own STA thread. It checks each screen's fields, properties and
 * control names against attribute metadata for deprecation, obsolescence, platform support and
 * missing picture files. Every finding goes through the Report overloads, which build a ReportItem
 * from the shared CurrentItem and CurrentParameter state and raise ItemReported through the
 * injected dispatcher. Those properties are set just before each Report call, so the order of
 * assignments inside the verify methods decides which screen and field a finding points at. A
 * finished, uncancelled pass stores the date and version in user settings, and RemindUser compares
 * those values to decide whether to prompt again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using ixrinia.ApplicationContext;
using ixrinia.Controls;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.IDE.Dialogs;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using System.Windows.Threading;
using DateTime = System.DateTime;

namespace ixrinia.IDE
{
    /// <summary>
    /// One instance carries the state of one verification run: the Verify flags and the Current*
    /// properties are overwritten step by step as screens, fields and properties are visited.
    /// </summary>
    public class CompatibilityVerifier
    {
        /// <summary>
        /// Format template for control help links; {0} receives the control's
        /// ObjectMetaInfo.DisplayName, as filled in by IsObsoleteControl and
        /// IsControlSupportedOnPlatform.
        /// </summary>
        private const string ControlHelpUrl = 
            "http://docs.example/help/v10/#Reference/Language_Reference/Objects/{0}_control.htm";
        /// <summary>
        /// Format template for property help links; {0} receives PropertyMetaInfo.DisplayName, as
        /// filled in by the property and enum checks.
        /// </summary>
        private const string PropertyHelpUrl =
            "http://docs.example/help/v10/#Reference/Language_Reference/Properties/{0}_property.htm";

        public IDeveloperSolution Solution { get; }

        /// <summary>
        /// Copied from Verify's arguments before the worker thread starts.
        /// </summary>
        private bool VerifySmartclient { get; set; }
        private bool VerifyServer { get; set; }

        /// <summary>
        /// Attached to every ReportItem; CompatibilityWorker sets it to the screen record being
        /// checked and clears it to null before the cancellation report, so that item is tied to no
        /// screen.
        /// </summary>
        private object CurrentItem { get; set; }
        /// <summary>
        /// Attached to every ReportItem: a plain field ID while a field is being examined, or a
        /// KeyValuePair of field ID and property code once a specific property is in question.
        /// </summary>
        private object CurrentParameter { get; set; }
        /// <summary>
        /// Label built by GetFieldDetails, such as "Button (btnOk)", and inserted into the
        /// UIStrings message formats; it is refreshed for each field only after its metadata is
        /// known to be non-null.
        /// </summary>
        private string CurrentField { get; set; }
        /// <summary>
        /// Filled by PropertyTypeErrorCallback while a screen is created, reset to null before each
        /// creation, and read afterwards by ProcessTypeExceptionData.
        /// </summary>
        private List<TypeExceptionData> CurrentListTypeExceptionData { get; set;}

        /// <summary>
        /// Used by the four-argument Report overload to raise ItemReported from the worker and
        /// screen threads.
        /// </summary>
        private IDispatcher Dispatcher { get; }

        /// <summary>
        /// Raised once per finding, through the dispatcher, with a ReportItem carrying item,
        /// platform, severity, message, parameter and help link.
        /// </summary>
        public event EventHandler<ReportItemEventArgs> ItemReported;

        public CompatibilityVerifier(IDeveloperSolution solution, IDispatcher dispatcher)
        {
            Solution = solution;
            Dispatcher = dispatcher;
        }

        /// <summary>
        /// This method verifies if it's still necessary to remind user about runing compatibility report.
        /// Reminds the user if it's the first time (no versionVerified) or if the last time app was verified  
        /// for compatibility happened long ago
        /// </summary>
        public static void RemindUser(IDeveloperSolution solution, Action runReportAction)
        {
            var runNow = false;

            var settings = CompatibilityReportSettings.FromUserSettings(solution.UserSettings);
            // Any stored version other than the hard-coded one, including a settings section with
            // no version yet, triggers the reminder.
            if (settings.VersionVerified != "10.6.4.43211")
            {
                runNow = true;
            }

            // Verification also goes stale by age: for example, a pass recorded 200 days ago gives
            // TotalDays of about 200, which is over 180, so runNow becomes true even if the
            // version matches.
            if (DateTime.Now.Subtract(settings.DateVerified).TotalDays > 180)
            {
                runNow = true;
            }

            // when this happens, we show compatibility verifier prompt to user
            if (runNow)
            {
                // The hint is shown with HintShow.Once and is given runReportAction, so the caller
                // decides what accepting the hint runs.
                HintAssistant.Current.Show("HintCompatibilityReport", HintShow.Once, runReportAction);
            }
        }

        public void Verify(bool verifySmartClient, bool verifyServer)
        {
            // The flags are stored before the dialog starts the worker, so CompatibilityWorker
            // sees them on its thread.
            VerifySmartclient = verifySmartClient;
            VerifyServer = verifyServer;

            // The dialog is owned by the main window and allows cancelling; the worker's
            // CancellationPending flag is what the loop checks to stop early.
            var progressDialog = new ProgressDialog
            {
                Owner = Application.Current.MainWindow,
                DialogText = UIStrings.Checking,
                IsCancellingEnabled = true,
                ShowProgressBar = true,
                ProgressBarIncrement = 1
            };
            // CompatibilityWorker receives a BackgroundWorker; its ReportProgress calls feed this
            // dialog's text and progress bar.
            progressDialog.RunWorkerThread(CompatibilityWorker);
        }

        private void CompatibilityWorker(BackgroundWorker worker)
        {
            var sidRepository = Solution.Repository;

            // Taken once and used as the divisor below; with zero records the loop body never
            // runs, so no division by zero happens.
            var totalForms = sidRepository.ScreenRecords.Count;
            var currentForm = 0;
            try
            {
                foreach (var screenRecord in sidRepository.ScreenRecords)
                {
                    // exit if cancel happens
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    CurrentItem = screenRecord;

                    var report = string.Format(UIStrings.FormPrefix, screenRecord.ScreenID.Name);
                    // The percentage is computed before the counter increments and uses integer
                    // math: with 4 forms it reports 0, 25, 50 and 75, and 100 is never reported by
                    // this loop.
                    worker.ReportProgress((currentForm * 100) / totalForms, report);
                    currentForm++;

                    // This call blocks until that screen's own thread has finished, so screens are
                    // checked strictly one after another.
                    VerifyScreenCompatibility(screenRecord);
                }

                // mark app as verified and save current version of the prod
                if (!worker.CancellationPending)
                {
                    // Reached only when the loop finished without cancellation; an exception
                    // inside the loop jumps to the catch instead, so no settings are saved and the
                    // reminder stays due.
                    var settings = new CompatibilityReportSettings(DateTime.Now, "10.6.4.43211");
                    Solution.UserSettings.SetSection("CompatibilityReport", settings.ToXElement());
                    // Writes the replaced CompatibilityReport section to persistent storage.
                    Solution.UserSettings.Save();
                }
            }
            catch (Exception ex)
            {
                // The worker runs off the UI thread, so the error box is marshalled to the
                // application dispatcher; Invoke waits until the call returns.
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    var error = ex.Message;
                    MessageBox.Show(error, UIStrings.CompatibilityReport, MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }

            if (worker.CancellationPending)
            {
                // Cleared so the Stopped item is not attributed to the last screen visited.
                CurrentItem = null;
                Report(ReportItemSeverity.Stopped, UIStrings.CompatibilityCancelled);
            }
        }

        /// <summary>
        /// Each screen is created and checked on a fresh background thread whose ServiceProvider,
        /// built from solution settings, is made active by ScopeActiveServiceProvider for the whole
        /// lambda; Join makes the call synchronous for the worker loop.
        /// </summary>
        private void VerifyScreenCompatibility(ScreenRecord screenRecord)
        {
            // open new Thread with said ServiceProvider to pass when creating the screen
            var context = new ServiceProvider(Solution.Settings);
            var thread = new Thread(() => {
                using (new ScopeActiveServiceProvider(context))
                {
                    try
                    {
                        IScreen screen;
                        // The factory receives this delegate so any property type errors found
                        // while building the screen land in CurrentListTypeExceptionData.
                        PropertyTypeErrorCallbackDelegate propertyTypeErrorCallbackDelegate = new PropertyTypeErrorCallbackDelegate(PropertyTypeErrorCallback);

                        // Reset so a list left over from the previous screen is not reported again
                        // when this screen's creation never invokes the callback.
                        CurrentListTypeExceptionData = null;

                        // Added forms are created from their ID alone; other records also pass
                        // their host screen data to the factory.
                        if (screenRecord.ScreenID.IsAddedForm)
                        {
                            screen = Solution.ScreenFactory.CreateScreen(screenRecord.ScreenID, propertyTypeErrorCallbackDelegate);
                        }
                        else
                        {
                            screen = Solution.ScreenFactory.CreateScreen(screenRecord.HostScreenData, screenRecord.ScreenID, propertyTypeErrorCallbackDelegate);
                        }

                        // Runs on this thread while the service-provider scope is still active.
                        VerifyScreenCompatibility(screen);
                    }
                    catch (Exception ex)
                    {
                        // A failure either in creation or in verification is reported as two Error
                        // items, and the outer loop carries on with the next record.
                        Report(ReportItemSeverity.Error, "Unable to create screen: " + screenRecord.Name);
                        Report(ReportItemSeverity.Error, ex.Message);
                    }
                }
            });
            // Apartment state must be set before Start; IsBackground means the thread will not
            // keep the process alive on its own.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            thread.Join();
        }

        /// <summary>
        /// Order matters: field checks first, then duplicate names, then the type errors gathered
        /// during screen creation.
        /// </summary>
        public void VerifyScreenCompatibility(IScreen screen)
        {
            foreach (Field field in screen.Fields)
            {
                VerifyFieldCompatibility(field);
            }

            VerifyControlNamesAreUnique(screen);

            ProcessTypeExceptionData(screen);
        }

        /// <summary>
        /// The query skips fields of ControlType.Unknown and null or empty names, and keeps only
        /// groups with more than one member; for example, three fields named "btnOk" yield exactly
        /// one warning.
        /// </summary>
        public void VerifyControlNamesAreUnique(IScreen screen)
        {
            // find the group of items with duplicated names,
            var groups = from f in screen.Fields.Cast<Field>()
                         where f.Type != ControlType.Unknown
                         group f by f.Name
                         into g
                         where g.Count() > 1 && !string.IsNullOrEmpty(g.Key)
                         select g;

            foreach (var group in groups)
            {
                // there is at least one element in each group
                var field = group.First();
                // The report points at the first field of the group and at that field's Name
                // property code.
                CurrentParameter = new KeyValuePair<int, int>(field.ID, field.ObjectMetaInfo.Properties.Find("Name").PropertyCode);
                Report(ReportItemSeverity.Warning, "Found duplicated control name: \"" + group.Key + "\". Make sure control names are unique.");
            }
        }

        private void VerifyFieldCompatibility(Field field)
        {
            // Set before any early return so reports from IsObsoleteControl and
            // IsControlSupportedOnPlatform point at this field.
            CurrentParameter = field.ID;

            // Row and Unknown class fields are not verified at all.
            if (field.Class == FieldClass.Row || field.Class == FieldClass.Unknown)
            {
                return;
            }

            var objectMetaInfo = field.ObjectMetaInfo;
            if (objectMetaInfo == null)
            {
                return;
            }
            CurrentField = GetFieldDetails(objectMetaInfo, field);

            // A deprecated or obsolete control is reported once and its properties are not
            // examined.
            if (IsObsoleteControl(objectMetaInfo))
            {
                return;
            }

            // verify control compatibility
            var controlSupport = IsControlSupportedOnPlatform(objectMetaInfo);

            // verify properties
            foreach (var key in field.HostField.PropertyBag.Properties)
            {
                var propertyCode = key.Key;

                if (IgnoreThisPropertyCode(propertyCode))
                {
                    continue;
                }

                // Narrowed from the field ID to this property so the findings below point at it.
                CurrentParameter = new KeyValuePair<int, int>(field.ID, propertyCode);
                var propertyMetaInfo = objectMetaInfo.Properties[propertyCode];
                // CaptionText and Text fall back to each other: if the control's metadata lacks
                // one code but the bag holds it, the other code's metadata is used instead.
                if (propertyMetaInfo == null && propertyCode == (ushort)FieldPropertyCodes.CaptionText)
                    propertyMetaInfo = objectMetaInfo.Properties[(int)FieldPropertyCodes.Text];
                else if (propertyMetaInfo == null && propertyCode == (ushort)FieldPropertyCodes.Text)
                    propertyMetaInfo = objectMetaInfo.Properties[(int)FieldPropertyCodes.CaptionText];
                if (propertyMetaInfo == null)
                {
                    // A code with no metadata, even after the fallback, is reported as Information
                    // and skipped.
                    var message = string.Format(UIStrings.UnknownFieldProperty, CurrentField, propertyCode);
                    Report(ReportItemSeverity.Information, message);
                    continue;
                }

                var value = propertyMetaInfo.GetValue(field);
                // An obsolete property or enum value is reported there and stops further checks
                // for this property.
                if (IsObsoleteProperty(propertyMetaInfo)
                    || IsObsoleteEnumValue(propertyMetaInfo, value))
                {
                    continue;
                }

                // don't really care of results, report is done in the method
                IsPropertySupportedOnPlatform(controlSupport, propertyMetaInfo);
                IsPropertyExternalFileValid(propertyMetaInfo, value);
            }
        }

        /// <summary>
        /// Called during CreateScreen; only stores the list, since the Field objects to match it
        /// against exist only once the screen is built.
        /// </summary>
        private void PropertyTypeErrorCallback(List<TypeExceptionData> listTypeExceptionData)
        {
            CurrentListTypeExceptionData = listTypeExceptionData;
        }

        private void ProcessTypeExceptionData(IScreen screen)
        {
            if (CurrentListTypeExceptionData == null)
            {
                return;
            }

            foreach (var typeExceptionData in CurrentListTypeExceptionData)
            {
                // Row and Column both set means a field-level error located by position; if no
                // field sits at that position, nothing is reported.
                if (typeExceptionData.Row != -1 && typeExceptionData.Column != -1)
                {
                    var field = screen?.FindFieldByRowCol(typeExceptionData.Row, typeExceptionData.Column) as Field;

                    if (field != null)
                    {
                        var fieldObjectMetaInfo = field.ObjectMetaInfo;
                        var fieldPropertyMetaInfo = fieldObjectMetaInfo?.Properties.Find(typeExceptionData.PropertyCode);
                        var currentField = GetFieldDetails(fieldObjectMetaInfo, field);

                        Report(ReportItemSeverity.Error, currentField + " with property " + fieldPropertyMetaInfo?.Name + " has invalid type " + typeExceptionData.PropertyType);
                    }
                }
                else
                {
                    // Screen metadata is read only when the screen is a Screen; otherwise the name
                    // concatenates as an empty string.
                    var screenObjectMetaInfo = (screen as Screen)?.ObjectMetaInfo;
                    var screenPropertyMetaInfo = screenObjectMetaInfo?.Properties.Find(typeExceptionData.PropertyCode);

                    Report(ReportItemSeverity.Error, "Screen property " + screenPropertyMetaInfo?.Name + " has invalid type " + typeExceptionData.PropertyType);
                }
            }            
        }

        /// <summary>
        /// Deprecated is checked before obsolete: a deprecated property gives a Warning, an
        /// obsolete one an Error, and one carrying both attributes is reported only as deprecated;
        /// any attribute message is appended on a new line.
        /// </summary>
        private bool IsObsoleteProperty(PropertyMetaInfo propertyMetaInfo)
        {
            var deprecatedAttr = propertyMetaInfo.Attributes[typeof(NewlookDeprecatedAttribute)] as NewlookDeprecatedAttribute;
            if (deprecatedAttr != null)
            {
                var message = string.Format(UIStrings.DeprecatedFieldProperty, CurrentField, propertyMetaInfo.DisplayName);
                if (!string.IsNullOrEmpty(deprecatedAttr.Message))
                {
                    message += "\n" + deprecatedAttr.Message;
                }
                var helpUrl = string.Format(PropertyHelpUrl, propertyMetaInfo.DisplayName);
                Report(ReportItemSeverity.Warning, message, helpUrl);
                return true;
            }

            var obsoleteAttr = propertyMetaInfo.Attributes[typeof(NewlookObsoleteAttribute)] as NewlookObsoleteAttribute;
            if (obsoleteAttr != null)
            {
                var message = string.Format(UIStrings.ObsoleteFieldProperty, CurrentField, propertyMetaInfo.DisplayName);
                if (!string.IsNullOrEmpty(obsoleteAttr.Message))
                {
                    message += "\n" + obsoleteAttr.Message;
                }
                var helpUrl = string.Format(PropertyHelpUrl, propertyMetaInfo.DisplayName);
                Report(ReportItemSeverity.Error, message, helpUrl);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Non-enum properties return false at once.
        /// </summary>
        private bool IsObsoleteEnumValue(PropertyMetaInfo propertyMetaInfo, object value)
        {
            if (propertyMetaInfo.PropertyType.IsEnum)
            {
                try
                {
                    var helpUrl = string.Format(PropertyHelpUrl, propertyMetaInfo.DisplayName);

                    // Enum.GetName returns null when the value matches no named member, for
                    // example an enum that stores 99 with no member for 99; that is reported as a
                    // Warning and treated as obsolete so the later checks are skipped.
                    var valueStr = Enum.GetName(propertyMetaInfo.PropertyType, value);
                    if (valueStr == null)
                    {
                        var message = string.Format(UIStrings.UnknownEnumValue, CurrentField, propertyMetaInfo.DisplayName, value);
                        Report(ReportItemSeverity.Warning, message, helpUrl);
                        return true;
                    }

                    var fieldInfo = propertyMetaInfo.PropertyType.GetField(valueStr);
                    // Attributes are read from the enum member's FieldInfo, so each enum value can
                    // be deprecated or obsolete on its own, with the same Warning-then-Error
                    // precedence as properties.
                    var deprecatedAttrs = (NewlookDeprecatedAttribute[])fieldInfo.GetCustomAttributes(typeof(NewlookDeprecatedAttribute), false);
                    if (deprecatedAttrs != null && deprecatedAttrs.Length > 0)
                    {
                        var message = string.Format(UIStrings.DeprecatedFieldEnumValue, CurrentField, propertyMetaInfo.DisplayName, valueStr);
                        if (!string.IsNullOrEmpty(deprecatedAttrs[0].Message))
                        {
                            message += "\n" + deprecatedAttrs[0].Message;
                        }
                        Report(ReportItemSeverity.Warning, message, helpUrl);
                        return true;
                    }

                    var obsoleteAttrs = (NewlookObsoleteAttribute[])fieldInfo.GetCustomAttributes(typeof(NewlookObsoleteAttribute), false);
                    if (obsoleteAttrs != null && obsoleteAttrs.Length > 0)
                    {
                        var message = string.Format(UIStrings.ObsoleteFieldEnumValue, CurrentField, propertyMetaInfo.DisplayName, valueStr);
                        if (!string.IsNullOrEmpty(obsoleteAttrs[0].Message))
                        {
                            message += "\n" + obsoleteAttrs[0].Message;
                        }
                        Report(ReportItemSeverity.Error, message, helpUrl);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions here, such as Enum.GetName rejecting a null value, become an
                    // Error item and the property is skipped.
                    Report(ReportItemSeverity.Error, ex.Message);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same precedence as for properties, but read from the control's type, with the control
        /// help link.
        /// </summary>
        private bool IsObsoleteControl(ObjectMetaInfo objectMetaInfo)
        {
            var attrs = objectMetaInfo.ObjectType.GetCustomAttributes(typeof(NewlookDeprecatedAttribute), false);
            if (attrs.Length > 0)
            {
                var attr = (NewlookDeprecatedAttribute)attrs[0];
                var message = string.Format(UIStrings.DeprecatedControl, CurrentField);
                if (!string.IsNullOrEmpty(attr.Message))
                {
                    message += "\n" + attr.Message;
                }
                var helpUrl = string.Format(ControlHelpUrl, objectMetaInfo.DisplayName);
                Report(ReportItemSeverity.Warning, message, helpUrl);
                return true;
            }

            attrs = objectMetaInfo.ObjectType.GetCustomAttributes(typeof(NewlookObsoleteAttribute), false);
            if (attrs.Length > 0)
            {
                var attr = (NewlookObsoleteAttribute)attrs[0];
                var message = string.Format(UIStrings.ObsoleteControl, CurrentField);
                if (!string.IsNullOrEmpty(attr.Message))
                {
                    message += "\n" + attr.Message;
                }
                var helpUrl = string.Format(ControlHelpUrl, objectMetaInfo.DisplayName);
                Report(ReportItemSeverity.Error, message, helpUrl);
                return true;
            }
            return false;
        }

        private SupportedProduct IsControlSupportedOnPlatform(ObjectMetaInfo objectMetaInfo)
        {
            // A control type without SupportedProductAttribute stays at Nothing.
            var controlSupport = SupportedProduct.Nothing;
            var attrs = objectMetaInfo.ObjectType.GetCustomAttributes(typeof(SupportedProductAttribute), false);
            if (attrs.Length > 0)
            {
                controlSupport = ((SupportedProductAttribute)attrs[0]).Product;
            }

            var helpUrl = string.Format(ControlHelpUrl, objectMetaInfo.DisplayName);

            // Only controls limited to Server or SmartClient get a Warning tagged with the
            // matching ReportItemPlatform; Nothing and any other value stay silent.
            switch (controlSupport)
            {
                case SupportedProduct.Server:
                    var messageServer = string.Format(UIStrings.UnsupportedPlatformControl, CurrentField, "Newlook Server");
                    Report(ReportItemPlatform.Server, ReportItemSeverity.Warning, messageServer, helpUrl);
                    break;
                case SupportedProduct.SmartClient:
                    var messageSmartclient = string.Format(UIStrings.UnsupportedPlatformControl, CurrentField, "Newlook Smartclient");
                    Report(ReportItemPlatform.Smartclient, ReportItemSeverity.Warning, messageSmartclient, helpUrl);
                    break;
            }
            return controlSupport;
        }

        private void IsPropertySupportedOnPlatform(SupportedProduct controlSupport, PropertyMetaInfo propertyMetaInfo)
        {
            // Properties that are not browsable are never reported for platform support.
            if (!propertyMetaInfo.IsBrowsable)
            {
                return;
            }

            var propertySupport = SupportedProduct.Nothing;

            // An attribute on the property wins; otherwise the attribute on the declaring
            // component type is used.
            var attr = propertyMetaInfo.Attributes[typeof(SupportedProductAttribute)] as SupportedProductAttribute;
            if (attr != null)
            {
                propertySupport = attr.Product;
            }
            else
            {
                var attrs = propertyMetaInfo.ComponentType.GetCustomAttributes(typeof(SupportedProductAttribute), false);
                if (attrs.Length > 0)
                {
                    propertySupport = ((SupportedProductAttribute)attrs[0]).Product;
                }
            }

            // Nothing is reported when the control has a product and the property has the same
            // one; for example, a SmartClient control with a SmartClient property is silent, a
            // SmartClient control with a Server property yields a Server warning, and a control
            // with Nothing and a Server property also warns.
            if (controlSupport != SupportedProduct.Nothing && propertySupport == controlSupport)
            {
                return;
            }

            var helpUrl = string.Format(PropertyHelpUrl, propertyMetaInfo.DisplayName);
            // A property whose support resolves to Nothing matches neither case and is not
            // reported.
            switch (propertySupport)
            {
                case SupportedProduct.Server:
                    var messageServer = string.Format(UIStrings.UnsupportedPlatformProperty, CurrentField, propertyMetaInfo.DisplayName, "Newlook Server");
                    Report(ReportItemPlatform.Server, ReportItemSeverity.Warning, messageServer, helpUrl);
                    return;
                case SupportedProduct.SmartClient:
                    var messageSmartclient = string.Format(UIStrings.UnsupportedPlatformProperty, CurrentField, propertyMetaInfo.DisplayName, "Newlook Smartclient");
                    Report(ReportItemPlatform.Smartclient, ReportItemSeverity.Warning, messageSmartclient, helpUrl);
                    return;
            }
        }

        private void IsPropertyExternalFileValid(PropertyMetaInfo propertyMetaInfo, object value)
        {
            if (string.IsNullOrEmpty(propertyMetaInfo.Name))
            {
                return;
            }

            // Only properties whose name ends with "Picture" are checked; null or empty paths and
            // URLs are accepted without looking at the disk.
            if (propertyMetaInfo.Name.EndsWith("Picture"))
            {
                try
                {
                    // A non-string value makes this cast throw, and the catch below reports it as
                    // an Error.
                    var path = (string)value;
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }

                    if (Validate.IsUrl(path))
                        return;

                    // Relative paths are turned into absolute ones before checking that the file
                    // exists; a missing file is an Error that quotes the path as written.
                    var absolutePath = DataPathResolver.RelativeToAbsolute(path);
                    if (!File.Exists(absolutePath))
                    {
                        var message = string.Format(UIStrings.PropertyFileDoesntExist, CurrentField, propertyMetaInfo.DisplayName, path);
                        Report(ReportItemSeverity.Error, message);
                    }
                }
                catch (Exception ex)
                {
                    Report(ReportItemSeverity.Error, ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds the field label used in messages: Unknown class gives "(*Temporary*)", a
        /// DisplayName starting with "ixrinia" (ordinal comparison) gives the class name inside "(*
        /// *)", any other DisplayName is used as is; for example, DisplayName "Button" and name
        /// "btnOk" give "Button (btnOk)".
        /// </summary>
        private string GetFieldDetails(ObjectMetaInfo objectMetaInfo, Field field)
        {
            var results = new StringBuilder();
            if (field.Class == FieldClass.Unknown)
                results.Append("(*Temporary*)");
            else if (objectMetaInfo.DisplayName.StartsWith("ixrinia", StringComparison.Ordinal))
                results.Append("(*" + field.Class.ToString() + "*)");
            else
                results.Append(objectMetaInfo.DisplayName);
            results.Append(" (");
            // A null or empty field name is replaced by the UnnamedField text.
            if (!string.IsNullOrEmpty(field.Name))
                results.Append(field.Name);
            else
                results.Append(UIStrings.UnnamedField);
            results.Append(")");
            return results.ToString();
        }

        private bool IgnoreThisPropertyCode(uint code)
        {
            if (code >= 30000 && code <= 32000) // alignment for SWT is ignored
                return true;

            // Codes outside the listed members, including values with no enum member, fall through
            // to false and are verified.
            switch ((FieldPropertyCodes)code)
            {
                case FieldPropertyCodes.Handle:
                case FieldPropertyCodes.OldLastModifierSerial:
                case FieldPropertyCodes.VisibleHandle:
                case FieldPropertyCodes.ComposedOfParent:
                case FieldPropertyCodes.ComposedOfHandle:
                case FieldPropertyCodes.BarCode:
                case FieldPropertyCodes.CheckBoxMark:
                case FieldPropertyCodes.CheckBoxUnmark:
                case FieldPropertyCodes.RadioedControlCaptions:
                case FieldPropertyCodes.PopupChoicePropVal:
                case FieldPropertyCodes.MultipleChoicePropVal:
                case FieldPropertyCodes.CodeItems:
                case FieldPropertyCodes.CaptionAlignment:
                case FieldPropertyCodes.WindowsAlignment:
                case FieldPropertyCodes.DataContext:
                case FieldPropertyCodes.XmlSetNamespace:
                case FieldPropertyCodes.XmlNode:
                case FieldPropertyCodes.XmlSetPrefix:
                case FieldPropertyCodes.XmlNamespace:
                case FieldPropertyCodes.XmlText:
                    return true;
            }

            return false;
        }

        #region Utilities

        /// <summary>
        /// The shorter overloads default the platform to All and the help link to null.
        /// </summary>
        private void Report(ReportItemSeverity severity, string message)
        {
            Report(ReportItemPlatform.All, severity, message, null);
        }

        private void Report(ReportItemSeverity severity, string message, string help)
        {
            Report(ReportItemPlatform.All, severity, message, help);
        }

        private void Report(ReportItemPlatform platform, ReportItemSeverity severity, string message)
        {
            Report(platform, severity, message, null);
        }

        private void Report(ReportItemPlatform platform, ReportItemSeverity severity, string message, string help)
        {
            // With no subscribers, no ReportItem is built and nothing is dispatched.
            if (ItemReported != null)
            {
                Action reportAction = () =>
                {
                    // The lambda reads CurrentItem and CurrentParameter when it runs, not when it
                    // is created, so they must still describe this finding at that moment.
                    var reportItem = new ReportItem(CurrentItem, platform, severity, message);
                    reportItem.Parameter = CurrentParameter;
                    reportItem.Help = help;
                    ItemReported(this, new ReportItemEventArgs(reportItem));
                };
                // Sent to the dispatcher at Background priority with no arguments, so subscribers
                // are called on the dispatcher rather than on the worker or screen thread.
                Dispatcher.Invoke(reportAction, DispatcherPriority.Background, new object[0]);
            }
        }
        #endregion
    }
}
