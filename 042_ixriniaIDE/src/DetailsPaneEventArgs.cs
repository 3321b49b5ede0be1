using System;
using System.Collections.Generic;

namespace ixrinia.IDE
{
    /// <summary>
    /// Carries the details view an event of the details pane is about.
    /// </summary>
    public class ViewEventArgs : EventArgs
    {
        public ViewEventArgs(IDetailsViewModel view)
        {
            View = view;
        }

        public IDetailsViewModel View { get; }
    }

    /// <summary>
    /// A view's change state changed.
    /// </summary>
    public class ViewChangedStateArgs : ViewEventArgs
    {
        public ViewChangedStateArgs(IDetailsViewModel view) : base(view) { }
    }

    /// <summary>
    /// A view was saved.
    /// </summary>
    public class ViewSavedEventArgs : ViewEventArgs
    {
        public ViewSavedEventArgs(IDetailsViewModel view) : base(view) { }
    }

    /// <summary>
    /// A view was closed.
    /// </summary>
    public class ViewClosedEventArgs : ViewEventArgs
    {
        public ViewClosedEventArgs(IDetailsViewModel view) : base(view) { }
    }

    /// <summary>
    /// A group of views is about to be closed.
    /// </summary>
    public class ViewsClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A group close ended; Views are those that were closed.
    /// </summary>
    public class ViewsClosedEventArgs : EventArgs
    {
        public ViewsClosedEventArgs(IReadOnlyList<IDetailsViewModel> views)
        {
            Views = views;
        }

        public IReadOnlyList<IDetailsViewModel> Views { get; }
    }
}
