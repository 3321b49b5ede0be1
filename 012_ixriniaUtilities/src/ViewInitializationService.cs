/*
 * Creates views for view models by naming convention. The view type name is the view model's
 * assembly-qualified name with "ViewModel" removed, tried for the view model's type and then each
 * of its base types. The view is built through its parameterless constructor and checked against
 * the requested view type. It is then given the TitlePrefix if the view model supports one, and
 * gets the view model as its DataContext. The parameterless overload first creates the view model
 * with the same reflection helper.
 */
using System;
using System.Reflection;

namespace ixrinia.Utilities
{
	public class ViewInitializationService : IViewInitializationService
	{
		/// <summary>
		/// A getter-only property with no initializer, so it is null unless a subclass overrides
		/// it, and then no prefix is applied.
		/// </summary>
		public virtual String TitlePrefix { get; }
		#region IViewInitializationService Members

		public TViewType GetInitializedView<TViewModel, TViewType>() where TViewModel : class where TViewType : class, IView
		{
			//  Create view model.
			var viewModel = Create<TViewModel>(typeof(TViewModel));

			//  Create initialized view and return it.
			return GetInitializedView<TViewModel, TViewType>(viewModel);
		}

		public TViewType GetInitializedView<TViewModel, TViewType>(TViewModel viewModel) where TViewModel : class 
																										   where TViewType : class, IView
		{
			if (viewModel == null)
				throw new ArgumentNullException(nameof(viewModel));

			//  Get the associated view's assemblyType.
			var viewType = ResolveViewType(viewModel);

			//  Create the view.
			var view = Create<TViewType>(viewType);
			if (view == null)
				throw new InvalidOperationException("view");

			//  Let the view model apply a title prefix if supported.
			if (!String.IsNullOrEmpty(TitlePrefix))
			{
				var titleView = viewModel as ISupportsTitlePrefix;
				if (titleView != null)
					titleView.TitlePrefix = TitlePrefix;
			}

			//  Set its data context.
			view.DataContext = viewModel;

			//  Return the view.
			return view;
		}

		#endregion

		private Type ResolveViewType<TViewModel>(TViewModel viewModel)
		{
			var viewModelType = viewModel.GetType();
			Type viewType;
			do
			{
				// Type.GetType returns null for a name that is not found, so the loop moves to the
				// base type. For example, "App.CustomerViewModel, App" is tried as "App.Customer,
				// App".
				viewType = Type.GetType(GetViewName(viewModelType));
				if(viewType != null)
					break;

				viewModelType = viewModelType.BaseType;
			} while (viewModelType != null);

			// Null when no type in the chain has a matching view, which then makes Create throw
			// ArgumentNullException.
			return viewType;
		}

		public string GetViewName<TViewModel>()
		{
			return GetViewName(typeof (TViewModel));
		}

		public string GetViewName(Type viewModelType)
		{
			if(viewModelType.AssemblyQualifiedName == null)
				throw new ArgumentNullException(nameof(viewModelType));
			// Every occurrence is removed, including any inside the namespace or assembly name.
			return viewModelType.AssemblyQualifiedName.Replace("ViewModel", String.Empty);
		}

		#region Helpers

		/// <summary>
		/// Creates a view.
		/// </summary>
		/// <typeparam name="TReturnType">Desired return assemblyType of the created view.</typeparam>
		/// <param name="assemblyType">Type of the associated view.</param>
		private TReturnType Create<TReturnType>(Type assemblyType) where TReturnType : class
		{
			if (assemblyType == null)
				throw new ArgumentNullException(nameof(assemblyType));

			if (!typeof(TReturnType).IsAssignableFrom(assemblyType))
				throw new ArgumentException("Type'" + assemblyType.FullName + "' does not support '" + typeof(TReturnType).FullName + "'.");

			// Only a public parameterless instance constructor is found here.
			var constructor = assemblyType.GetConstructor(new Type[0]);
			if (constructor == null)
				throw new InvalidOperationException("Default constructor for type '" + assemblyType.FullName + "' not found.");

			return constructor.Invoke(null) as TReturnType;
		}

		#endregion Helpers
	}
}
