/*
 * Lists, in z-order, the controls that sit directly under one parent, which is either a screen or
 * a field. It can also move a control to a new z-order position.
 */
using System;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    public sealed class ChildControlCollection : FieldCollection, IChildControlCollection
    {
        public ChildControlCollection(Screen screen, object parent)
            : base(screen, false, Screen.EnumOrder.ZOrder)
        {
            // The base constructor has already run, so on a bad parent the half-built collection
            // is disposed before the exception is rethrown.
            try
            {
                if (parent == null) 
                    throw new ArgumentNullException("parent");

                if (!(parent is Screen || parent is Field)) 
                    throw new ArgumentException(String.Format("Invalid type '{0}' specified. Type '{1}' or '{2}' expected.", parent.GetType().FullName, typeof(Screen), typeof(Field)));

            }
            catch (Exception)
            {
                Dispose();
                throw;
            }

            // Parent must be set before Reload, because FilterField compares each field's parent
            // with it.
            Parent = parent;
            Reload();
        }

        /// <summary>
        /// Returns true for fields to drop: those the shared control filter rejects, those whose
        /// parent is not this parent by reference, and function key fields.
        /// </summary>
        protected override bool FilterField(Field field)
        {
            if (ControlCollection.Filter(field))
                return true;
            if (!ReferenceEquals(field.Parent, Parent) || field is IFunctionKeyField)
                return true;
            return false;
        }

        private object Parent { get; }

        /// <summary>
        /// Moves the control at oldIndex to newIndex by shifting z-order values, then reloads.
        /// Out-of-range indexes do nothing. Example: z-orders 10, 20, 30, 40 with oldIndex 3 and
        /// newIndex 1. Items 1 and 2 take 30 and 40, and item 3 takes 20, giving the order 0, 3, 1,
        /// 2.
        /// </summary>
        public void SwapZOrder(int oldIndex, int newIndex)
        {
            if (oldIndex < 0 || oldIndex >= Count || newIndex < 0 || newIndex >= Count)
                return;
            var list = this.ToList();
            var child1 = list[oldIndex];
            var z = list[newIndex].ZOrder;
            if (oldIndex > newIndex)
            {
                // Ascending order matters: each item copies the next item's z-order before that
                // item changes.
                foreach (var child in list.Where((number, idx) => newIndex <= idx && idx < oldIndex))
                {
                    var cIndex = list.FindIndex(w => ReferenceEquals(w, child));
                    if (cIndex + 1 < list.Count)
                        child.ZOrder = list.ElementAt(cIndex + 1).ZOrder;
                }
            }
            else
            {
                // Reversed so each item copies its predecessor's z-order before the predecessor
                // changes.
                foreach (var child in list.Where((number, idx) => oldIndex < idx && !(idx > newIndex)).Reverse())
                {
                    var cIndex = list.FindIndex(w => ReferenceEquals(w, child));
                    if (cIndex > 0)
                        child.ZOrder = list.ElementAt(cIndex - 1).ZOrder;
                }
            }

            child1.ZOrder = z;
            Reload();
        }
    }
}
