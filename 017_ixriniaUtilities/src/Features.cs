/*
 * Keeps a fixed set of named feature switches as static IFeature properties, each starting on or
 * off, and lets configuration flip them by name. The static constructor applies the "Features" app
 * setting once, before any member is used. LoadFromCommandLineArgs can then apply a "--features="
 * argument on top of it. Enable parses the comma list, Find resolves each name to a property by
 * reflection, and IsEnabled reads the result.
 */
using System;
using System.Configuration;
using System.Reflection;

namespace ixrinia.Utilities {
    public class Features {
        #region Known features.

        public static IFeature CanvasLayout { get; } = new AlwaysDisabled();

        public static IFeature CacheLayoutObjects { get; } = new AlwaysEnabled();
        public static IFeature KeyboardBuffer { get; } = new AlwaysEnabled();

        public static IFeature LocalLicenseDetails { get; } = new AlwaysDisabled();
        public static IFeature TransitionalScreenWhenBusy { get; } = new AlwaysEnabled();

        public static IFeature OpenDSPF { get; } = new AlwaysDisabled();

        public static IFeature PushUpdates { get; } = new AlwaysEnabled();

        public static IFeature OutputTab { get; } = new AlwaysEnabled();

        public static IFeature TestDisabled { get; } = new AlwaysDisabled();

        public static IFeature TestEnabled { get; } = new AlwaysEnabled();

        public static IFeature UseManagedComms { get; } = new AlwaysEnabled();
        public static IFeature UseManagedDdm { get; } = new AlwaysEnabled();

        public static IFeature UseHostPerPartitionLicensing { get; } = new AlwaysDisabled();

        public static IFeature UniqueHostLicenseManager { get; } = new AlwaysDisabled();

        public static IFeature UseNativeLocalLicense { get; } = new AlwaysEnabled();

        public static IFeature DisableSystemDpi { get; } = new AlwaysEnabled();

        public static IFeature WebDispatcher { get; } = new AlwaysDisabled();


        #endregion

        #region Feature switch implementation.

        //
        // Class representing a single feature
        //
        protected class Feature :IFeature {
            /// <summary>
            /// Settable so that Enable can change a switch after it is constructed.
            /// </summary>
            public bool IsEnabled { get; set; }

            public Feature( bool defaultState ) {
                this.IsEnabled = defaultState;
            }
        }

        //
        // Feature is enabled by default.
        // Use for features that will become part of released code.
        //
        protected class AlwaysEnabled :Feature {
            /// <summary>
            /// Only sets the starting state; Enable can still turn such a switch off, and the same
            /// holds the other way for AlwaysDisabled.
            /// </summary>
            public AlwaysEnabled() : base(true) { }
        }

        //
        // Feature is disabled by default.
        // Use for features that could be harmful to users.
        //
        protected class AlwaysDisabled :Feature {
            public AlwaysDisabled() : base(false) { }
        }

        //
        // Feature is only enabled in Debug builds
        //
        protected class EnabledInDebugBuildOnly :Feature {
            public EnabledInDebugBuildOnly() : base(false) { }
        }

        //
        // Feature is enabled in Release builds
        //
        protected class EnabledInReleaseBuildOnly :Feature {
            public EnabledInReleaseBuildOnly() : base(true) { }
        }
        #endregion

        #region Loading from environment

        /// <summary>
        /// Property initializers run before this body, so every switch exists when the setting is
        /// applied. An unknown name in the setting is ignored, but the entries before it stay
        /// applied.
        /// </summary>
        static Features() {
            LoadFromAppConfig();
        }

        private static void LoadFromAppConfig() {
            if (Assembly.GetEntryAssembly() != null) {
                ConfigurationManager.OpenExeConfiguration( Assembly.GetEntryAssembly()?.Location );
            }
            var features = ConfigurationManager.AppSettings["Features"];
            if (!string.IsNullOrEmpty( features )) {
                Enable(features,out string invalid);
            }
        }

        #endregion

        /// <summary>
        /// Entries are separated by commas and are not trimmed; a leading + or no prefix enables,
        /// and - disables. Processing stops at the first unknown name, which returns false with
        /// that raw entry in invalid, while earlier entries stay applied. Example:
        /// "+PushUpdates,-outputtab,,Bogus" enables PushUpdates, disables OutputTab (names ignore
        /// case), skips the empty entry, then returns false with invalid set to "Bogus".
        /// </summary>
        public static bool Enable( string value , out string invalid ) {
            invalid = null;
            foreach (var entry in value.Split( ',' )) {
                if (!string.IsNullOrEmpty(entry)) {
                    bool validFeature = true;
                    var featureValue = entry;
                    switch (featureValue[ 0 ]) {
                        case '+':
                            featureValue = featureValue.Substring( 1 );
                            break;
                        case '-':
                            featureValue = featureValue.Substring( 1 );
                            validFeature = false;
                            break;
                    }
                    var feature = Find( featureValue ) as Feature;
                    if (feature != null) {
                        feature.IsEnabled = validFeature;
                    } else {
                        invalid = entry;
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool IsEnabled( string featureName ) {
            // Unknown names count as disabled.
            return Features.Find(featureName)?.IsEnabled == true;
        }

        /// <summary>
        /// Only properties whose value is a Feature are returned, so a non-feature property or any
        /// other IFeature implementation yields null.
        /// </summary>
        public static IFeature Find( string name ) {
            var property = typeof(Features).GetProperty(name,BindingFlags.Public | BindingFlags.Static| BindingFlags.GetProperty | BindingFlags.IgnoreCase );
            if (property != null) {
                var feature = property.GetValue( null ) as Feature;
                if(feature!=null) {
                    return feature;
                }
            }
            return null;
        }

        public static void LoadFromCommandLineArgs( string[] args ) {
            int featureIndex = -1;
            // Only the first argument starting with the case-sensitive "--features=" prefix is
            // used, and the invalid name reported by Enable is discarded.
            if( (featureIndex = Array.FindIndex(args, item => item.StartsWith("--features=", StringComparison.Ordinal) )) != -1) {
                Features.Enable(args[featureIndex].Substring("--features=".Length),out string invalid);
            }
        }
    }
}
