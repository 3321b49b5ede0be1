/*
 * Stores a title and prefix; reading Title passes the stored title through
 * SupportsTitlePrefixExtensions.DeriveTitleWithPrefix.
 */
using System;

namespace ixrinia.Utilities
{
	public class SupportsTitlePrefix : ISupportsTitlePrefix
	{
		private String m_Title;
		public String Title
		{
			get { return SupportsTitlePrefixExtensions.DeriveTitleWithPrefix(this, m_Title); }
			set { m_Title = value; } 
		}

		public String TitlePrefix { get; set; }
	}
}
