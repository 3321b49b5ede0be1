using System.Collections.Generic;
using System.Linq;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.ChangeManagement;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
  /// <summary>
  /// View model for change management screen.
  /// </summary>
  public class ChangeManagementViewModel : TabViewModel
  {
    #region Properties and fields
    /// <summary>
    /// A list of revisions used on the changes management screen.
    /// </summary>
    public IEnumerable<RevisionViewModel> Revisions { get; private set; }

    /// <summary>
    /// The currently selected revision.
    /// </summary>
    public RevisionViewModel SelectedRevision { get; set; }

    /// <summary>
    /// The details pane view model used to launch modal dialogs.
    /// </summary>
    private IDetailsPaneViewModel DetailsPaneViewModel { get; set; }

    /// <summary>
    /// The screen to display revisions from.
    /// </summary>
    private Screen m_Screen;
    /// <summary>
    /// The setter rebuilds Revisions only for a different screen. Assigning the same screen keeps
    /// the current selection.
    /// </summary>
    public Screen Screen
    {
      get
      {
        return this.m_Screen;
      }

      set
      {
        if (value != this.m_Screen)
        {
          this.m_Screen = value;

          // Requires a non-null screen, since its Revisions are read at once.
          var revisions = this.m_Screen.Revisions;
          // Index is the 1-based position, so the first revision gets 1. IndexOf runs for each
          // wrapped item, so equal revisions share the first one's index.
          Revisions = new MvvmObservableCollection<Revision, RevisionViewModel>(revisions, revision => new RevisionViewModel(revision, revisions.IndexOf(revision) + 1, ShowRevisionsDialog));

          if (Revisions.Count() != 0)
          {
            // Selects the newest (last) revision. With no revisions, SelectedRevision keeps its
            // previous value.
            SelectedRevision = Revisions.Last();
          }
        }
      }
    }
    #endregion

    #region Construction and destruction
    /// <summary>
    /// A wrapper for the constructor.
    /// </summary>
    /// <param name="detailsPaneViewModel">The details pane view model used to launch modal dialogs.</param>
    /// <param name="screen">The screen to show the changes for.</param>
    public ChangeManagementViewModel(IDetailsPaneViewModel detailsPaneViewModel, Screen screen)
    {
      this.DetailsPaneViewModel = detailsPaneViewModel;

      this.Screen = screen;
    }
    #endregion

    #region Public and protected methods
    /// <summary>
    /// Header of the view model.
    /// </summary>
    public override string Header
    {
      get { return UIStrings.ChangeHistoryTab; }
    }

    /// <summary>
    /// Image path for the view model.
    /// </summary>
    public override string ImagePath
    {
      get { return "{lookHistoryImage}"; }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Displays the revisions modal dialog.
    /// </summary>
    /// <param name="revision">The revision to be displayed.</param>
    private void ShowRevisionsDialog(RevisionViewModel revision)
    {
      // Passes the 1-based Index and the current Screen, not a snapshot taken when the revision
      // was wrapped.
      RevisionChangesDialogViewModel revisionChangesDialogViewModel
                   = new RevisionChangesDialogViewModel(this.Screen, revision.Model, revision.Index);

      this.DetailsPaneViewModel.ModalDialogService.ShowDialog(revisionChangesDialogViewModel);
    }
    #endregion
  }
}
