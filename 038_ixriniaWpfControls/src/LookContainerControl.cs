/*
 * Abstract base for controls that build their children from a list of ControlViewModel items. The
 * first template application enumerates the current list once, calling
 * OnChildControlViewModelAdded for each item, and only then enables change tracking. From then on,
 * Add, Remove and Reset notifications reach the abstract add and remove hooks and the virtual
 * reset hook. Assigning a new list after that point unsubscribes from the old list, raises Reset,
 * subscribes to the new list and reports all its items as one Add.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
	//--------------------------------------------------------------
	public abstract class LookContainerControl : Control
	{
		//---------------------------------------
		bool m_RaiseChangedEvents;
		//---------------------------------------
		public static readonly DependencyProperty ChildControlViewModelsProperty = DependencyProperty.Register("ChildControlViewModels", typeof(System.Collections.Generic.IList<ControlViewModel>), typeof(LookContainerControl), new PropertyMetadata(null, new PropertyChangedCallback(ChildControlViewModelsPropertyChanged)));
		public System.Collections.Generic.IList<ControlViewModel> ChildControlViewModels
		{
			get { return (System.Collections.Generic.IList<ControlViewModel>)GetValue(ChildControlViewModelsProperty); }
			set { SetValue(ChildControlViewModelsProperty, value); }
		}
		//---------------------------------------
		private static void ChildControlViewModelsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			LookContainerControl panel = (LookContainerControl)obj;
			if (e.OldValue != null)
			{
				if (e.OldValue is System.Collections.Specialized.INotifyCollectionChanged)
					((System.Collections.Specialized.INotifyCollectionChanged)(e.OldValue)).CollectionChanged -= new NotifyCollectionChangedEventHandler(panel.OnChildControlViewModelsChanged);
				if (panel.m_RaiseChangedEvents)
					panel.OnChildControlViewModelsChanged(panel, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}

			// Before children are created, a newly assigned list is neither subscribed nor
			// announced, because CreateChildUIElements later reads whichever list is current at
			// that time.
			if (e.NewValue != null && panel.m_RaiseChangedEvents)
			{
				if (e.NewValue is System.Collections.Specialized.INotifyCollectionChanged)
					((System.Collections.Specialized.INotifyCollectionChanged)(e.NewValue)).CollectionChanged += new NotifyCollectionChangedEventHandler(panel.OnChildControlViewModelsChanged);
				// The list must also implement non-generic IList. For a new list of three items,
				// one Add with three NewItems leads to three calls to
				// OnChildControlViewModelAdded, and an empty list produces no Add.
				IList list = (IList)e.NewValue;
				if (list.Count > 0)
					panel.OnChildControlViewModelsChanged(panel, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list));
			}
		}
		protected abstract void OnChildControlViewModelAdded(ControlViewModel viewModel);
		protected abstract void OnChildControlViewModelRemoved(ControlViewModel viewModel);
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			CreateChildUIElements();
		}
		/// <summary>
		/// Replace and Move actions match no case and are ignored unless a derived class overrides
		/// this method.
		/// </summary>
		protected virtual void OnChildControlViewModelsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (ControlViewModel viewModel in e.NewItems)
						OnChildControlViewModelAdded(viewModel);
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (ControlViewModel viewModel in e.OldItems)
						OnChildControlViewModelRemoved(viewModel);
					break;
				case NotifyCollectionChangedAction.Reset:
					OnChildControlViewModelsReset();
					break;
			}
		}
		protected virtual void OnChildControlViewModelsReset()
		{
		}
		private bool ChildrenCreated
		{
			get;
			set;
		}
		private void CreateChildUIElements()
		{
			// This guard keeps a repeated template application from adding every child a second
			// time.
			if (ChildrenCreated)
				return;

			ChildrenCreated = true;
			if (ChildControlViewModels == null)
			{
				// Tracking is still enabled with no list, so a list assigned later is subscribed
				// and announced.
				m_RaiseChangedEvents = true;
				return;
			}
			foreach (ControlViewModel viewModel in ChildControlViewModels)
				OnChildControlViewModelAdded(viewModel);

			m_RaiseChangedEvents = true;
			// The subscription is made only after the initial loop, so the existing items are
			// reported once and not again through notifications.
			if (ChildControlViewModels is System.Collections.Specialized.INotifyCollectionChanged)
				((System.Collections.Specialized.INotifyCollectionChanged)ChildControlViewModels).CollectionChanged += new NotifyCollectionChangedEventHandler(OnChildControlViewModelsChanged);
		}
	}
}
