/*
 * Turns a socket or system error code into localized message text. Ten specific codes each have
 * their own resource, returned without formatting. Otherwise a range message is formatted with the
 * code: 10050 gives the WinSock text with 10050, 2005 gives the system text with 5 because 2000 is
 * taken off, and 42 gives the undefined-code text with 42.
 */
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
	#region WinSockErrors
	public static class WinSockErrors
	{
		#region public functions
		public static string ErrorText (int rc)
		{
			Strings resource;
			switch (rc)
			{
				case 10047: resource = Strings.ADDRESSFAMILYNOTSUPPORTED_wsae; break;
				case 10049: resource = Strings.ADDRESSNOTAVAILABLE_wsae; break;
				case 10053: resource = Strings.CONNECTIONABORTED_wsae; break;
				case 10054: resource = Strings.CONNECTIONRESETBYPEER_wsae; break;
				case 10060: resource = Strings.CONNECTIONTIMEDOUT_wsae; break;
				case 10061: resource = Strings.CONNECTIONREFUSED_wsae; break;
				case 10063: resource = Strings.NAMETOOLONG_wsae; break;
				case 10064: resource = Strings.HOSTDOWN_wsae; break;
				case 10065: resource = Strings.HOSTUNREACHABLE_wsae; break;
				case 11001: resource = Strings.HOSTNOTFOUND_wsae; break;
				default:
					if ((rc >= 10000) && (rc < 20000))
						resource = Strings.WSABASEERR_wsae;
					else if ((rc >= 2000) && (rc < 3000))
					{
						resource = Strings.SYSTEMERRBASEDECIMAL_wsae;
						rc -= 2000;
					}
					else
						resource = Strings.UNDEFINEDERRORCODE_wsae;

					return string.Format(StringResource.Load<Strings>(resource), rc);
			}
			return StringResource.Load<Strings>(resource);
		}
		#endregion
	}
	#endregion
}
