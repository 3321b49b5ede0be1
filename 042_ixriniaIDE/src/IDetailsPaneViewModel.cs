/*
 * Describes the pane that holds IDetailsViewModel items. It links back to its
 * IDeveloperFrameViewModel and hands out the dialog, message box, hint and file dialog services
 * its views use. A view can be added, found, brought into view or closed, either by the view model
 * itself or by the model object it shows. Five events report state changes, saves and closings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ixrinia.Controls;
using ixrinia.Utilities;
using ixrinia.Resources;
using ixrinia.RuntimeClient;

namespace ixrinia.IDE {
    public interface IDetailsPaneViewModel {
        IDeveloperFrameViewModel Frame { get; }

        IEnumerable<IDetailsViewModel> Items { get; }

        IModelessDialogService ModelessDialogService { get; }

        IModalDialogService ModalDialogService { get; }

        IMessageBoxService MessageBoxService { get; }

        IHintAssistantService HintAssistantService { get; }

        IFileDialogService FileDialogService { get; }

        void Add(IDetailsViewModel view);

        void BringIntoView(IDetailsViewModel view);

        bool Contains(object model);

        bool Close(object model);

        bool Close(IDetailsViewModel viewModel);

        /// <summary>
        /// Takes a Type, the same kind of argument that IDetailsViewModel.Match(Type) accepts.
        /// </summary>
        bool CloseRelatedViews(Type type);

        bool CloseAllRules();

        bool CloseAllSettings();

        IDetailsViewModel Find(object model);

        bool ShowSaveDialog(IDetailsViewModel details, SaveDialogViewModel saveDialog);

        event EventHandler<ViewChangedStateArgs> ViewChangedState;

        event EventHandler<ViewSavedEventArgs> ViewSaved;

        event EventHandler<ViewClosedEventArgs> ViewClosed;

        event EventHandler<ViewsClosingEventArgs> ViewsClosing;

        event EventHandler<ViewsClosedEventArgs> ViewsClosed;
    }
}
