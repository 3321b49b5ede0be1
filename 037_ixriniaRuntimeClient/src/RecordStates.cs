/*
 * States a record can be in, from unlocked through lock failures and errors.
 */
namespace ixrinia.RuntimeClient
{
	public enum RecordStates
	{
		Unlocked,
		Locked,
		LockFailed,
		Error,
		ErrorLocked,
	}
}
