/*
 * An EventArgs subclass that carries no data beyond its parameterless constructor.
 */
using System;

namespace ixrinia.Fields
{
    public class ReloadEventArgs : EventArgs
    {
        public ReloadEventArgs() 
        { 
        }
    }
}
