/*
 * Wraps screen properties and global rules as display rows. Each row exposes a Description and a
 * Value text, and boolean settings render as an On or Off label in parentheses.
 */
namespace ixrinia.RuntimeClient
{
	using ixrinia.Fields;
	using ixrinia.Objects;
	using ixrinia.Resources;

	using System.Collections.Generic;

	public class AppliedScreenProperty
	{
		public IScreen Screen { get; }
		public Property Property { get; }

		/// <summary>
		/// A new pair is built on each read from the screen and the property's numeric code.
		/// </summary>
		public KeyValuePair<IScreen, int> ScreenAndProperty => new KeyValuePair<IScreen, int>(this.Screen, this.Property.PropertyCode);
		public AppliedScreenProperty(IScreen screen, Property property)
		{
			this.Screen = screen;
			this.Property = property;
		}

		/// <summary>
		/// Only boolean properties get text, so a true value yields "(" + On + ")" and any other
		/// property yields null. The cast expects Value to hold a bool whenever IsBoolean is set.
		/// </summary>
		public string Value => this.Property.IsBoolean ? "(" + ((bool)this.Property.Value ? UIStrings.On : UIStrings.Off) + ")" : null;
		/// <summary>
		/// Looked up by property code in the metadata registered for the Screen type. Null when the
		/// metadata or the matching entry is absent.
		/// </summary>
		public string Description => ObjectMetaInfoRegistry.Get(typeof(ixrinia.ApplicationContext.Screen))?.Properties.Find(this.Property.PropertyCode)?.DisplayName;
	}

	public class AppliedGlobalRule
	{
		public string Description { get; }
		public string Value { get; }

		/// <summary>
		/// This form is for a rule with no on/off state, so Value is empty rather than null.
		/// </summary>
		public AppliedGlobalRule(string description)
		{
			this.Description = description;
			this.Value = string.Empty;
		}

		public AppliedGlobalRule(string description, bool value)
		{
			this.Description = description;
			this.Value = "(" + (value ? UIStrings.On : UIStrings.Off) + ")";
		}
	}
}
