using System;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Builds the view that belongs to a view model and sets the view model as its DataContext.
	/// </summary>
	public interface IViewInitializationService
	{
		TViewType GetInitializedView<TViewModel, TViewType>() where TViewModel : class where TViewType : class, IView;

		TViewType GetInitializedView<TViewModel, TViewType>(TViewModel viewModel) where TViewModel : class where TViewType : class, IView;

		string GetViewName<TViewModel>();

		string GetViewName(Type viewModelType);
	}
}
