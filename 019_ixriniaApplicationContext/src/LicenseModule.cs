/*
 * Registers the license services with Autofac. The license provider, host license manager and
 * license factory are shared singletons, while the other types use Autofac's default of a new
 * instance per resolution. The local license implementation is chosen by a feature flag when Load
 * runs. Resolving IDeveloperHostLicense always throws NotSupportedException. The factory is given
 * the module's ProductType.
 */
using System;
using Autofac;
using ixrinia.License;
using ixrinia.License.ProtectionPlus;
using ixrinia.Utilities;
using ixrinia.Utilities.IO;

namespace ixrinia.ApplicationContext
{
    public class LicenseModule : Module
    {
        public ProductType ProductType { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<LicenseProvider>().As<ILicenseProvider>().SingleInstance();
            builder.RegisterType<NlhlmProcessManager>().As<IHostLicenseProcessManager>();
            builder.RegisterType<MemoryMappedFileProvider>().As<IMemoryMappedFileProvider>();
            builder.RegisterType<HostLicenseManager>().As<IHostLicenseManager>().SingleInstance();
            
            builder.RegisterType<HostLicenseConfiguration>().As<IHostLicenseConfiguration>();
            // Evaluated once when Load runs, so changing the feature afterwards does not switch
            // the registered ILocalLicense type.
            if (Features.UseNativeLocalLicense.IsEnabled)
            {
                builder.RegisterType<ProtectionPlusLocalLicense>().As<ILocalLicense>();
            }
            else
            {
                builder.RegisterType<LocalLicense>().As<ILocalLicense>();
            }
            
            builder.RegisterType<HostLicense>().As<IHostLicense>();

            builder.Register<IDeveloperHostLicense>(c => throw new NotSupportedException());

            // ProductType's value is taken when Load runs, so it must be set on the module
            // beforehand.
            builder.RegisterType<LicenseFactory>().As<ILicenseFactory>()
                .WithParameter(new TypedParameter(typeof(ProductType), ProductType))
                .SingleInstance();
        }
    }
}
