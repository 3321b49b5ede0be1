/*
 * Declares callback signatures for reporting errors and for finished screen or command posts.
 */
using System;

namespace ixrinia.OpenAccess
{
    //event handler definition
    public delegate void OpenAccessErrorHandler(string message, Exception exception);
    public delegate void PostScreenFinishedHandler(string message);
    public delegate void PostCommandFinishedHandler(string message);
}
