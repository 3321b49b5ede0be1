using System;
using System.Collections.Generic;
using System.Text;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// A class used by the DataGridOptionsConverter to store Host Update screen field options.
	/// </summary>
	public class DataGridOptions
	{
		/// <summary>
		/// List of the Host Update screen field options
		/// </summary>
		private List<KeyValuePair<string, string>> Options { get; set; }

		/// <summary>
		/// Gets or sets the last option selected by the user.
		/// </summary>
		public string LastOption { get; set; }

		/// <summary>
		/// Gets the description of the default option.
		/// </summary>
		internal string DefaultDescription { get; private set; }

		private string m_DefaultOption;

		/// <summary>
		/// Gets the default option.
		/// </summary>
		/// <remarks>
		/// Only the first option in the Options list is considered to be the default, unless the InitialOption
		/// property has been explicitly set.  If InitialOption is set then that will be the default, even if it
		/// does not exist in the Options list. 
		/// </remarks>
		internal string DefaultOption
		{
			get
			{
				string defaultOption = m_DefaultOption;

				// Without an explicit non-empty default, the first option's key is used; if there
				// are no options, the stored value is returned unchanged.
				if (!IsDefaultOptionSet || string.IsNullOrEmpty(defaultOption))
				{
					// Make the first option the default option.
					var option = GetOption(0);
					if (string.IsNullOrEmpty(option) == false)
					{
						defaultOption = option;
					}
				}

				return defaultOption;
			}
			private set
			{
				m_DefaultOption = value;
			}
		}

		/// <summary>
		/// Whether the default option has been explicitly set (e.g. via the InitialOption property).
		/// </summary>
		private bool IsDefaultOptionSet { get; set; }

		/// <summary>
		/// Initializes a new instance of the DataGridOptions class.
		/// </summary>
		internal DataGridOptions()
		{
			IsDefaultOptionSet = false;
			// An empty default until an option is set or parsed.
			DefaultOption = string.Empty;
			DefaultDescription = ixrinia.Utilities.StringResource.Load<ixrinia.Resources.Strings>(ixrinia.Resources.Strings.TerminalUpdateScreenCommandDescription);
			LastOption = string.Empty;
			Options = new List<KeyValuePair<string, string>>();
		}
		
		/// <summary>
		/// Sets the default option.
		/// </summary>
		/// <param name="strOption">The default option.</param>
		/// <param name="bSpecified">Whether the value set was explicitly set.</param>
		public void SetDefaultOption(string strOption, bool bSpecified)
		{
			DefaultOption = strOption;
			IsDefaultOptionSet = bSpecified;
		}
		
		/// <summary>
		/// Converts the Options string to a List of KeyValuePairs and adds them to the Options property.
		/// </summary>
		/// <param name="value">The value received by the OptionsConverter.</param>
		public void ReplaceOptions(string value)
		{
			Options.Clear();

			AppendOptions(value);

		}

		/// <summary>
		/// Converts the Options string to a List of KeyValuePairs and adds them to the Options property.
		/// </summary>
		/// <param name="value">The value received by the OptionsConverter.</param>
		public void AppendOptions(string value)
		{
			char[] pars = "=;".ToCharArray();
			// Parsing works on a copy of the input string.
			string strVal = String.Copy(value);
			int pos = 0;

			// Parses "key=desc;key;key=desc". For "A=Yes;;B" the result is A with "Yes" and B with
			// an empty description.
			while (pos < strVal.Length)
			{
				string strOption = "";
				string strDesc = "";

				int nextPos = strVal.IndexOfAny(pars, pos);
				if (nextPos == -1)
				{
					strOption = strVal.Substring(pos);
					pos = strVal.Length;
				}
				else
				{
					// A separator at the current position, as in ";;" or a leading "=", is skipped
					// one character at a time.
					if (nextPos == pos)
					{
						++pos;
						continue;
					}

					strOption = strVal.Substring(pos, nextPos - pos);

					pos = nextPos;

					// After a bare key, pos stays on its ';', and the next pass steps over it.
					if (strVal[pos] == '=')
					{
						pos++;
						// Descriptions end only at ';', so a description may itself contain '='.
						nextPos = strVal.IndexOf(';', pos);
						if (nextPos == -1)
						{
							strDesc = strVal.Substring(pos);
							pos = strVal.Length;
						}
						else
						{
							strDesc = strVal.Substring(pos, nextPos - pos);
							pos = nextPos + 1;
						}
					}
				}

				this.Add(strOption, strDesc);
			}
		}

		/// <summary>
		/// Adds a value to the list of options.
		/// </summary>
		/// <param name="strOption">The option.</param>
		/// <param name="strDesc">The option description.</param>
		public bool Add(string strOption, string strDesc)
		{
			// Empty keys and repeated keys are rejected, so the first occurrence of a key wins.
			if (string.IsNullOrEmpty(strOption))
			{
				return false;
			}

			foreach (KeyValuePair<string, string> pair in this.Options)
			{
				if (pair.Key == strOption)
				{
					return false;
				}
			}

			this.Options.Add(new KeyValuePair<string, string>(strOption, strDesc));

			return true;
		}

		/// <summary>
		/// Returns the Option Value
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();

			foreach (var pair in Options)
			{
				if (sb.Length > 0)
				{
					sb.Append(";");
				}
				sb.Append(pair.Key);
				// The "=" is written only when there is a description, which mirrors the format
				// AppendOptions reads.
				if (!string.IsNullOrEmpty(pair.Value))
				{
					sb.Append("=");
					sb.Append(pair.Value);
				}
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Gets the option at a specific position.
		/// </summary>
		/// <param name="iIndex">Index</param>
		/// <returns>The option string from the Options List</returns>
		private string GetOption(int iIndex)
		{
			// An out-of-range index gives an empty string instead of throwing.
			if ((iIndex < 0) || (iIndex >= this.Options.Count))
			{
				return String.Empty;
			}
			else
			{
				return this.Options[iIndex].Key;
			}
		}
	}
}
