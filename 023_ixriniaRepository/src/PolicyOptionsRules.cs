/*
 * Holds policy settings: a session limit and four feature switches. PolicyRulesOptions turns them
 * into a fixed-layout record (POLREC) and back, packing the switches into one flags value.
 * PolicyRules adds export to and import from an XML element, and Save goes through a repository
 * item wrapper. Import saves through the dispatcher after it updates the values.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Utilities;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Repository
{
	public class PolicyRulesOptions : IPolicyRules, IBinarySerializable
	{
		private const int DEFSESSIONS = 8;
		private const int MAXSESSIONS = 32767;

		/// <summary>
		/// Deserialize resets values outside 1 to 32767 to 8; Serialize casts to short.
		/// </summary>
		public int MaxSessions { get; set; } = DEFSESSIONS;
		public bool PasswordCacheFeature { get; set; } = true;
		public bool ClipboardFeature { get; set; } = true;
		public bool ConnectionsFeature { get; set; } = true;
		public bool InternetAddressesFeature { get; set; } = true;


		public bool Deserializing { get; set; }

		public bool IsInvalid => false;

		/// <summary>
		/// Converts the flags for the record's short field and back.
		/// </summary>
		private int FeaturePolicyFlagsInt
		{
			get => (int)FeaturePolicyFlags;
			set => FeaturePolicyFlags = (FeaturePolicyFlags)value;
		}

		public FeaturePolicyFlags FeaturePolicyFlags
		{
			get
			{
				// Starts with all 16 low bits set and clears only the bits of disabled features,
				// so bits outside the four are always set. Example: with only ClipboardFeature
				// false, the value is 0xFFFF with the Clipboard bit cleared.
				var value = (FeaturePolicyFlags)0xFFFF;
				if (!PasswordCacheFeature) value &= ~FeaturePolicyFlags.PasswordCache;
				if (!ClipboardFeature) value &= ~FeaturePolicyFlags.Clipboard;
				if (!ConnectionsFeature) value &= ~FeaturePolicyFlags.Connections;
				if (!InternetAddressesFeature) value &= ~FeaturePolicyFlags.InternetAddresses;
				return value;
			}
			set
			{
				// A feature is on only when all bits of its flag are set; other bits are dropped.
				PasswordCacheFeature = (value & FeaturePolicyFlags.PasswordCache) == FeaturePolicyFlags.PasswordCache;
				ClipboardFeature = (value & FeaturePolicyFlags.Clipboard) == FeaturePolicyFlags.Clipboard;
				ConnectionsFeature = (value & FeaturePolicyFlags.Connections) == FeaturePolicyFlags.Connections;
				InternetAddressesFeature = (value & FeaturePolicyFlags.InternetAddresses) == FeaturePolicyFlags.InternetAddresses;
			}
		}

		public void Deserialize(byte[] bytes)
		{
			Deserializing = true;
			var polr = MarshalHelper.RawDeserialize<POLREC>(bytes);
			MaxSessions = polr.MaxSessions;
			// Example: a stored 0 or a negative value gives 8 sessions.
			if (MaxSessions < 1 || MaxSessions > MAXSESSIONS) MaxSessions = DEFSESSIONS;
			FeaturePolicyFlagsInt = polr.FeaturePolicies;
			Deserializing = false;
		}

		public byte[] Serialize()
		{
			return MarshalHelper.RawSerialize(new POLREC
			{
				Size = (short)Marshal.SizeOf(typeof(POLREC)),
				MaxSessions = (short)MaxSessions,
				FeaturePolicies = (short)FeaturePolicyFlagsInt
			});
		}
	}

	public class PolicyRules : PolicyRulesOptions
	{
		private readonly RepositoryItemWrapper<PolicyRulesOptions> m_PolicyRulesOptionsWrapper;
		private readonly IDispatcher m_Dispatcher;

		public PolicyRules(IRepositoryItemView<PolicyRulesOptions> policyRulesOptionsView, IDispatcher dispatcher)
		{
			m_PolicyRulesOptionsWrapper = new RepositoryItemWrapper<PolicyRulesOptions>(this, policyRulesOptionsView);
			m_Dispatcher = dispatcher;
		}

		public void Save()
		{
			m_PolicyRulesOptionsWrapper.Save();
		}
		
		public XElement ToXElement()
		{
			return new XElement("Policies"
				, new XElement("MaxSessions", MaxSessions)
				, new XElement("Features"
					, new XElement("PasswordCache", PasswordCacheFeature)
					, new XElement("Clipboard", ClipboardFeature)
					, new XElement("Connections", ConnectionsFeature)
					, new XElement("InternetAddresses", InternetAddressesFeature)
				)
			);
		}

		public void Import(XElement element)
		{
			if (element == null) return;
			// A null element leaves all values unchanged; any other name throws.
			if (element.Name != "Policies") throw new XmlException("Expecting <Policies> XML tag");

			MaxSessions = int.Parse(element.Element("MaxSessions").Value);
			var features = element.Element("Features");
			// Without a Features element the four switches keep their current values.
			if (features != null)
			{
				PasswordCacheFeature = bool.Parse(features.Element("PasswordCache").Value);
				ClipboardFeature = bool.Parse(features.Element("Clipboard").Value);
				ConnectionsFeature = bool.Parse(features.Element("Connections").Value);
				InternetAddressesFeature = bool.Parse(features.Element("InternetAddresses").Value);
			}
			// The save is routed through the dispatcher rather than run on the calling thread.
			m_Dispatcher.Invoke(new Action(Save));
		}

		public override string ToString()
		{
			return "Policies";
		}

	}
}
