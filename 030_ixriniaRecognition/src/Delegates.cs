/*
 * Callback signatures for telling listeners that host fields were added, deleted, moved or reset,
 * or that the host screen was updated.
 */
using ixrinia.Objects;

namespace ixrinia.Recognition
{
    public delegate void HostFieldAddedDelegate(HostField hostField);
    public delegate void HostFieldDeletedDelegate(HostField hostField);
    public delegate void HostFieldMovedDelegate(HostField hostField, int indexFrom, int indexTo);
    public delegate void HostFieldsResetDelegate();
    public delegate void HostScreenUpdatedDelegate();
    public delegate void UpdateDelegate();

    public delegate void HostScreenAppliedMapDelegate();
}
