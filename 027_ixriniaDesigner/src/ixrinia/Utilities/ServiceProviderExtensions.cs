/*
 * Provides typed wrappers over IServiceProvider.GetService. Each casts the result with as, so a
 * missing service or one of another type becomes null. Two overloads substitute a fixed default,
 * or call a factory only in that null case.
 */
using System;
using System.ComponentModel.Design;

namespace ixrinia.Utilities
{
    public static class ServiceProviderExtensions
    {
        public static TServiceType GetService<TServiceType>(this IServiceProvider serviceProvider)
            where TServiceType : class
        {
            return serviceProvider.GetService(typeof(TServiceType)) as TServiceType;
        }

        public static TServiceType GetService<TServiceType>(this IServiceProvider serviceProvider, TServiceType defaultValue)
            where TServiceType : class
        {
            return serviceProvider.GetService(typeof(TServiceType)) as TServiceType ?? defaultValue;
        }

        public static TServiceType GetService<TServiceType>(this IServiceProvider serviceProvider, Func<TServiceType> createDefaultValue)
            where TServiceType : class
        {
            return serviceProvider.GetService(typeof(TServiceType)) as TServiceType ?? createDefaultValue();
        }

    }
}
