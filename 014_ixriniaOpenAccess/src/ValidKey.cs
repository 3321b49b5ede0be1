/*
 * Holds a virtual key with its indicator number and purpose. Clone gives a shallow copy whose
 * properties can change independently.
 */
using ixrinia.Utilities;

// ReSharper disable once CheckNamespace
namespace ixrinia.OpenAccess
{
	public class ValidKey
	{
		public VirtualKey Key        { get; set; }
		public int Indicator  { get; set; }
		public KeyPurpose Purpose { get; set; }

		public ValidKey(VirtualKey key, int indicator, KeyPurpose purpose)
		{
			Key = key;
			Indicator = indicator;
			Purpose = purpose;
		}

		public ValidKey Clone()
		{
			return (ValidKey)MemberwiseClone();
		}
	}
}
