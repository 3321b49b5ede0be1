/*
 * Base for field view models. It holds the field and the session settings, reads the field's named
 * properties as strings with defaults, and sets the common attributes in its constructor: CSS
 * classes, control name, data-id and disabled. Derived constructors run it first and then add
 * their own attributes. They use the protected helpers to append client events when a handler
 * property is non-empty, to mark model-state errors, and to pick image paths through a fallback
 * chain. FindControlWithHighestTabIndex scans the field's screen by tab order.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using ixrinia.Fields;
using InputType = ixrinia.Fields.InputType;
using obderio.Web.Helpers;
using ixrinia.Objects;
using ixrinia.Utilities;
using DateTime = ixrinia.Utilities.DateTime;
using obderio.Web.Configuration;
using obderio.Web.Extensions;

namespace obderio.ViewModels.Session.Controls
{
    public class FieldViewModelBase<TFieldType> : ViewModelBase where TFieldType : IField
    {
        public string DisplayFormat { get { return GetPropertyStringOrDefault("DisplayFormat"); } }

        public bool Enabled { get { return Field.Enabled; } }

        public TFieldType Field { get; protected set; }

        public bool HasFocus { get; protected set; }

        /// <summary>
        /// A missing MaxLength gives -1; a stored value is read back from its string form with
        /// Convert.ToInt32.
        /// </summary>
        public int MaxLength { get { return Convert.ToInt32(GetPropertyStringOrDefault("MaxLength", "-1")); } }

        public string OnChange { get { return GetPropertyStringOrDefault("OnChange", ""); } }

        public string OnClick { get { return GetPropertyStringOrDefault("OnClick", ""); } }

        public string OnDblClick { get { return GetPropertyStringOrDefault("OnDblClick", ""); } }

        public string OnGotFocus { get { return GetPropertyStringOrDefault("OnGotFocus", ""); } }

        public string OnLostFocus { get { return GetPropertyStringOrDefault("OnLostFocus", ""); } }

        public string OnMouseEnter { get { return GetPropertyStringOrDefault("OnMouseEnter", ""); } }

        public string OnMouseExit { get { return GetPropertyStringOrDefault("OnMouseExit", ""); } }

        public string PlaceholderText { get { return GetPropertyStringOrDefault("Placeholder", ""); } }

        /// <summary>
        /// Convert.ToBoolean accepts True or False in any letter case, so a stored bool round-trips
        /// through its string form. The property is virtual, so subclasses can replace the rule.
        /// </summary>
        public virtual bool ReadOnly { get { return Convert.ToBoolean(GetPropertyStringOrDefault("ReadOnly", "false")); } }

        public IHttpSettings Settings { get; private set; }

        /// <summary>
        /// ToolTip and Text are read-only here; assigning either one throws NotSupportedException.
        /// </summary>
        public override string ToolTip { get { return GetPropertyStringOrDefault("ToolTipText", ""); } set { throw new NotSupportedException(); } }

        /// <summary>
        /// Falls back from the Text property to Caption, and then to an empty string.
        /// </summary>
        public override string Text { get { return GetPropertyStringOrDefault("Text", GetPropertyStringOrDefault("Caption")); } set { throw new NotSupportedException(); } }

        /// <summary>
        /// Shifted up by one, so a ZOrder of 0 renders as z-index 1.
        /// </summary>
        public int ZIndex { get { return Field.ZOrder + 1; } }

        /// <summary>
        /// Maps the field input types to HTML5 input type values; StandardInput and any unlisted
        /// value give an empty string.
        /// </summary>
        public static string InputTypeToHtmlString(InputType inputType)
        {
            switch (inputType)
            {
                case InputType.StandardInput:
                    return String.Empty;

                case InputType.Email:
                    return "email";

                case InputType.Number:
                    return "number";

                case InputType.Search:
                    return "search";

                case InputType.Telephone:
                    return "tel";

                case InputType.URL:
                    return "url";

                default:
                    return String.Empty;
            }
        }

        public static bool IsInputTypeOnlyForMobile(InputType inputType)
        {
            if (inputType == InputType.Number)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Field must be assigned before the attribute calls, which read it. HasFocus compares
        /// object references, so it is true only when the field is enabled and the screen's active
        /// control is this exact instance.
        /// </summary>
        protected FieldViewModelBase(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, TFieldType field) : base(browserCapabilities)
        {
            Settings = httpSettings;
            Field = field;

            Attributes.AppendCssClasses(Field);
            Attributes.SetControlName(Field);
            Attributes.Add("data-id", Field.ID.ToString());
            HasFocus = Enabled && (object)Field.Screen.ActiveControl == (object)Field;

            if (!Enabled)
            {
                Attributes.Disabled();
            }
        }

        protected void ApplyModelState(ModelState modelState)
        {
            // Only the first error's message becomes the tooltip; a null ModelState, or one with
            // no errors, leaves the attributes untouched.
            const string LookError = "look-error";

            if (modelState != null && modelState.Errors.Any())
            {
                Attributes.AppendCssClass(LookError);

                var errorMessage = modelState.Errors.First();
                Attributes.SetToolTip(errorMessage.ErrorMessage);
            }
        }

        protected void SetClickEvents(AttributeCollection attributes)
        {
            // Double-click is appended before click, so the two events land in that order.
            SetDoubleClickEvent(attributes);
            SetClickEvent(attributes);
        }

        protected void SetClickEvent(AttributeCollection attributes)
        {
            OnClick.CallActionWhenNotEmpty(() =>
            {
                attributes.AppendEvent("click");
            });
        }

        protected void SetDoubleClickEvent(AttributeCollection attributes)
        {
            OnDblClick.CallActionWhenNotEmpty(() =>
            {
                attributes.AppendEvent("dblclick");
            });
        }

        protected void SetChangeEvents(AttributeCollection attributes)
        {
            OnChange.CallActionWhenNotEmpty(() =>
            {
                attributes.AppendEvent("change");
            });
        }

        protected void SetFocusEvents(AttributeCollection attributes)
        {
            OnGotFocus.CallActionWhenNotEmpty(() =>
            {
                attributes.AppendEvent("gotfocus");
            });
        }

        protected void SetMouseEvents(AttributeCollection attributes)
        {
            OnMouseEnter.CallActionWhenNotEmpty(() =>
            {
                attributes.AppendEvent("mouseover");
            });

            OnMouseExit.CallActionWhenNotEmpty(() =>
            {
                attributes.AppendEvent("mouseout");
            });
        }

        /// <summary>
        /// Any value found, string or not, is converted with Convert.ToString; the default is
        /// returned only when the field lacks the property.
        /// </summary>
        protected string GetPropertyStringOrDefault(string propertyName, string defaultValue = "")
        {
            object propertyValue;
            if (Field.TryGetProperty(propertyName, out propertyValue))
            {
                return Convert.ToString(propertyValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Fallback chain: the field's property is used only if it is a non-empty string, then
        /// settingsImage, then defaultImage. A whitespace-only value passes here, unlike in
        /// SelectedImage. For example, img\a.png comes back as img/a.png.
        /// </summary>
        protected string ExtractImage(string imagePropertyName, string settingsImage = "", string defaultImage = "")
        {
            object imagePath;

            string imageToUse = null;
            if (Field.TryGetProperty(imagePropertyName, out imagePath) && typeof(string).IsInstanceOfType(imagePath))
            {
                imageToUse = (string)imagePath;
            }

            if (string.IsNullOrEmpty(imageToUse))
            {
                imageToUse = settingsImage;
            }

            if (string.IsNullOrEmpty(imageToUse))
            {
                imageToUse = defaultImage;
            }

            return PathConversion.ConvertBackslashesToForwardSlashes(imageToUse);
        }

        /// <summary>
        /// Returns the first path that is not null or whitespace. If none qualifies, the last path
        /// examined is passed on, or null for an empty list.
        /// </summary>
        protected string SelectedImage(params string[] imagePaths)
        {
            using (var fileEnum = imagePaths.ToList().GetEnumerator())
            {
                string imageToUse = null;

                while (String.IsNullOrWhiteSpace(imageToUse) && fileEnum.MoveNext())
                {
                    imageToUse = fileEnum.Current;
                }

                return PathConversion.ConvertBackslashesToForwardSlashes(imageToUse);
            }
        }

        /// <summary>
        /// Picks the control with the smallest TabIndex above the initial field's absolute TabIndex
        /// and below 327670. If none is found, it falls back to the control with the smallest
        /// positive TabIndex. With indexes 1, 2, 5 and 7, an initial 3 or -3 gives 5, and an
        /// initial 7 gives 1.
        /// </summary>
        protected IField FindControlWithHighestTabIndex(IField initialField)
        {
            var controlWithHighestTab = 327670;
            IField controlWithNextTabBelowControlWithHighestTab = null;

            foreach (var currentControl in Field.Screen.Controls)
            {
                if (currentControl.TabIndex > Math.Abs(initialField.TabIndex) && currentControl.TabIndex < controlWithHighestTab)
                {
                    controlWithHighestTab = currentControl.TabIndex;
                    controlWithNextTabBelowControlWithHighestTab = currentControl;
                }
            }

            if (controlWithNextTabBelowControlWithHighestTab == null)
            {
                // Same as above but for positive tab indexes (controlWithHighestTab is positive)
                foreach (var currentControl in Field.Screen.Controls)
                {
                    if (currentControl.TabIndex > 0 && currentControl.TabIndex < controlWithHighestTab)
                    {
                        controlWithHighestTab = currentControl.TabIndex;
                        controlWithNextTabBelowControlWithHighestTab = currentControl;
                    }
                }
            }

            return controlWithNextTabBelowControlWithHighestTab;
        }
    }
}
