using System;
using System.ComponentModel;
using ixrinia.Configuration;
using ixrinia.Utilities;
using obderio;
using obderio.Interfaces;

namespace ixrinia.IDE
{
    /// <summary>
    /// Keeps one preview server in line with the current options and the open solution.
    /// </summary>
    public class DeveloperEmbeddedServer : IDisposable
    {
        private EmbeddedServer m_EmbeddedServer = null;

        private IDeveloperSolution Solution { get; }
        private ICommonUserConfiguration UserConfiguration { get; }

        public DeveloperEmbeddedServer(IDeveloperSolution solution, ICommonUserConfiguration userConfiguration)
        {
            Solution = solution;
            UserConfiguration = userConfiguration;
            ((INotifyPropertyChanged) Solution).PropertyChanged += OnSolutionPropertyChanged;
        }

        public Uri Uri => EmbeddedServer.Uri;
        public Uri RemoteUri => EmbeddedServer.RemoteUri;

        public EmbeddedServer EmbeddedServer
        {
            get
            {
                // A new server is needed when none exists or the current one no longer matches the
                // options.
                var recreate = true;

                if (m_EmbeddedServer != null)
                {
                    // LocalOnly is built as the inverse of ObderioAllowRemote, so equal values
                    // mean the remote-access setting changed. Example: options now 8000–8010 and
                    // the server sits on 8020, which is out of range, so it is replaced.
                    if (
                        m_EmbeddedServer.Port < Configuration.OptionsSingleton.Options.ObderioPortStart ||
                        m_EmbeddedServer.Port > Configuration.OptionsSingleton.Options.ObderioPortEnd ||
                        m_EmbeddedServer.LocalOnly == Configuration.OptionsSingleton.Options.ObderioAllowRemote)
                    {
                        m_EmbeddedServer.Stop();
                        m_EmbeddedServer = null;
                    }
                    else
                    {
                        recreate = false;
                    }
                }
                
                if (recreate)
                {
                    m_EmbeddedServer = CreateEmbeddedServerAndStart();
                }

                return m_EmbeddedServer;
            }
        }

        private EmbeddedServer CreateEmbeddedServerAndStart()
        {
            var server = new EmbeddedServer(
                Solution.Settings,
                UserConfiguration,
                AppPathResolver.BasePath,
                Configuration.OptionsSingleton.Options.ObderioPortStart,
                Configuration.OptionsSingleton.Options.ObderioPortEnd,
                Configuration.OptionsSingleton.Options.ObderioPortRandom,
                !Configuration.OptionsSingleton.Options.ObderioAllowRemote
            );
            server.Start();
            return server;
        }

        private void OnSolutionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of settings file means a different solution was opened.
            if (nameof(IDeveloperSolution.SettingsFileName) != e.PropertyName)
            {
                return;
            }

            // No server has been requested yet; the getter will build one when it is first needed.
            if (m_EmbeddedServer == null)
            {
                return;
            }

            // The embedded server contains some information from the old current solution,
            // that is why we should recreate it when the new current solution is set.
            // Stop the old one:
            m_EmbeddedServer.Stop();
            m_EmbeddedServer = null;
            // Create the new one, if the new current solution is not null:
            if (Solution.Settings != null)
            {
                m_EmbeddedServer = CreateEmbeddedServerAndStart();
            }
        }

        public void Dispose()
        {
            if (m_EmbeddedServer != null)
            {
                m_EmbeddedServer.Stop();
                m_EmbeddedServer = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
