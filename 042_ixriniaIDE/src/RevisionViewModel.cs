using ixrinia.ApplicationContext.ChangeManagement;
using ixrinia.Utilities.UI;
using System;

namespace ixrinia.IDE
{
  /// <summary>
  /// View model for Revision.
  /// </summary>
  public class RevisionViewModel
  {
    #region Public and protected methods
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="revision">The Revision to wrap.</param>
    public RevisionViewModel(Revision revision, int index, Action<RevisionViewModel> showRevisionDialog)
    {
      // index is the caller-supplied position; ChangeManagementViewModel passes it 1-based.
      Model = revision;
      Index = index;

      // The command ignores its parameter and hands this view model to the callback fixed at
      // construction.
      ShowRevisionsCommand = new DelegateCommand(arg =>
      {
        showRevisionDialog(this);
      });
    }

    /// <summary>
    /// Property to allow access to the underlying Revision model item.
    /// </summary>
    public Revision Model { get; private set; }


    /// <summary>
    /// The index of the Revision in the Revision list.
    /// </summary>
    public int Index { get; private set; }

    /// <summary>
    /// The author of the Revision.
    /// </summary>
    public string Author
    {
      // These properties read through to Model on every get and raise no change notification.
      get { return Model.Author; }
    }

    /// <summary>
    /// The description of the Revision.
    /// </summary>
    public string Description
    {
      get { return Model.Description; }
    }

    /// <summary>
    /// The time and date the Revision was applied.
    /// </summary>
    public string DateTime
    {
      get { return Model.DateTime; }
    }

    /// <summary>
    /// The command used to show the Revisions dialog.
    /// </summary>
    public DelegateCommand ShowRevisionsCommand { get; private set; }
    #endregion
  }
}
