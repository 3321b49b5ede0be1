/*
 * Hosts an ActiveX control by class ID, storing its object in Ocx and raising OcxUpdated each time
 * AxHost calls AttachInterfaces.
 */
using System;
using System.Windows.Forms;

namespace ixrinia.ActiveXHost
{
    public class ActiveXWrapper : AxHost
    {
        public object Ocx { get; private set; }
        public event EventHandler OcxUpdated;
        public ActiveXWrapper(string clsid) : base(clsid)
        {

        }
        protected override void AttachInterfaces()
        {
            base.AttachInterfaces();
            // Assigned before raising the event so handlers read the new object.
            Ocx = GetOcx();
            OnOcxUpdated();

        }
        protected void OnOcxUpdated()
        {
            OcxUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
