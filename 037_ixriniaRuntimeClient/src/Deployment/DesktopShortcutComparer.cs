/*
 * Treats two shortcuts as equal when all eight string settings match ignoring case; ShowWindow is
 * not compared. GetHashCode combines only Text and Executable, case-insensitively, which stays
 * consistent with Equals because equal shortcuts always share those two values.
 */
using System;
using System.Collections.Generic;

namespace ixrinia.RuntimeClient.Deployment
{
	public class DesktopShortcutComparer : IEqualityComparer<DesktopShortcut>
	{
		public static readonly DesktopShortcutComparer Default = new DesktopShortcutComparer();

		/// <summary>
		/// Returns true for the same instance or for two nulls, and false when only one is null.
		/// string.Compare also treats two null properties as equal.
		/// </summary>
		public bool Equals(DesktopShortcut left, DesktopShortcut right)
		{
			// Check whether the compared objects reference the same data.
			if (left == right)
				return true;

			// Check whether any of the compared objects is null.
			if (left is null || right is null)
				return false;

			// Check whether DesktopShortcut attributes are equal.
			return	string.Compare(left.Text, right.Text, StringComparison.OrdinalIgnoreCase) == 0 &&
					string.Compare(left.IconFile, right.IconFile, StringComparison.OrdinalIgnoreCase) == 0 &&
					string.Compare(left.Executable, right.Executable, StringComparison.OrdinalIgnoreCase) == 0 &&
					string.Compare(left.SmartframeUrl, right.SmartframeUrl, StringComparison.OrdinalIgnoreCase) == 0 &&
					string.Compare(left.StartupSolution, right.StartupSolution, StringComparison.OrdinalIgnoreCase) == 0 &&
					string.Compare(left.StartupConnection, right.StartupConnection, StringComparison.OrdinalIgnoreCase) == 0 &&
					string.Compare(left.StartupRunnable, right.StartupRunnable, StringComparison.OrdinalIgnoreCase) == 0 &&
					string.Compare(left.AdditionalArguments, right.AdditionalArguments, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// A null shortcut hashes to 0, and a null Text or Executable hashes as an empty string.
		/// </summary>
		public int GetHashCode(DesktopShortcut obj)
		{
			if (obj is null)
				return 0;
			return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Text ?? string.Empty) ^
					StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Executable ?? string.Empty);
		}
	}
}
