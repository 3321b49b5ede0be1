/*
 * Binds a posted form to a SessionModel attached to the user's existing session and applies the
 * posted values to the session's screens. CreateModel supplies the model only when a session
 * exists. The base binder then fills its properties through the BindProperty overrides, and
 * BindModel copies the action into the session. When the active screen is not transitional,
 * BindModel writes the posted values into the fields of the top and master screens. Option button
 * groups are turned into per-button values and bound before the individual fields. Errors during
 * this step are stored on the session instead of propagating.
 */
using obderio.Models.Session;
using obderio.Web;
using obderio.Web.Extensions;
using obderio.Web.Helpers;
using ixrinia.Fields;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using static ixrinia.ApplicationContext.OptionButtonField;

namespace obderio.Models.ModelBinders
{
    public class SessionModelBinder : DefaultModelBinder
    {
        private const string MasterScreenString = "MasterScreen";
        private const string TopScreenString = "TopScreen";

        public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            // The base binder calls CreateModel and BindProperty below. A null result means no
            // session existed, and that case has already been reported as a model error.
            SessionModel sessionModel = (SessionModel)base.BindModel(controllerContext, bindingContext);
            if (sessionModel == null)
            {
                return null;
            }

            IHttpSession session = sessionModel.Session;
            try
            {
                session.Action = sessionModel.ActionResult;
                IScreen activeScreen = session.ActiveScreen;
                IScreen masterScreen = session.MasterScreen;
                // A transitional screen is not bound from the form; its input action is set to "1"
                // so the session advances automatically.
                if (activeScreen?.Transitional ?? false)
                {
                    // auto-enter 
                    session.Action.InputAction = "1";
                }
                else
                {
                    if (activeScreen != null)
                    {
                        // Posted keys for the active screen are prefixed TopScreen and those for
                        // the master screen MasterScreen, and each screen reads only its own
                        // prefix.
                        BindModelToScreen(activeScreen, TopScreenString, controllerContext, bindingContext);
                    }

                    if (masterScreen != null)
                    {
                        BindModelToScreen(masterScreen, MasterScreenString, controllerContext, bindingContext);
                    }
                }

                // An empty input action after binding is reported as a model error, while the
                // model itself is still returned.
                if (string.IsNullOrEmpty(session.Action.InputAction))
                {
                    bindingContext.ModelState.AddModelError("Session", "Input required");
                }
            }
            catch (SessionStateException e)
            {
                // For a session-state exception, only its inner exception is recorded as the last
                // postback error. Either way the model is still returned to the action.
                session.LastPostBackException = e.InnerException;
            }
            catch (Exception exception)
            {
                session.LastPostBackException = exception;
            }

            return sessionModel;
        }

        protected override object CreateModel(ControllerContext controllerContext, ModelBindingContext bindingContext, Type modelType)
        {
            if (modelType != typeof(SessionModel))
            {
                return null;
            }

            // SessionOptions.None only looks up an existing session; if none is found, binding
            // yields a "Session Destroyed" error and a null model.
            if (!controllerContext.HttpContext.TryGetSession(SessionOptions.None, out IHttpSession session))
            {
                bindingContext.ModelState.AddModelError("Session", "Session Destroyed");
                return null;
            }

            return new SessionModel(session);
        }

        protected override void OnModelUpdated(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            // Without a session there is no model to validate (MVC 3 would validate it against a
            // null container and throw).
            if (bindingContext.Model == null)
            {
                return;
            }

            base.OnModelUpdated(controllerContext, bindingContext);
        }

        protected override void BindProperty(ControllerContext controllerContext, ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor)
        {
            // With no model, because the session was missing, property binding is skipped
            // entirely.
            if (bindingContext.Model == null)
            {
                return;
            }

            switch (propertyDescriptor.Name)
            {
                case nameof(SessionModel.ActiveInput):
                    // The active and focused inputs are posted as JSON text and deserialized into
                    // an InputIdentifier. A blank value leaves the property unchanged.
                    BindJsonProperty(bindingContext, propertyDescriptor, nameof(SessionModel.ActiveInput));
                    break;
                case nameof(SessionModel.FocusedInput):
                    BindJsonProperty(bindingContext, propertyDescriptor, nameof(SessionModel.FocusedInput));
                    break;
                case "Screen":
                    string screenTypeKey = CreateSubPropertyName(bindingContext.ModelName, "Screen");
                    string screenValue = bindingContext.ValueProvider.GetValue(screenTypeKey)?.AttemptedValue;
                    // The screen type is parsed case-insensitively. A blank or unrecognised value
                    // leaves the property at its current value instead of adding an error.
                    if (!string.IsNullOrWhiteSpace(screenValue) && Enum.TryParse(screenValue, true, out ScreenType screenType))
                    {
                        propertyDescriptor.SetValue(bindingContext.Model, screenType);
                    }

                    break;
                default:
                    base.BindProperty(controllerContext, bindingContext, propertyDescriptor);
                    break;
            }
        }

        private static void BindJsonProperty(ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor, string propertyName)
        {
            string key = CreateSubPropertyName(bindingContext.ModelName, propertyName);
            var value = bindingContext.ValueProvider.GetValue(key);
            if (!string.IsNullOrWhiteSpace(value?.AttemptedValue))
            {
                InputIdentifier inputIdentifier = JsonConvert.DeserializeObject<InputIdentifier>(value.AttemptedValue);
                propertyDescriptor.SetValue(bindingContext.Model, inputIdentifier);
            }
        }

        /// <summary>
        /// Requires a value provider that can enumerate its keys. GetKeysFromPrefix maps each
        /// direct child name under the screen prefix to its full posted key. Option groups are
        /// bound before the fields.
        /// </summary>
        private void BindModelToScreen(IScreen screen, string screenID, ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            if (!(bindingContext.ValueProvider is IEnumerableValueProvider valueProvider))
            {
                return;
            }

            System.Collections.Generic.IDictionary<string, string> values = valueProvider.GetKeysFromPrefix(screenID);

            BindModelToOptionGroups(screen, screenID, controllerContext, bindingContext, values);

            BindModelToFields(screen, screenID, controllerContext, bindingContext, values);
        }

        private static void BindModelToFields(IScreen screen, string screenID, ControllerContext controllerContext, ModelBindingContext bindingContext, System.Collections.Generic.IDictionary<string, string> screenValues)
        {
            var controls = screenValues.GroupBy(screenValue => screenValue.Key)
                .Select(controlValues => new
                {
                    fieldKey = controlValues.Key,
                    values = controlValues.ToList()
                });

            foreach (var control in controls)
            {
                // A negative result means the key is not a field control, and it is skipped.
                int fieldID = BrowserToServerIDConverter.ControlIDToFieldID(control.fieldKey);
                if (fieldID < 0)
                {
                    // This is not a valid look control.
                    continue;
                }

                IField field = screen.FindFieldById((uint)fieldID);
                if (field == null)
                {
                    // Field not found on screen.
                    continue;
                }

                // The child context's metadata is built from the found field instance, so the
                // field's own binder writes into that field. The model name becomes, for example,
                // "TopScreen.<key>".
                ModelBindingContext fieldContext = new ModelBindingContext(bindingContext)
                {
                    ValueProvider = bindingContext.ValueProvider,
                    ModelMetadata = new EmptyModelMetadataProvider().GetMetadataForType(() => field, field.GetType()),
                    ModelName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", screenID, control.fieldKey)
                };

                // The binder is looked up by the field's runtime type; if none is registered, the
                // field is left unbound.
                IModelBinder fieldBinder = System.Web.Mvc.ModelBinders.Binders.GetBinder(field.GetType());
                fieldBinder?.BindModel(controllerContext, fieldContext);
            }
        }

        private void BindModelToOptionGroups(IScreen screen, string screenID, ControllerContext controllerContext, ModelBindingContext bindingContext, System.Collections.Generic.IDictionary<string, string> screenValues)
        {
            if (!(bindingContext.ValueProvider is IEnumerableValueProvider valueProvider))
            {
                return;
            }

            // Matches each option group on the screen to a posted child key equal to its group
            // name. The posted full key, such as "TopScreen.<group>", becomes the key whose value
            // is read below.
            var joined = OptionButtonGroups(screen).Join(screenValues, optionButtonGroup => optionButtonGroup.GroupName, screenValue => screenValue.Key, (optionButtonGroup, screenValue) => new
            {
                OptionButtonFieldKey = screenValue.Value,
                OptionGroup = optionButtonGroup
            });
            foreach (var set in joined)
            {
                if (!valueProvider.ContainsPrefix(set.OptionButtonFieldKey))
                {
                    continue;
                }

                var result = valueProvider.GetValue(set.OptionButtonFieldKey);

                // Bind all buttons in this group.
                var nvc = new System.Collections.Specialized.NameValueCollection();
                foreach (IOptionButtonField button in set.OptionGroup.OptionButtons)
                {
                    string id = BrowserToServerIDConverter.BrowserControlID(button.ID);
                    string valueKey = FieldModelBinder.CreateSubPropertyName(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", screenID, id), "Value");
                    // The posted group value names the selected button's Value key. That button
                    // receives "1" and every other button in the group receives "0", so for
                    // buttons b1 and b2 with b2 selected the entries are 0 and 1.
                    nvc.Add(valueKey, result.AttemptedValue == valueKey ? "1" : "0");
                }

                NameValueCollectionValueProvider nvcValueProvider = new NameValueCollectionValueProvider(nvc, CultureInfo.CurrentCulture);
                ModelBindingContext bindingValueProvider = new ModelBindingContext(bindingContext)
                {
                    ValueProvider = new EnumerableValueProvider(nvcValueProvider, nvc.AllKeys),
                    ModelMetadata = bindingContext.ModelMetadata
                };

                // The screen is bound again, this time through a provider that holds only these
                // synthetic button values, so the field binders set each button in the group.
                BindModelToScreen(screen, screenID, controllerContext, bindingValueProvider);
            }
        }
    }
}
