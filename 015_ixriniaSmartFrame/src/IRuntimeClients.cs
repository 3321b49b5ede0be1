/*
 * Declares a factory delegate that builds a runtime client from command-line parameters and client
 * options. It also defines the contract for a collection of runtime clients keyed by string id,
 * which is changed in batches of ClientUpdate entries.
 */
using System.Collections.Generic;
using ixrinia.RuntimeClient;

namespace ixrinia.SmartFrame
{
    public delegate IRuntimeClient CreateRuntimeClientDelegate(
        CommandLineParameters commandLineParameters,
        SmartFrameClientOptions smartFrameClientOptions);

    public interface IRuntimeClients
    {
        IReadOnlyDictionary<string, IRuntimeClient> Clients { get; }

        void Add(ClientUpdate[] clients);

        void Remove([JetBrains.Annotations.NotNull] ClientUpdate[] clients);

        void Update([JetBrains.Annotations.NotNull] ClientUpdate[] clients);

        bool CloseAllClients();

        IRuntimeClient Get([JetBrains.Annotations.NotNull] string id);

        bool TryGet([JetBrains.Annotations.NotNull] string id, out IRuntimeClient runtimeViewModel);
    }
}
