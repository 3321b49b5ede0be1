/*
 * Gives a component a site holding its component, its container, a settable name and a design-mode
 * flag that starts false, and offers no services.
 */
using System;
using System.ComponentModel;

namespace ixrinia.ActiveXHost
{
    public class ActiveXSite : ISite
    {
        public string Name { get; set; } = "";

        public ActiveXSite(IComponent component, IContainer container)
        {
            Container = container;
            Component = component;
        }
        public IComponent Component { get; }

        public bool DesignMode { get; set; } = false;

        public object GetService(Type serviceType)
        {
            // Every service type gets null.
            return null;
        }

        public IContainer Container { get; }
    }

}
