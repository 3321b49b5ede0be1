using ixrinia.Resources;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Static table of NLV codes, each with display text and a charset number. Every lookup below
	/// scans the table in order, and the first entry with a matching NLV wins.
	/// </summary>
	public class NLV
	{
		// flags
		public const uint NLV_INSTALLED = 1;
		/// <summary>
		/// The flags are single bits and can be combined with |. EnumNLVs and IsValidNLV test each
		/// bit on its own.
		/// </summary>
		public const uint NLV_SUPPORTED = 2;

		public NLV() { }

		/// <summary>
		/// Static field initializers run before this body, so NLVDesc is already filled even though
		/// it is declared further down. Entries with iID 0 keep their Text as written.
		/// </summary>
		static NLV()
		{
			for (int i = 0; i < NLVDesc.Length; i++)
				if (NLVDesc[i].iID != 0)
				{
					// Read, change and store back, so the new Text lands in the array even if
					// NLVDESC is a value type.
					var nlvdesc = NLVDesc[i];
					nlvdesc.Text = StringResource.Load(NLVDesc[i].iID);
					NLVDesc[i] = nlvdesc;
				}
		}

		// array containing all the NLV descriptions
		private static readonly NLVDESC[] NLVDesc = new NLVDESC[] {
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2902,		NLV = 2902,		Charset = 186,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2903,		NLV = 2903,		Charset = 186,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2904,		NLV = 2904,		Charset = 186,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2905,		NLV = 2905,		Charset = 163,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2909,		NLV = 2909,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2911,		NLV = 2911,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2912,		NLV = 2912,		Charset = 238,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2913,		NLV = 2913,		Charset = 204,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2914,		NLV = 2914,		Charset = 204,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2922,		NLV = 2922,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2923,		NLV = 2923,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2924,		NLV = 2924,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2925,		NLV = 2925,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2926,		NLV = 2926,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2928,		NLV = 2928,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2929,		NLV = 2929,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_FORMAT_NLV_2930,NLV = 2930,	Charset = 128,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2931,		NLV = 2931,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2932,		NLV = 2932,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2933,		NLV = 2933,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2937,		NLV = 2937,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2938,		NLV = 2938,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2939,		NLV = 2939,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2940,		NLV = 2940,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2942,		NLV = 2942,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2950,		NLV = 2950,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2954,		NLV = 2954,		Charset = 178,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2956,		NLV = 2956,		Charset = 162,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2957,		NLV = 2957,		Charset = 161,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2958,		NLV = 2958,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2962,		NLV = 2962,		Charset = 128,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2963,		NLV = 2963,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2966,		NLV = 2966,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2972,		NLV = 2972,		Charset = 222,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2974,		NLV = 2974,		Charset = 204,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2975,		NLV = 2975,		Charset = 238,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2976,		NLV = 2976,		Charset = 238,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2978,		NLV = 2978,		Charset = 238,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2979,		NLV = 2979,		Charset = 204,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2980,		NLV = 2980,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2981,		NLV = 2981,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2984,		NLV = 2984,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2986,		NLV = 2986,		Charset = 129,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2987,		NLV = 2987,		Charset = 136,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2989,		NLV = 2989,		Charset = 134,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2992,		NLV = 2992,		Charset = 238,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2994,		NLV = 2994,		Charset = 238,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2995,		NLV = 2995,		Charset = 0,	},
			new NLVDESC { Text = "", iID = Resources.Strings.STR_NLV_2996,		NLV = 2996,		Charset = 0,	},
		};

		/// <summary>
		/// Get NLV description.
		/// </summary>
		public static string GetNLVDesc(int nlv)
		{
			// Never returns null for an unknown NLV. For example, 1234 gives "1234 - Unsupported
			// NLV".
			foreach (var nd in NLVDesc)
				if (nlv == nd.NLV)
					return nd.Text;
			return string.Format("{0} - Unsupported NLV", nlv);
		}

		public static int GetDefaultNLV(int acp)
		{
			// GetACP reports the ACP of the current thread and so when a DLL is injected the ACP might
			// look different as the injector thread might be using a different ACP (locale => threadLocale).
			// We have to insert the first parameter if excluded to handle this.
			if (acp == 0)
				acp = (int)CodePage.GetACP();

			int charset = 2924; // NLV 2924 default to US English if no other match is found
			// The first FallbackLocaleInfo entry whose ACP matches wins. The value returned is
			// that entry's NLV, not a charset, despite the variable name.
			foreach (var FallbackLocaleInfo in LocaleInfo.FallbackLocaleInfo)
				if (FallbackLocaleInfo.iACP == acp)
				{
					charset = FallbackLocaleInfo.Info.iNLV;
					break;
				}
			return charset;
		}

		/// <summary>
		/// Return the character set conversion of the NLV.
		/// </summary>
		public static int TranslateNLVInfo(int nlv)
		{
			// Returns 0 both for an NLV missing from the table and for an entry whose Charset is
			// 0. IsValidNLV reads 0 as fitting any code page.
			foreach (var nd in NLVDesc)
				if (nlv == nd.NLV)
					return (int)nd.Charset;
			return 0;
		}

		/// <summary>
		/// Enumerate NLVs.
		/// </summary>
		public static IEnumerable<string> EnumNLVs(uint dwFlags)
		{
			// This is a lazy iterator, so the checks run again on every enumeration. With flags 0
			// it yields every entry, in table order, as decimal text.
			foreach (var nd in NLVDesc)
			{
				// if we want only supported NLVs, then know which ones are supported
				if ((dwFlags & NLV_SUPPORTED) == NLV_SUPPORTED && !IsValidNLV(nd.NLV, NLV_SUPPORTED))
					continue;

				// if we want only installed NLVs, know which ones are installed
				if ((dwFlags & NLV_INSTALLED) == NLV_INSTALLED && !IsValidNLV(nd.NLV, NLV_INSTALLED))
					continue;
				yield return NLVToString(nd.NLV);
			}
		}

		/// <summary>
		/// Check if NLV is valid.
		/// </summary>
		public static bool IsValidNLV(int nlv, uint flags)
		{
			// Returns false only when the NLV is not in the table or its charset differs from the
			// system's. With flags 0, or when dwPlatformId is 2, every listed NLV is accepted.
			foreach (var nd in NLVDesc)
			{
				// see if the nlv is in the array
				if (nd.NLV == nlv)
				{
					// if looking for an installed language...
					if ((flags & NLV_INSTALLED) == NLV_INSTALLED || (flags & NLV_SUPPORTED) == NLV_SUPPORTED)
					{
						// now, let's see if the os supports it...
						if (Win32Pinvoke.VersionInfo.dwPlatformId != 2)
						{
							// A Charset of 0 fits any system code page.
							int charset = TranslateNLVInfo(nlv);
							if (charset == 0)
								return true;

							// Otherwise the NLV's charset must equal the charset of the system
							// ACP. The thread ACP is not used here.
							int cpcharset = CodePage.TranslateACPInfo((int)CodePage.GetACP());
							if (charset != cpcharset)
								return false;
						}
					}
					return true;
				}
			}
			// Sorry, didn't find it
			return false;
		}

		public static int StringToNLV(string text)
		{
			// int.Parse throws on text that is not a number or is out of range. Input from
			// NLVToString always parses.
			return int.Parse(text);
		}

		public static string NLVToString(int nlv)
		{
			// StringToNLV reverses this.
			return string.Format("{0}", nlv);
		}
	}


	/// <summary>
	/// Encapsulates an NLV for data bindings.
	/// </summary>
	/// <remarks>
	/// As of .Net 2.0 FCL we cannot bind the NLV to WinForms or WPF controls because it contains private fields with public properties
	/// and many controls will complain about those, resulting in exceptions.
	/// </remarks>
	public struct Nlv
	{
		public Nlv(string displayName, int id)
		{
			DisplayName = displayName;
			Id = id;
		}

		public override string ToString()
		{
			// Returns the display name, so list controls with no display member show the name.
			return DisplayName;
		}

		public readonly string DisplayName;
		public readonly int Id;
	}

	/// <summary>
	/// List all known NLVs as Nlv objects.
	/// </summary>
	public class NlvList
	{
		public NlvList()
		{
		}

		/// <summary>
		/// Static, so every NlvList instance shares this list. It is built on the first read of
		/// Nlvs and never rebuilt, so later install changes are not picked up.
		/// </summary>
		private static List<Nlv> m_Nlvs;

		public static NlvList Instance
		{
			get
			{
				// Created on first use. The constructor is public, so other instances can exist,
				// but they share the same m_Nlvs.
				if (s_instance == null)
				{
					s_instance = new NlvList();
				}
				return s_instance;
			}
		}

		public ReadOnlyCollection<Nlv> Nlvs
		{
			get
			{
				// Each call returns a new read-only wrapper over the same list.
				if (m_Nlvs != null)
					return m_Nlvs.AsReadOnly();
				m_Nlvs = new List<Nlv>();
				// Only installed NLVs are listed, in table order, each paired with its loaded
				// description.
				foreach (var text in NLV.EnumNLVs(NLV.NLV_INSTALLED))
				{
					var id = NLV.StringToNLV(text);
					m_Nlvs.Add(new Nlv(NLV.GetNLVDesc(id), id));
				}
				return m_Nlvs.AsReadOnly();
			}
		}

		private static NlvList s_instance;
	}
}
