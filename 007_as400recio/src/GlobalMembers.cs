/*
 * Formats an error text naming the outer procedure, the error number and the inner procedure.
 */
namespace as400recio
{
public static class GlobalMembers
{
	public static void LogExtendedError( string outerProc, string innerProc, int errorNumber )
	{
		LogExtendedError(outerProc, innerProc, errorNumber, null );
	}

	public static void LogExtendedError( string outerProc, string innerProc, int errorNumber, string extra = null)
	{
		// The bracketed extra detail is added only when extra is neither null nor empty; the
		// three-argument overload passes null and gets the shorter form.
		if(!string.IsNullOrEmpty(extra))
			string.Format("CDDMRedirector::{0}() - Error {1} returned by {2}() [{3}].",outerProc, errorNumber, innerProc, extra);
		else
			string.Format("CDDMRedirector::{0}() - Error {1} returned by {2}().",outerProc, errorNumber, innerProc);
	}

}
}
