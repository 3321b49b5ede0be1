/*
 * Registers logging with Autofac: one logger factory that also serves as the log message provider,
 * and one trace-category logger created from it.
 */
using Autofac;
using ixrinia.Utilities.Logging;
using System.Diagnostics;

namespace ixrinia.Utilities
{
    public class UtilitiesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<LoggerFactoryAndMessageProvider>()
                .As<ILoggerFactory>()
                .As<ILogMessageProvider>()
                .SingleInstance()
                .OnActivated(handler =>
                {
                    NewlookTraceSubscriber tsub = new NewlookTraceSubscriber();
                    handler.Instance.Subscribe(tsub);
                });

            builder.Register((context) =>
            {
                ILoggerFactory f = context.Resolve<ILoggerFactory>();
                return f.CreateLogger<LogCategory>(LogCategory.Trace);
            })
                .As<ILogger>()
                .SingleInstance();
        }
    }
}
