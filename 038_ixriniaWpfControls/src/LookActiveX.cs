/*
 * Hosts a COM ActiveX control inside the templated WindowsFormsHost, choosing the control by the
 * CLSID of an ActiveXViewModel data context. Template apply or Loaded calls CreateActiveX. It
 * checks the CLSID against the installed controls, builds and sites the wrapper, then queues
 * placing it in the host unless the registry marks the control invisible at runtime. The host's
 * Unloaded event and any error both run CleanupActiveX, which drops the wrapper, empties the host
 * and clears ComObject, so a later Loaded builds it again. Failures are reported through
 * ActiveXError rather than thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using ixrinia.ActiveXHost;
using Microsoft.Win32;
using ixrinia.Utilities.COM;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_WinFormsHost", Type = typeof (WindowsFormsHost))]
    public class LookActiveX : LookHwndHostContainer, IWindowedControl
    {
        private WindowsFormsHost m_WinFormsHost;
        private ActiveXWrapper m_ActiveXWrapper;

        public LookActiveX()
        {
            DefaultStyleKey = typeof(LookActiveX);
            Loaded += (sender, args) =>
            {
                // A hidden control may not have applied its template yet, and applying it runs
                // OnApplyTemplate, which creates the control; a control that has a host but no
                // wrapper, as after an unload, is rebuilt directly.
                if (Visibility != Visibility.Visible && m_WinFormsHost == null) ApplyTemplate();
                else if (m_ActiveXWrapper == null) CreateActiveX();
            };
        }

        /// <summary>
        /// Live COM object of the hosted control, set from the wrapper's OcxUpdated event and reset
        /// to null on cleanup; it is two-way by default so bindings receive it.
        /// </summary>
        public object ComObject
        {
            get { return GetValue(ComObjectProperty); }
            set { SetValue(ComObjectProperty, value); }
        }

        public string ActiveXError
        {
            get { return (string)GetValue(ActiveXErrorProperty); }
            set { SetValue(ActiveXErrorProperty, value); }
        }

        public static readonly DependencyProperty ComObjectProperty =
            DependencyProperty.Register("ComObject", typeof(object), typeof(LookActiveX),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ActiveXErrorProperty =
            DependencyProperty.Register("ActiveXError", typeof(string), typeof(LookActiveX),
            new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private bool IsDesigner
        {
            get
            {
                return (DataContext as ControlViewModel)?.IsDesigner == true;
            }
        }

        /// <summary>
        /// Empty when the data context is not an ActiveXViewModel; new Guid then throws in
        /// CreateActiveX, and the catch reports it through ActiveXError.
        /// </summary>
        private string CLSID => (DataContext as ActiveXViewModel)?.CLSID ?? string.Empty;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_WinFormsHost = (WindowsFormsHost)GetTemplateChild("PART_WinFormsHost");

            // Unloading the host disposes the wrapper; Loaded creates it again.
            WeakEventManager<WindowsFormsHost, RoutedEventArgs>.RemoveHandler(m_WinFormsHost, "Unloaded", OnHostUnloaded);
            WeakEventManager<WindowsFormsHost, RoutedEventArgs>.AddHandler(m_WinFormsHost, "Unloaded", OnHostUnloaded);
            CreateActiveX();
        }

        private void CreateActiveX()
        {
            if (m_WinFormsHost != null)
            {
                try
                {
                    var installedGuids =
                        ComRegistryHelper.QueryInstalledActiveXControls();
                    // A CLSID that is not a valid GUID throws FormatException here, which the
                    // catch below turns into an ActiveXError message just like the unregistered
                    // case.
                    var isRegistered = installedGuids.Where(guid => guid == new Guid(CLSID)).Any();
                    if (!isRegistered)
                    {
                        throw new System.Runtime.InteropServices.COMException("The 'ActiveX' control for GUID '" + CLSID + "' is not available.");
                    }

                    m_ActiveXWrapper = new ActiveXWrapper(CLSID);
                    // SetCurrentValue keeps any binding on ComObject in place while pushing the
                    // new object through it.
                    WeakEventManager<ActiveXWrapper, EventArgs>.AddHandler(m_ActiveXWrapper, "OcxUpdated", (sender, args) => SetCurrentValue(ComObjectProperty, m_ActiveXWrapper.Ocx));

                    // supply site in order for the object to create the ocx
                    m_ActiveXWrapper.Site = new ActiveXSite(m_ActiveXWrapper, m_ActiveXWrapper.Container) { DesignMode = IsDesigner };

                    if (!IsActiveXInvisibleAtRuntime(CLSID))
                    {
                        // The wrapper becomes the host's child only after the current call
                        // returns, so AssignActiveXWrapper checks the wrapper again in case
                        // cleanup ran in between. Controls flagged invisible at runtime are
                        // created and sited but never placed in the host.
                        Dispatcher?.BeginInvoke(new Action(AssignActiveXWrapper), DispatcherPriority.Send);
                    }
                }
                catch (Exception err)
                {
                    OnError(err);
                }
            }
        }

        private void AssignActiveXWrapper()
        {
            if (IsInitialized && m_ActiveXWrapper != null)
            {
                try
                {
                    m_WinFormsHost.Child = m_ActiveXWrapper;
                }
                catch (Exception err)
                {
                    OnError(err);
                }
            }
        }

        private void OnHostUnloaded(object sender, RoutedEventArgs e)
        {
            CleanupActiveX();
        }

        /// <summary>
        /// Runs on unload and after errors, both of which happen only once m_WinFormsHost is set; a
        /// second call only empties the host again, because the wrapper is already null.
        /// </summary>
        private void CleanupActiveX()
        {
            if (m_ActiveXWrapper != null)
            {
                m_ActiveXWrapper.Dispose();
                m_ActiveXWrapper.Site = null;
            }
            m_ActiveXWrapper = null;
            m_WinFormsHost.Child = null;
            SetCurrentValue(ComObjectProperty, null);
        }

        private void OnError(Exception exception)
        {
            SetCurrentValue(ActiveXErrorProperty, exception.Message);
            CleanupActiveX();
        }

        /// <summary>
        /// Reads the first value under HKCR\CLSID\{clsid}\MiscStatus\1, the OLE misc status for the
        /// content aspect, and tests its OLEMISC_INVISIBLEATRUNTIME bit. A missing key, subkey or
        /// value gives false, and a non-numeric value throws into CreateActiveX's catch.
        /// </summary>
        private bool IsActiveXInvisibleAtRuntime(string clsid)
        {
            RegistryKey clsidRegistryKey = Registry.ClassesRoot.OpenSubKey("CLSID\\" + clsid);
            if (clsidRegistryKey != null)
            {
                var miscStatus = clsidRegistryKey.OpenSubKey("MiscStatus");
                var aspect1 = miscStatus?.OpenSubKey("1");
                if (aspect1 != null)
                {
                    string[] valueNames = aspect1.GetValueNames();
                    if (valueNames.Length > 0)
                    {
                        if ((Convert.ToInt32(aspect1.GetValue(valueNames[0])) &
                             (int)OLEMISC.OLEMISC_INVISIBLEATRUNTIME) != 0)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the form's scale to the wrapper, for example ScaleX 1.5 and ScaleY 1.25 become
        /// SizeF(1.5, 1.25). Nothing happens without an ActiveXViewModel or before a wrapper
        /// exists.
        /// </summary>
        public void AdjustSize()
        {
            var viewModel = DataContext as ActiveXViewModel;
            if (viewModel != null)
            {
                // Set the actual ActiveX size to the updated scaling
                System.Drawing.SizeF scaleFactor = new System.Drawing.SizeF((float)viewModel.Form.ScaleX, (float)viewModel.Form.ScaleY);
                m_ActiveXWrapper?.Scale(scaleFactor);
            }
        }
    }
}
