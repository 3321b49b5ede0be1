using System;
using System.Windows;
using System.Windows.Media;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Looks up images and styles in the application's resources by key. A key may be written as
	/// "{lookSaveImage}" (the form view models keep in IconSource) or "lookSaveImage".
	/// </summary>
	public static class ResourceHelper
	{
		/// <summary>
		/// Returns the image under resourceKey, else the one under defaultResourceKey, else null
		/// (also when no application is running).
		/// </summary>
		public static ImageSource LoadImage(string resourceKey, string defaultResourceKey = null)
		{
			return FindResource(resourceKey) as ImageSource ?? FindResource(defaultResourceKey) as ImageSource;
		}

		/// <summary>
		/// Returns the resource (a Style) under resourceKey, or null.
		/// </summary>
		public static object LoadStyle(string resourceKey)
		{
			return FindResource(resourceKey);
		}

		private static object FindResource(string resourceKey)
		{
			if (String.IsNullOrEmpty(resourceKey))
				return null;

			string key = resourceKey.Trim();
			if (key.StartsWith("{", StringComparison.Ordinal) && key.EndsWith("}", StringComparison.Ordinal))
				key = key.Substring(1, key.Length - 2).Trim();

			return Application.Current?.TryFindResource(key);
		}
	}
}
