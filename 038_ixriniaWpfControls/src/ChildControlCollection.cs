/*
 * Keeps a read-only list of child control view models matched to the fields whose ParentID equals
 * the owner's ID, where the owner is the form or a container control. Each child created here is
 * also inserted into the form's flat control list, and each child dropped here is removed from it.
 * Only a collection owned by the form subscribes to the field list, through a weak event. It turns
 * add, remove, replace, move and reset notifications into the matching child changes. ChangeParent
 * moves one control between two collections while both ignore their own change notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ixrinia.Fields;

namespace ixrinia.WpfControls
{
	public class ChildControlCollection : ReadOnlyObservableCollection<ControlViewModel>, IWeakEventListener
	{
		/// <summary>
		/// Set only during ChangeParent, so the field list edits it makes are not handled a second
		/// time as notifications.
		/// </summary>
		private bool m_IgnoreChanges;

		private FormViewModel Form
		{
			get;
		}

		public ControlViewModelBase Owner
		{
			get;
		}

		private IEnumerable<IField> Fields
		{
			get;
		}

		/// <summary>
		/// The writable collection that backs the read-only base; every change to the children goes
		/// through it.
		/// </summary>
		private ObservableCollection<ControlViewModel> Controls
		{
			get;
		}

		public ChildControlCollection(FormViewModel form, ControlViewModelBase parentControl, IEnumerable<IField> fields) : this(form, parentControl, fields, new ObservableCollection<ControlViewModel>())
		{
		}

		/// <summary>
		/// The public constructor creates the inner collection, so the same instance both backs the
		/// base and is kept in Controls. Children are built at once from the current fields.
		/// </summary>
		private ChildControlCollection(FormViewModel form, ControlViewModelBase ownerControl, IEnumerable<IField> fields, ObservableCollection<ControlViewModel> innerCollection) : base(innerCollection)
		{
			this.Form = form;
			this.Owner = ownerControl;
			this.Fields = fields;
			this.Controls = innerCollection;
			CreateChildren();

			if (form == ownerControl)
			{
				// We only listen to field updates if the form is the owner, because a parent
				// control only exists on a form along with its children. E.g.
				// Control View Model A is a child of Form View Model B, so both view models
				// will always exist together.
				AttachEventListener();
			}
		}

		internal void AttachEventListener()
		{
			// The weak event manager lets the field list notify this collection without holding a
			// strong reference to it; the subscription is made only if the field list raises
			// collection changes.
			if (Fields is INotifyCollectionChanged notifyCollection)
			{
				CollectionChangedEventManager.AddListener(notifyCollection, this);
			}
		}

		internal void DetachEventListener()
		{
			// Children are removed from the form's control list before the subscription is
			// dropped.
			ResetChildren();

			if (Fields is INotifyCollectionChanged notifyCollection)
			{
				CollectionChangedEventManager.RemoveListener(notifyCollection, this);
			}
		}

		#region Event Handlers

		private void OnFieldsCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
		{
			if (m_IgnoreChanges) return;

			switch (eventArgs.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Only the first new item is handled, and fields that belong to other owners
					// are ignored.
					IField addedField = eventArgs.NewItems[0] as IField;
					if (addedField != null && addedField.ParentID == Owner.ID)
					{
						this.CreateChild(addedField);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					IField removedField = eventArgs.OldItems[0] as IField;
					if (removedField == null || removedField.ParentID == Owner.ID)
					{
						// The child is found by field reference and removed from both this list
						// and the form's list.
						ControlViewModel removedChild = this.Controls.Where(item => item.Field == removedField).FirstOrDefault();
						if (removedChild != null)
						{
							this.Controls.Remove(removedChild);
							this.RemoveChild(removedChild);
						}
					}
					break;
				case NotifyCollectionChangedAction.Replace:
					IField oldField = eventArgs.OldItems[0] as IField;
					if (oldField == null || oldField.ParentID == Owner.ID)
					{
						// Remove old, add new
						ControlViewModel oldChild = this.Controls.Where(item => item.Field == oldField).FirstOrDefault();
						int oldFormIndex = -1;
						if (oldChild != null)
						{
							// The old child's position in the form's list is recorded before it is
							// removed. For example, an old child at index 3 makes the new child go
							// into index 3.
							oldFormIndex = this.Form.ControlViewModels.ToList().IndexOf(oldChild);
							this.Controls.Remove(oldChild);
							this.RemoveChild(oldChild);
						}
						IField newField = eventArgs.NewItems[0] as IField;
						if (newField != null && newField.ParentID == Owner.ID)
						{
							// The new control goes to the old control's index in the form's control
							// list when known, otherwise to the bottom.
							if (oldFormIndex >= 0)
							{
								this.CreateChild(newField, oldFormIndex);
							}
							else
							{
								this.CreateChild(newField);
							}
						}
					}
					break;
				case NotifyCollectionChangedAction.Move:
					if (eventArgs.NewItems == null)
					{
						throw new ArgumentException("New items not present in Move?!", nameof(eventArgs));
					}
					if (eventArgs.NewItems.Count != 1)
					{
						throw new NotSupportedException("Move operations only supported for one item at a time.");
					}
					// The moved control's new position follows the order of this owner's fields in
					// the field list.
					IField movedField = eventArgs.NewItems[0] as IField;
					ControlViewModel movedChild = this.Controls.FirstOrDefault(item => item.Field == movedField);
					if (movedChild != null)
					{
						// The target index counts the fields before the moved field that have a
						// child here, other than the moved child itself. For example, fields A, B,
						// C, D all have children and C moves to second place, giving A, C, B, D;
						// only A precedes C, so C's child moves to index 1.
						int newIndex = this.Fields.TakeWhile(f => f != movedField).Count(f => this.Controls.Any(c => c.Field == f && c != movedChild));
						this.Controls.Move(this.Controls.IndexOf(movedChild), newIndex);
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// A reset rebuilds all children from the field list as it now stands.
					ResetChildren();
					CreateChildren();
					break;
				default:
					break;
			}

		}

		#endregion Event Handlers

		private void ResetChildren()
		{
			foreach (ControlViewModel child in this.Controls)
			{
				this.RemoveChild(child);
			}
			this.Controls.Clear();
		}

		private void CreateChildren()
		{
			foreach (IField field in this.Fields)
			{
				if (field.ParentID == Owner.ID)
				{
					CreateChild(field);
				}
			}
		}

		private void CreateChild(IField field)
		{
			int insertIndex = this.Form.ControlViewModels.Count; // Put it at verrry bottom of Z order
			CreateChild(field, insertIndex);
		}

		private void CreateChild(IField field, int insertIndex)
		{
			// The form may return null for a field, in which case no child is made; otherwise the
			// parent is set before the child is added here and to the form's list.
			ControlViewModel controlVM = this.Form.CreateControl(field);
			if (controlVM != null)
			{
				controlVM.Parent = this.Owner;
				this.Controls.Add(controlVM);
				Form.InsertControl(insertIndex, controlVM);
			}
		}

		private void RemoveChild(ControlViewModel child)
		{
			Form.RemoveControl(child);
		}

		/// <summary>
		/// Both flags stay set while the fields move, so neither collection reacts to its own list
		/// edits; the finally block clears them even if an edit throws. The casts need both field
		/// lists to implement IList. The control stays in the form's flat list, and only its parent
		/// and owning collection change.
		/// </summary>
		public static void ChangeParent(ChildControlCollection source, ChildControlCollection destination, ControlViewModel control)
		{
			ObservableCollection<ControlViewModel> sourceControls = source.Controls;
			ObservableCollection<ControlViewModel> destControls = destination.Controls;
			try
			{
				source.m_IgnoreChanges = true;
				destination.m_IgnoreChanges = true;

				sourceControls.Remove(control);
				((IList)source.Fields).Remove(control.Field);

				control.Parent = destination.Owner;
				destControls.Add(control);
				((IList)destination.Fields).Add(control.Field);
			}
			finally
			{
				source.m_IgnoreChanges = false;
				destination.m_IgnoreChanges = false;
			}
		}

		#region IWeakEventListener Members

		/// <summary>
		/// Returns true for every event, including ones from another sender.
		/// </summary>
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
		{
			if (sender == this.Fields)
			{
				NotifyCollectionChangedEventArgs collectionArgs = args as NotifyCollectionChangedEventArgs;
				if (collectionArgs != null)
				{
					this.OnFieldsCollectionChanged(collectionArgs);
				}
			}
			return true;
		}

		#endregion IWeakEventListener Members
	}
}
