/*
 * Describes one view in the details pane: its owning pane, tab title and icon, change state, and
 * what kind of item it shows. Property changes, Saved and Closed are raised as events. Save,
 * SaveAs and closing each have a matching Can... property that a caller can check before calling.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ixrinia.Controls;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Resources;
using ixrinia.Configuration;
using ixrinia.CommunicationsX;

namespace ixrinia.IDE {
    public interface IDetailsViewModel : INotifyPropertyChanged {
        IDetailsPaneViewModel DetailsPane { get; }

        string Title { get; }

        string TabIconImagePath { get; }

        bool ViewAllowsSave { get; }

        bool IsViewOfRepository { get; }

        bool IsViewOfSettings { get; }

        bool ConfirmDelete { get; }

        EnumChanged ChangeState { get; set; }

        bool Match(object item);

        bool Match(Type type);

        void AddUIElements();

        void RemoveUIElements();

        bool CanSave { get; }

        void Save();

        bool CanSaveAs { get; }

        void SaveAs();

        bool CanClose { get; }

        bool Closing();

        void Close();

        bool Lock();

        event EventHandler<EventArgs> Saved;

        event EventHandler<EventArgs> Closed;
    }
}
