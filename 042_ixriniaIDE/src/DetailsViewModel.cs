using System;
using System.Windows.Input;
using ixrinia.Configuration;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
	public abstract class DetailsViewModel : PersistentViewBase, IDetailsViewModel
  {
    private EnumChanged m_ChangeState;

    /// <summary>
    /// Title of the View. Derived classes should define whether the Title is static or dynamic,
    /// thus depending on the VM's state.
    /// </summary>
    public abstract string Title { get; }

    #region Construction
    /// <summary>
    /// Set the details pane.
    /// </summary>
    /// <param name="detailsPane"></param>
    private void Construct(IDetailsPaneViewModel detailsPane)
    {
      DetailsPane = detailsPane;
      // The header is built before the commands are registered and observes this object, so a
      // Header always exists once either constructor has returned.
      Header = new DetailsViewHeader(this);

      // The lambdas read CanSave and CanSaveAs on every query, so overrides in derived classes
      // take effect without registering again.
      CommandSink.RegisterCommand(ApplicationCommands.Save,
          p => this.CanSave,
          param => this.Save());
      CommandSink.RegisterCommand(ApplicationCommands.SaveAs,
          p => this.CanSaveAs,
          param => this.SaveAs());
    }

    /// <summary>
    /// Constructor without a model.
    /// </summary>
    protected DetailsViewModel( IDetailsPaneViewModel detailsPane )
    {
      this.Construct( detailsPane );
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    protected DetailsViewModel(IDetailsPaneViewModel detailsPane, object model) : base(model)
    {
      this.Construct( detailsPane );
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// DetailsPaneViewModel to which is this DetailsViewModel added.
    /// </summary>
    public IDetailsPaneViewModel DetailsPane { get; private set; }

    /// <summary>
    /// Header of the DetailsViewModel, which is displayed in the Tab of a DetailsPane item.
    /// </summary>
    public DetailsViewHeader Header { get; private set; }
    #endregion

    #region IDetailsViewModel Interface
    /// <summary>
    /// PersistentViewBase Properties to the DetailsView. Enabling status and change state 
    /// of the properties of a DetailsView. Derived classes will maintain certain controls, like 
    /// buttons or checkboxes associated with it. Defaults to null.
    /// </summary>
    public virtual PersistentViewBase Properties
    {
      get { return null; }
    }

		/// <summary>
		/// Flag, indicating whether views (e.g. tables of repositories) can be saved. Defaults to true,
		/// but can be overridden by descendants whenever the view is not based on a saveable record.
		/// </summary>
		public virtual bool ViewAllowsSave
		{
			get { return true; }
		}

		/// <summary>
		/// Flag, indicating whether or not the details view is showing a repository table or not.
		/// </summary>
    public virtual bool IsViewOfRepository
    {
      get { return false; }
    }

    /// <summary>
    /// Flag, indicating whether or not the details view is showing settings or not.
    /// </summary>
    public virtual bool IsViewOfSettings
    {
      get { return false; }
    }

    /// <summary>
    /// Flag, indicating whether or not a confirmation is requested when deleting (objects/entities).
    /// </summary>
    /// <remarks>Implementation is based on the global settings, which can either be overridden by derived
    /// classes (not recommended) or directly overridden with the local preferences/settings XML files.</remarks>
    public virtual bool ConfirmDelete
		{
			get
			{
        // With no settings service registered, deleting goes ahead without asking.
        ISettings s = ServiceProvider.Current.GetService<ISettings>();
        if (s == null)
          return false;
				return s.Preferences.ConfirmDelete;
			}
		}


		/// <summary>
		/// Change state of the DetailsView. Notifies only when the value actually changes.
		/// </summary>
		public virtual EnumChanged ChangeState
    {
      get { return m_ChangeState; }

      set
      {
        // Setting the same value again raises no notification, so repeated marking as changed
        // stays cheap.
        if (m_ChangeState == value)
          return;
        else
          m_ChangeState = value;

        OnPropertyChanged("ChangeState");
        // Save availability depends on ChangeState, so WPF is told to query CanExecute again.
        // Otherwise the Save buttons would stay in their old enabled state until the next input
        // event.
        CommandManager.InvalidateRequerySuggested();
      }
    }

    /// <summary>
    /// Images to be displayed in the Tab of a DetailsView.
    /// </summary>
    public virtual string TabIconImagePath
    {
      get { return null; }
    }

    /// <summary>
    /// Returns whether this DetailsViewModel is able to hold an element of a certain type or not.
    /// </summary>
    /// <param name="item">Element to compare against.</param>
    /// <returns>Figure whether or not element could be added to that DetailsView.</returns>
    public virtual bool Match(object item)
    {
      // Throws when item is null, because GetType is called on it.
      return this.Match(item.GetType());
    }

    /// <summary>
    /// Returns whether this DetailsViewModel is able to hold an element of a certain type or not.
    /// </summary>
    /// <param name="type">Type to compare against.</param>
    /// <returns>Figure whether or not type could be added to that DetailsView.</returns>
    public virtual bool Match(Type type)
    {
      // True when this view is exactly the given type or derives from it. An interface type never
      // matches, since IsSubclassOf does not cover interfaces.
      return (this.GetType() == type) || this.GetType().IsSubclassOf(type);
    }


    /// <summary>
    /// Overrides should call this base first, so the elements are removed before they are added
    /// again and nothing appears twice.
    /// </summary>
    public virtual void AddUIElements()
    {
      // remove the elements first, so that nothing is added twice
      this.RemoveUIElements();
    }

    public virtual void RemoveUIElements()
    {
    }
		#endregion

		#region Save
		/// <summary>
		/// Returns whether a Save can be executed.
		/// </summary>
		public virtual bool CanSave
		{
      get
      {
        // Invalid Properties block saving even when the view itself would be valid. Nothing
        // unchanged is ever saved.
        if (this.Properties != null && !this.Properties.Validate())
          return false;
        else
          return (this.ChangeState != EnumChanged.HasNotChanged && this.Validate());
      }
		}

		/// <summary>
		/// Event fires after the DetailsView has been saved.
		/// </summary>
		public event EventHandler<EventArgs> Saved;

    /// <summary>
    /// Save
    /// <remarks>Runs PreviewSave and, if it succeeds, InternalSave.</remarks>
    /// </summary>
		public void Save()
		{
			// CanSave is checked again here, because Save can also be called directly and not only
			// through the command.
			if (this.CanSave)
				//Execute the Save-PreviewFunction
				if (this.PreviewSave())
          this.InternalSave();
		}

		/// <summary>
		/// Returns whether a Save-As can be executed.
		/// </summary>
		public virtual bool CanSaveAs
    {
      get { return false; }
    }

    /// <summary>
    /// Nothing implemented, but method is called after the view has been saved.
    /// </summary>
    public virtual void SaveAs()
    {
      // SaveAs clears the change mark and raises Saved even though no data is written in this base
      // class.
      OnSaved();
    }
    #endregion

		#region Close
		/// <summary>
		/// Returns whether the view can be closed.
		/// </summary>
		public virtual bool CanClose
    {
      get { return true; }
    }

		/// <summary>
		/// Closing process
		/// </summary>
		/// <returns></returns>
		public virtual bool Closing()
		{
			return true;
		}

    /// <summary>
    /// Close
    /// </summary>
		void IDetailsViewModel.Close() { this.Close(); }
    public override void Close()
    {
      // The base close runs first, so Closed handlers observe the view after it has been closed.
      base.Close();
      this.OnClosed();
		}

		
    /// <summary>
    /// Event fires after the DetailsView has been closed.
    /// </summary>
    public event EventHandler<EventArgs> Closed;

		protected void OnSaved()
    {
			this.OnSaved(this, new EventArgs());
		}

		/// <summary>
		/// Event fires after the DetailsView has been saved.
		/// </summary>
		protected virtual void OnSaved(object sender, EventArgs args)
    {
			// The state is reset before Saved fires, so handlers already see the view as unchanged
			// and the tab title without "*".
			this.ChangeState = EnumChanged.HasNotChanged;

			if (this.Saved != null)
				this.Saved(sender, args);
		}

    /// <summary>
    /// Event fires, after the DetailsView has been closed.
    /// </summary>
    protected void OnClosed()
    {
			this.OnClosed(this, new EventArgs());
		}

    /// <summary>
    /// Enforce tokens and actions prior to the save in derived classes.
    /// </summary>
    protected virtual bool PreviewSave()
    {
      return true;
    }

    /// <summary>
    /// Event fires after the DetailsView has been closed.
    /// </summary>
    protected virtual void OnClosed(object sender, EventArgs args)
    {
			if (this.Closed != null)
				this.Closed(sender, args);
		}

    /// <summary>
    /// Enforce the save of the current DetailsView.
    /// </summary>
    protected virtual void InternalSave()
    {
      // Overrides that really save must still end by calling OnSaved, or the unsaved mark stays
      // set and Saved never fires.
      this.OnSaved();
    }
    #endregion
  }
}
