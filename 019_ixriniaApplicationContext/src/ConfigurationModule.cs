/*
 * Registers the shared registry, per-scope recognition configuration and per-scope settings with
 * the Autofac container. Each newly activated recognition configuration gets the module's
 * ClientType.
 */
using Autofac;
using ixrinia.Configuration;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    public class ConfigurationModule : Module
    {
        public ClientType ClientType { get; set; }
        
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            
            builder.RegisterType<Registry>().As<IRegistry>().SingleInstance();

            builder.RegisterType<RecognitionConfiguration>()
                .OnActivated(handler =>
                {
                    // The lambda captures the module, so ClientType is read when each instance is
                    // activated rather than when Load runs.
                    handler.Instance.ClientType = this.ClientType;
                })
                .InstancePerLifetimeScope();

            builder.RegisterType<Settings>().As<ISettings>().InstancePerLifetimeScope();
        }
    }
}
