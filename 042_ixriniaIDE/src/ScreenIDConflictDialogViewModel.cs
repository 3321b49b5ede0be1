/*
 * Backs a dialog about two conflicting ScreenIDs, with one command per way of resolving it. Every
 * action ends by setting DialogResult to true, which raises PropertyChanged for the bound view.
 * ContinueVerifying is true only after SkipConflict. The edit, generic and reorder actions set it
 * false after opening or changing the relevant form.
 */
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.Linq;

namespace ixrinia.IDE
{
  public class ScreenIDConflictDialogViewModel : ViewModelBase
  {
    public ScreenIDConflictDialogViewModel(DeveloperFrameViewModel frame, ScreenID screenID1, ScreenID screenID2)
    {
      m_Frame = frame;
      m_ScreenID1 = screenID1;
      m_ScreenID2 = screenID2;

      EditForm1Command = new DelegateCommand(p => EditForm1());
      EditForm2Command = new DelegateCommand(p => EditForm2());
      MakeGenericCommand = new DelegateCommand(p => MakeForm1Generic());
      ReorderCommand = new DelegateCommand(p => ReorderForms());
      SkipCommand = new DelegateCommand(p => SkipConflict());
    }

    /// <summary>
    /// PropertyChanged is raised only on an actual change, so setting true twice notifies once.
    /// </summary>
    public bool? DialogResult
    {
      get { return m_DialogResult; }
      set
      {
        if (m_DialogResult != value)
        {
          m_DialogResult = value;
          OnPropertyChanged("DialogResult");
        }
      }
    }

    public string Form1Name { get { return m_ScreenID1.Name; } }
    public string Form2Name { get { return m_ScreenID2.Name; } }

    public bool ContinueVerifying { get; private set; }

    public DelegateCommand EditForm1Command { get; private set; }
    public DelegateCommand EditForm2Command { get; private set; }
    public DelegateCommand MakeGenericCommand { get; private set; }
    public DelegateCommand ReorderCommand { get; private set; }
    public DelegateCommand SkipCommand { get; private set; }

    private void EditForm1()
    {
      EditFormInIdentify(m_ScreenID1);
      ContinueVerifying = false;

      DialogResult = true;
    }

    private void EditForm2()
    {
      EditFormInIdentify(m_ScreenID2);
      ContinueVerifying = false;

      DialogResult = true;
    }

    /// <summary>
    /// Opens the form's record in design mode with VerifyFormsRequired set. If the pane already
    /// holds a view for the record, that view is reused and brought into view, and only a
    /// FormDetailsViewModel gets the flags. Otherwise the screen is designed from the record's host
    /// data and a new FormDetailsViewModel is added.
    /// </summary>
    private void EditFormInIdentify(ScreenID screenID)
    {
      var repository = m_Frame.Repository;
      using (new WaitCursor())
      {
        var screenRecord = repository.ScreenRecords.FindByScreenID(screenID);
        var viewModel = m_Frame.DetailsPane.Find(screenRecord);
        if (viewModel != null)
        {
          var frm = viewModel as FormDetailsViewModel;
          if (frm != null)
          {
            frm.VerifyFormsRequired = true;
            frm.ViewMode = RuntimeClient.Interfaces.FormViewMode.Design;
          }
          m_Frame.DetailsPane.BringIntoView(viewModel);
        }
        else
        {
          var screen = m_Frame.Solution.ScreenFactory.DesignScreen(screenRecord.HostScreenData, screenID);
          var frm = new FormDetailsViewModel(m_Frame.DetailsPane, m_Frame.Solution, screen) { VerifyFormsRequired = true, ViewMode = RuntimeClient.Interfaces.FormViewMode.Design };
          m_Frame.DetailsPane.Add(frm);
        }
      }
    }

    /// <summary>
    /// Marks form 1 as Pseudo and SkipHostDataVerification and saves its ScreenID immediately.
    /// </summary>
    private void MakeForm1Generic()
    {
      m_ScreenID1.Flags |= ScreenIDOptions.Pseudo;
      m_ScreenID1.Flags |= ScreenIDOptions.SkipHostDataVerification;
      m_ScreenID1.Save();

      ContinueVerifying = false;

      DialogResult = true;
    }

    /// <summary>
    /// Switches to the host forms details view. If the pane's selected item is a FormsViewModel, it
    /// selects the first form there whose ScreenID equals form 2's.
    /// </summary>
    private void ReorderForms()
    {
      m_Frame.HostFormsSelector.ShowDetailsView();

      var currentFileView = m_Frame.DetailsPane.SelectedItem as FormsViewModel;
      if (currentFileView != null)
      {
        foreach (var screenRecord in currentFileView.Forms.Where(screenRecord => screenRecord.ScreenID == m_ScreenID2))
        {
          currentFileView.SelectedForm = screenRecord;
          break;
        }
      }
      ContinueVerifying = false;

      DialogResult = true;
    }

    private void SkipConflict()
    {
      ContinueVerifying = true;
      DialogResult = true;
    }

    private bool? m_DialogResult;
    private DeveloperFrameViewModel m_Frame;
    private ScreenID m_ScreenID1;
    private ScreenID m_ScreenID2;
  }
}
