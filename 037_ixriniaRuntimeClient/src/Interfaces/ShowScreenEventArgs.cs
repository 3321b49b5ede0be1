/*
 * Event data naming one repository screen and the FormViewMode to open it in; the constructor
 * fixes both through private setters.
 */
using System;

namespace ixrinia.RuntimeClient.Interfaces
{
    public class ShowScreenEventArgs : EventArgs
    {
        public ixrinia.Repository.ScreenID ScreenID { get; private set; }

        public FormViewMode Mode { get; private set; }

        public ShowScreenEventArgs(ixrinia.Repository.ScreenID screenID, FormViewMode mode)
            : base()
        {
            ScreenID = screenID;
            Mode = mode;
        }
    }
}
