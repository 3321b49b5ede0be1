/*
 * Holds BehaviorBinding items in a freezable collection, along with a settable Owner object.
 */
using System.Windows;

namespace ixrinia.Utilities
{
public class BehaviorBindingCollection : FreezableCollection<BehaviorBinding>
{
public DependencyObject Owner { get; set; }
}
}
