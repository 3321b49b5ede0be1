/*
 * Delegate type for handlers that receive a MacroActionViewModel and return nothing.
 */
namespace ixrinia.IDE {
    internal delegate void ModifiedSpecialLastActionHandler(MacroActionViewModel action);
}
