using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Searches of the visual tree (with the logical tree where the visual tree ends, as for the
	/// content of a popup) and window placement helpers.
	/// </summary>
	public static class VisualHelper
	{
		#region Children

		/// <summary>
		/// The first visual descendant (depth first) of type T that matches predicate, or null.
		/// </summary>
		public static T FindVisualChild<T>(this DependencyObject parent, Func<T, bool> predicate = null) where T : DependencyObject
		{
			return FindVisualChildren(parent, predicate).FirstOrDefault();
		}

		/// <summary>
		/// Every visual descendant of type T that matches predicate, depth first.
		/// </summary>
		public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent, Func<T, bool> predicate = null) where T : DependencyObject
		{
			if (parent == null || !(parent is Visual || parent is Visual3D))
				yield break;

			int count = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < count; i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				if (child is T match && (predicate == null || predicate(match)))
					yield return match;

				foreach (var descendant in FindVisualChildren(child, predicate))
					yield return descendant;
			}
		}

		/// <summary>
		/// Every visual descendant of type T, last child first: the reverse of the order of
		/// FindVisualChildren.
		/// </summary>
		public static IEnumerable<T> FindVisualChildrenInReverse<T>(this DependencyObject parent) where T : DependencyObject
		{
			return FindVisualChildren<T>(parent).Reverse();
		}

		/// <summary>
		/// The first visual descendant whose Name is name, or null.
		/// </summary>
		public static FrameworkElement FindVisualChildByName(this DependencyObject parent, string name)
		{
			return FindVisualChild<FrameworkElement>(parent, element => element.Name == name);
		}

		/// <summary>
		/// The first child of type T of the element's visual parent, other than the element itself.
		/// </summary>
		public static T FindSibling<T>(DependencyObject element) where T : DependencyObject
		{
			var parent = element == null ? null : GetParent(element);
			if (parent == null || !(parent is Visual || parent is Visual3D))
				return null;

			int count = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < count; i++)
			{
				if (VisualTreeHelper.GetChild(parent, i) is T sibling && !ReferenceEquals(sibling, element))
					return sibling;
			}
			return null;
		}

		/// <summary>
		/// The enabled, visible controls under parent that take part in tab navigation, in tab
		/// order (TabIndex, then tree order).
		/// </summary>
		public static IEnumerable<Control> FindTabbableChildren(DependencyObject parent)
		{
			return FindVisualChildren<Control>(parent, control => control.Focusable && control.IsTabStop && control.IsEnabled && control.IsVisible)
				.Select((control, index) => new { control, index })
				.OrderBy(x => KeyboardNavigation.GetTabIndex(x.control))
				.ThenBy(x => x.index)
				.Select(x => x.control)
				.ToList();
		}

		/// <summary>
		/// The tabbable control of container that comes after (forward) or before the one holding
		/// element, or null at either end.
		/// </summary>
		public static Control FindNextTabbableSibling(DependencyObject element, DependencyObject container, bool forward)
		{
			var tabbable = FindTabbableChildren(container).ToList();
			int current = tabbable.FindIndex(control => ReferenceEquals(control, element) || IsAncestorOf(control, element));
			if (current < 0)
				return null;

			int next = forward ? current + 1 : current - 1;
			return next >= 0 && next < tabbable.Count ? tabbable[next] : null;
		}

		/// <summary>
		/// Invalidates the measure of element and of every UIElement below it.
		/// </summary>
		public static void InvalidateMeasureAndChildren(UIElement element)
		{
			if (element == null)
				return;

			element.InvalidateMeasure();
			foreach (var child in FindVisualChildren<UIElement>(element))
				child.InvalidateMeasure();
		}

		#endregion

		#region Parents

		/// <summary>
		/// The nearest ancestor of type T below stopAt (the search ends there; null searches up to
		/// the root), or null.
		/// </summary>
		public static T FindParent<T>(this DependencyObject child, DependencyObject stopAt = null) where T : DependencyObject
		{
			return FindParent<T>(child, null, stopAt);
		}

		/// <summary>
		/// The nearest ancestor of type T that matches predicate, below stopAt, or null.
		/// </summary>
		public static T FindParent<T>(this DependencyObject child, Func<T, bool> predicate, DependencyObject stopAt = null) where T : DependencyObject
		{
			var parent = child == null ? null : GetParent(child);
			while (parent != null && parent != stopAt)
			{
				if (parent is T match && (predicate == null || predicate(match)))
					return match;
				parent = GetParent(parent);
			}
			return null;
		}

		/// <summary>
		/// True when descendant is a DependencyObject below ancestor.
		/// </summary>
		public static bool IsAncestorOf(this DependencyObject ancestor, object descendant)
		{
			if (ancestor == null || !(descendant is DependencyObject element))
				return false;

			for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
			{
				if (ReferenceEquals(parent, ancestor))
					return true;
			}
			return false;
		}

		/// <summary>
		/// True when element is a Popup or lives in the visual tree of a popup.
		/// </summary>
		public static bool IsPopup(DependencyObject element)
		{
			if (element == null)
				return false;
			if (element is Popup)
				return true;

			var root = element;
			for (var parent = VisualParent(root); parent != null; parent = VisualParent(root))
				root = parent;
			// The root visual of a popup's content is the framework's PopupRoot.
			return root.GetType().Name == "PopupRoot" || root is Popup;
		}

		/// <summary>
		/// True when element sits inside a Popup.
		/// </summary>
		public static bool IsInPopup(FrameworkElement element)
		{
			return element != null && (IsPopup(element) || FindParent<Popup>(element) != null);
		}

		private static DependencyObject VisualParent(DependencyObject element)
		{
			return element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
		}

		/// <summary>
		/// The visual parent, else the logical parent (content elements, popup content).
		/// </summary>
		private static DependencyObject GetParent(DependencyObject element)
		{
			return VisualParent(element) ?? LogicalTreeHelper.GetParent(element);
		}

		#endregion

		#region Windows

		/// <summary>
		/// Moves (and if needed shrinks) rect so that it lies within the virtual screen, the
		/// bounds of all monitors.
		/// </summary>
		public static void EnsureRectOnScreen(ref Rect rect)
		{
			var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
				SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
			if (screen.Width <= 0 || screen.Height <= 0 || rect.IsEmpty)
				return;

			double width = Math.Min(rect.Width, screen.Width);
			double height = Math.Min(rect.Height, screen.Height);
			double left = Math.Max(screen.Left, Math.Min(rect.Left, screen.Right - width));
			double top = Math.Max(screen.Top, Math.Min(rect.Top, screen.Bottom - height));
			rect = new Rect(left, top, width, height);
		}

		/// <summary>
		/// Places window at rect, kept on screen.
		/// </summary>
		public static void PositionWindow(Window window, Rect rect)
		{
			if (window == null)
				throw new ArgumentNullException(nameof(window));

			EnsureRectOnScreen(ref rect);
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.Left = rect.Left;
			window.Top = rect.Top;
			window.Width = rect.Width;
			window.Height = rect.Height;
		}

		#endregion
	}
}
