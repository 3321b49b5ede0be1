/*
 * Builds the screen layout for each screen. Canvas screens get a CanvasScreenLayout. Other screens
 * get a master or classic layout depending on MasterForm, rented from a pool when the
 * CacheLayoutObjects feature is on. Every master or classic layout receives the one shared
 * FontHandleCache and the field-layout pool of its own kind. ReleaseScreenLayout returns pooled
 * types to their pool and resets anything else. Dispose releases the cached fonts.
 */
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Utilities;
using system = System;
using appSettings = System.Configuration.ConfigurationManager;

namespace ixrinia.ApplicationContext
{

    public class LayoutManager : ILayoutManager
    {
        #region Public Fields
        /// <summary>
        /// Set once by the static constructor from the ApplicationDebugLayout app setting. It stays
        /// false when TryGetBoolean does not succeed.
        /// </summary>
        public static bool DEBUG_LAYOUT;
        #endregion

        #region Constructors
        static LayoutManager()
        {
            // GetEntryAssembly is null when the process has no managed entry point, so the open is
            // skipped in that case.
            if (null != system.Reflection.Assembly.GetEntryAssembly())
            {
                appSettings.OpenExeConfiguration(system.Reflection.Assembly.GetEntryAssembly()?.Location);
            }

            LoadFromAppConfig(appSettings.AppSettings);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Load the configuration settings from the provided collection.
        /// </summary>
        /// <param name="appSettingsCollection">
        /// The application settings.
        /// </param>
        private static void LoadFromAppConfig(system.Collections.Specialized.NameValueCollection appSettingsCollection)
        {
            if (appSettingsCollection.TryGetBoolean("ApplicationDebugLayout", out var debugLayout))
            {
                DEBUG_LAYOUT = debugLayout;
            }
        }
        #endregion

        #region ILayoutManager Implementation
        IScreenLayout ILayoutManager.CreateScreenLayout(IScreen screen, PropertyBag propertyBag)
        {
            return CreateScreenLayout((Screen)screen, propertyBag);
        }

        /// <summary>
        /// Releases the screen layout.
        /// </summary>
        /// <param name="screenLayout">The screen layout.</param>
        public void ReleaseScreenLayout(IScreenLayout screenLayout)
        {
            if (screenLayout == null)
            {
                return;
            }

            switch (screenLayout)
            {
                // Layouts are returned to a pool only while caching is enabled. Canvas layouts,
                // and all layouts when caching is off, are only reset.
                case ClassicScreenLayout classicScreenLayout when ixrinia.Utilities.Features.CacheLayoutObjects.IsEnabled:
                    ClassicScreenLayoutMemoryPool.Return(classicScreenLayout);
                    break;
                case MasterScreenLayout masterScreenLayout when ixrinia.Utilities.Features.CacheLayoutObjects.IsEnabled:
                    MasterScreenLayoutMemoryPool.Return(masterScreenLayout);
                    break;
                default:
                    screenLayout.ResetLayout();
                    break;
            }
        }
        #endregion

        #region Layout
        private FontHandleCache FontHandleCache { get; } = new FontHandleCache();

        /// <summary>
        /// Field pools hold up to 24000 items and screen pools up to 1000. Each pool is given
        /// VoidLayout as its per-item action.
        /// </summary>
        private MemoryPool<ClassicFieldLayout> ClassicFieldLayoutMemoryPool { get; } = new MemoryPool<ClassicFieldLayout>(24000, item => item.VoidLayout());

        private MemoryPool<ClassicScreenLayout> ClassicScreenLayoutMemoryPool { get; } = new MemoryPool<ClassicScreenLayout>(1000, item => item.VoidLayout());

        private MemoryPool<MasterFieldLayout> MasterFieldLayoutMemoryPool { get; } = new MemoryPool<MasterFieldLayout>(24000, item => item.VoidLayout());

        private MemoryPool<MasterScreenLayout> MasterScreenLayoutMemoryPool { get; } = new MemoryPool<MasterScreenLayout>(1000, item => item.VoidLayout());

        internal IScreenLayout CreateScreenLayout(Screen screen, PropertyBag propertyBag)
        {
            // This check comes first, so canvas screens never use the pools or the font cache.
            if (LayoutEngine.Canvas == screen.Layout)
            {
                return new Layout.CanvasScreenLayout(screen, propertyBag);
            }

            if (ixrinia.Utilities.Features.CacheLayoutObjects.IsEnabled)
            {
                if (screen.MasterForm)
                {
                    // Rent may return null, in which case a new layout is built. Either way,
                    // Create reinitialises it for this screen.
                    var result = MasterScreenLayoutMemoryPool.Rent() ?? new MasterScreenLayout();
                    result.Create(screen, propertyBag, FontHandleCache, MasterFieldLayoutMemoryPool);
                    return result;
                }
                else
                {
                    var result = ClassicScreenLayoutMemoryPool.Rent() ?? new ClassicScreenLayout();
                    result.Create(screen, propertyBag, FontHandleCache, ClassicFieldLayoutMemoryPool);
                    return result;
                }
            }

            // Even without caching, new layouts still receive the field-layout pool and the shared
            // font cache.
            if (screen.MasterForm)
            {
                var result = new MasterScreenLayout();
                result.Create(screen, propertyBag, FontHandleCache, MasterFieldLayoutMemoryPool);
                return result;
            }
            else
            {
                var result = new ClassicScreenLayout();
                result.Create(screen, propertyBag, FontHandleCache, ClassicFieldLayoutMemoryPool);
                return result;
            }
        }

        public void Dispose()
        {
            // Every cached font handle is disposed, including handles layouts obtained through
            // CreateFont, so this should follow the release of all layouts.
            FontHandleCache.Dispose();
        }
        #endregion
    }
}
