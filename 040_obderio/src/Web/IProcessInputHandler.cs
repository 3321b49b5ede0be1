/*
 * Breaks input processing over an ActionConversionResult into steps: locate the target screen and
 * field, apply focus, process fields, raise action-field events.
 */
using ixrinia.ApplicationContext;

namespace obderio.Web
{
    public interface IProcessInputHandler
    {
        void ApplyFocusToScreen(ActionConversionResult action);
        Screen FindTargetScreen(InputScreenType inputScreen, int fieldID, out Field inputField);
        void ProcessFields(ActionConversionResult action);
        bool TriggerActionFieldEvent(Screen targetScreen, Field actionField, ActionConversionResult action);
    }
}
