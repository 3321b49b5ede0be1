/*
 * Holds one display configuration for editing and splits its pages among five child view models,
 * each given this object so its edits go into Display and set ChangeState here. Any change to the
 * graphical or emulator appearance lists other than a Reset also marks it dirty. Saving requires
 * every scheme in both lists to validate, and closing with unsaved changes reloads the stored
 * values.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Collections.Specialized;

using ixrinia.Runtime;

using ixrinia.IDE.Helpers;
using ixrinia.Utilities.UI;
using ixrinia.Utilities;
using ixrinia.Communications;
using ixrinia.Configuration;
namespace ixrinia.IDE
{
    public class DisplaySettingsViewModel : DetailsViewModel
    {
        readonly IIniDisplaySettings m_Display = null;

        #region Constructors

        public DisplaySettingsViewModel(IDetailsPaneViewModel detailsPane, IIniDisplaySettings display) :
            base(detailsPane)
        {
            m_Display = display;
            Graphical = new GraphicalSettingsViewModel(this);
            Emulator = new EmulatorSettingsViewModel(this);
            Scaling = new ScalingViewModel(this);
            Background = new BackgroundViewModel(this);
            Menus = new MenusViewModel(this);

            var displayNotifyCollectionChanged = m_Display.GraphicalAppearanceItems as INotifyCollectionChanged;
            if (displayNotifyCollectionChanged != null)
            {
                // The handler is wrapped through WeakEventHandler.Wrap, which is also given the
                // matching unsubscribe action. A list that does not implement
                // INotifyCollectionChanged is simply not watched.
                displayNotifyCollectionChanged.CollectionChanged += WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>(OnDisplaySettingsCollectionChanged, (handler) => { displayNotifyCollectionChanged.CollectionChanged -= handler; });
            }
            var emulatorNotifyCollectionChanged = m_Display.EmulatorAppearanceItems as INotifyCollectionChanged;
            if (emulatorNotifyCollectionChanged != null)
            {
                emulatorNotifyCollectionChanged.CollectionChanged += WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>(OnDisplaySettingsCollectionChanged, (handler) => { emulatorNotifyCollectionChanged.CollectionChanged -= handler; });
            }
        }

        #endregion Constructors

        #region Public Properties


        public IIniDisplaySettings Display
        {
            get { return m_Display; }
        }
        #endregion Public Properties

        #region DetailsViewModel Overrides

        public override string Title
        {
            get
            {
                return ixrinia.Resources.UIStrings.DisplaySettings;
            }
        }
        public override bool IsViewOfSettings => true;

        public override bool CanSave
        {
            get
            {
                // All stops at the first scheme that fails. Later schemes, and the whole emulator
                // list if a graphical scheme fails, are not validated on that call and keep their
                // earlier errors.
                return base.CanSave && Graphical.Schemes.All(scheme => scheme.Validate()) && Emulator.Schemes.All(scheme => scheme.Validate());
            }
        }

        public override void Close()
        {
            if (ChangeState == EnumChanged.HasChanged)
            {
                // Edits were made on the shared settings object, so Load restores the stored
                // values.
                m_Display.Load();
            }
            base.Close();
        }

        protected override void InternalSave()
        {
            try
            {
                m_Display.Save();
            }
            catch (Exception ex)
            {
                string message = "An error prevented the Save operation from completing:\n\n" + ex.Message;
                DetailsPane.MessageBoxService.Show(message, "Save failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            ChangeState = EnumChanged.HasNotChanged;
            base.InternalSave();
        }

        #endregion DetailsViewModel Overrides

        #region Child View Models

        public GraphicalSettingsViewModel Graphical { get; }

        public EmulatorSettingsViewModel Emulator { get; }
        public ScalingViewModel Scaling { get; private set; }
        public BackgroundViewModel Background { get; private set; }
        public MenusViewModel Menus { get; private set; }


        #endregion Child View Models

        #region Private methods

        private void OnDisplaySettingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                // Reset is not counted as an edit; adds, removals, replacements and moves are.
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    ChangeState = EnumChanged.HasChanged;
                    break;
            }
        }

        #endregion Private methods
    }


}
