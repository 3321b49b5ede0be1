/*
 * Holds the options for creating a screen: design-mode and dummy flags, data binding, a tag,
 * loaded state, an optional layout engine and a property type error callback. As a struct its
 * fields start at defaults, so two getters supply fallbacks. Data binding reads as enabled unless
 * it was explicitly set. The callback falls back to a static handler in design mode.
 */
using System.Collections.Generic;
using ixrinia.Controls;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    public struct CreateScreenOptions
    {
        private bool m_bIsDesignMode;
        private bool m_bIsDummy;
        /// <summary>
        /// Nullable so an unassigned value, as in a default struct, can be told apart from an
        /// explicit false and read as true.
        /// </summary>
        private bool? m_IsDataBindingEnabled;
        private PropertyTypeErrorCallbackDelegate m_PropertyExceptionCallback;
        private string m_szTag;
        private bool m_IsLoaded;
        private LayoutEngine? m_Layout;

        public bool IsDesignMode
        {
            get => m_bIsDesignMode;
            set => m_bIsDesignMode = value;
        }

        public bool IsDummy
        {
            get => m_bIsDummy;
            set => m_bIsDummy = value;
        }

        public bool IsDataBindingEnabled
        {
            get => m_IsDataBindingEnabled ?? true;
            set => m_IsDataBindingEnabled = value;
        }

        public PropertyTypeErrorCallbackDelegate PropertyExceptionCallback
        {
            // A callback that was set explicitly always wins. Otherwise design mode gets a new
            // delegate to OnPropertyTypeErrorCallback on every read, and other modes get null.
            get => m_PropertyExceptionCallback ??
                   (IsDesignMode ? new PropertyTypeErrorCallbackDelegate(OnPropertyTypeErrorCallback) : null);
            set => m_PropertyExceptionCallback = value;
        }

        public string Tag
        {
            get => m_szTag;
            set => m_szTag = value;   
        }

        public bool IsLoaded
        {
            get => m_IsLoaded;
            set => m_IsLoaded = value;
        }
        
        public LayoutEngine? Layout
        {
            get => m_Layout;
            set => m_Layout = value;
        }

        public static void OnPropertyTypeErrorCallback(List<TypeExceptionData> listTypeExceptionData)
        {
            // Only the first entry's exception message is shown. Nothing is shown for an empty
            // list, a null first exception or a null HintAssistant.Current.
            if(listTypeExceptionData.Count > 0 && listTypeExceptionData[0].exception != null)
                HintAssistant.Current?.ShowError($"{listTypeExceptionData[0].exception.Message} {UIStrings.RunCompatibility}");
        }
    }
}
