/*
 * Pairs a runtime client with its modeless window. Because it is IDisposable, its owner must
 * Dispose it when done.
 */
using System;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.IDE.Runtimes {
    public interface IRuntimeResources : IDisposable {
        IRuntimeClient RuntimeClient { get; }

        IModelessWindowView RuntimeWindow { get; }
    }
}
