using System;

namespace ixrinia.Resources
{
	/// <summary>
	/// Names the resource string that holds the display text of an enum member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class EnumResourceStringKeyAttribute : Attribute {
		public EnumResourceStringKeyAttribute(string key) {
			Key = key;
		}

		/// <summary>
		/// The resource name, e.g. "EnumLinkTypes_Hidden".
		/// </summary>
		public string Key { get; }
	}
}
