/*
 * Builds FormViewModels for form previews on a background thread and hands each one back through
 * callbacks attached to its request. Callers enqueue a FormImageRequest that holds either a screen
 * record or raw host screen data. The BackgroundWorker loop started in the constructor takes
 * requests one at a time, builds each form on a short-lived STA thread, and reports start and
 * finish through ProgressChanged. RequestCancelled is checked when a request is dequeued and again
 * before each callback. Dispose closes the queue and waits for the loop to exit.
 */
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ixrinia.IDE
{
  public class FormImageGenerator : IDisposable
  {
    /// <summary>
    /// One queued preview job. Which of ScreenRecord and HostScreenData is set depends on the
    /// constructor used, and CreateForm prefers ScreenRecord whenever it is non-null.
    /// </summary>
    public class FormImageRequest
    {
      #region Constructors

      public FormImageRequest(Repository.ScreenRecord screenRecord, Action<WpfControls.FormViewModel> startRequestCallback, Action<WpfControls.FormViewModel> finishRequestCallback)
      {
        ScreenRecord = screenRecord;
        StartRequestCallback = startRequestCallback;
        FinishRequestCallback = finishRequestCallback;
      }

      public FormImageRequest(HostScreenData hostScreenData, Action<WpfControls.FormViewModel> startRequestCallback, Action<WpfControls.FormViewModel> finishRequestCallback)
      {
        HostScreenData = hostScreenData;
        StartRequestCallback = startRequestCallback;
        FinishRequestCallback = finishRequestCallback;
      }

      #endregion

      public Repository.ScreenRecord ScreenRecord { get; private set; }
      public HostScreenData HostScreenData { get; private set; }

      public Action<WpfControls.FormViewModel> StartRequestCallback { get; private set; }
      public Action<WpfControls.FormViewModel> FinishRequestCallback { get; private set; }

      /// <summary>
      /// If this is set before the job is dequeued, the job is skipped. If it is set later, the
      /// form is still built, but no callback that has not yet run is invoked.
      /// </summary>
      public bool RequestCancelled { get; set; }
    }

    public FormImageGenerator(IDeveloperSolution solution)
      : this(solution.ScreenFactory, solution.Settings)
    { }

    public FormImageGenerator(ApplicationContext.IScreenFactory screenFactory, ISettings settings)
    {
      m_ScreenFactory = screenFactory;
      m_Settings = settings;

      // The worker starts at once, so requests can be enqueued as soon as the object exists.
      // BackgroundWorker raises ProgressChanged on the synchronization context that is current
      // when RunWorkerAsync is called, which is how the callbacks reach the creating thread.
      m_BackGroundWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
      m_BackGroundWorker.DoWork += BackGroundWorker_DoWork;
      m_BackGroundWorker.ProgressChanged += BackGroundWorker_ProgressChanged;
      m_BackGroundWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Returns the queued request so the caller can later set RequestCancelled. The callbacks run
    /// afterwards from the worker's progress events, never inside this call.
    /// </summary>
    public FormImageRequest RequestForm(Repository.ScreenRecord screenRecord, Action<WpfControls.FormViewModel> startRequestCallback, Action<WpfControls.FormViewModel> finishRequestCallback)
    {
      var request = new FormImageGenerator.FormImageRequest(screenRecord, startRequestCallback, finishRequestCallback);
      m_ScreenCaptureProcessingQueue.Enqueue(request);
      return request;
    }

    public FormImageRequest RequestForm(HostScreenData hostScreenData, Action<WpfControls.FormViewModel> startRequestCallback, Action<WpfControls.FormViewModel> finishRequestCallback)
    {
      var request = new FormImageGenerator.FormImageRequest(hostScreenData, startRequestCallback, finishRequestCallback);
      m_ScreenCaptureProcessingQueue.Enqueue(request);
      return request;
    }

    public virtual void Dispose()
    {
      // Only a running worker is shut down. Closing the queue ends the DoWork while condition, and
      // the wait below returns once DoWork's finally block sets the event.
      if (m_BackGroundWorker != null && m_BackGroundWorker.IsBusy)
      {
        m_ScreenCaptureProcessingQueue.Close();
        m_BackGroundWorker.CancelAsync();

        // runworkerasync is not stopping immediately so we need to let this wait for it
        if (m_BackGroundWorker != null)
          m_BackgroundWorkerAutoResetEvent.WaitOne();

        m_BackGroundWorker.ProgressChanged -= BackGroundWorker_ProgressChanged;
        m_BackGroundWorker.DoWork -= BackGroundWorker_DoWork;
        m_BackGroundWorker.Dispose();
        m_BackGroundWorker = null;
      }
    }

    /// <summary>
    /// Turns progress reports into request callbacks. Percentage 10 means the build is starting,
    /// and its view model is null. Any other percentage that carries a request means the build has
    /// finished. The final report of 100 has no UserState, so the first check drops it.
    /// </summary>
    void BackGroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      if (e.UserState == null || m_BackGroundWorker == null)
        return;

      var tuple = (Tuple<FormImageGenerator.FormImageRequest, WpfControls.FormViewModel>)e.UserState;
      var request = tuple.Item1;
      if (request.RequestCancelled)
        return;

      var formViewModel = tuple.Item2;

      if (e.ProgressPercentage == 10)
      {
        request.StartRequestCallback(formViewModel);
      }
      else
      {
        request.FinishRequestCallback(formViewModel);
      }
    }

    void BackGroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        // Each pass handles at most one request. A failed TryDequeue or a cancelled request simply
        // starts the next pass.
        while (!m_ScreenCaptureProcessingQueue.Closed)
        {
          FormImageGenerator.FormImageRequest request = null;
          try
          {
            object obj = null;
            if (!m_ScreenCaptureProcessingQueue.TryDequeue(out obj))
              continue;
            request = (FormImageGenerator.FormImageRequest)obj;
            if (request.RequestCancelled)
              continue;
          }
          catch (InvalidOperationException)
          {
            break;
          }

          // These two reports bracket the build: 10 leads to StartRequestCallback, and 90 leads to
          // FinishRequestCallback with the form, which is null if creation failed.
          m_BackGroundWorker.ReportProgress(10, Tuple.Create(request, (WpfControls.FormViewModel)null));
          var screen = CreateForm(request);
          m_BackGroundWorker.ReportProgress(90, Tuple.Create(request, screen));

          // Cancellation is checked only after a request is fully processed, so a build in
          // progress is never cut short.
          if (m_BackGroundWorker.CancellationPending)
          {
            e.Cancel = true;
            return;
          }
        }

        if (m_BackGroundWorker != null)
          m_BackGroundWorker.ReportProgress(100, null);
      }
      finally
      {
        // Lets Dispose's WaitOne return on every exit path, including exceptions.
        m_BackgroundWorkerAutoResetEvent.Set();
      }
    }

    /// <summary>
    /// Builds the screen and its view model on a separate STA background thread and blocks on Join,
    /// so requests still complete one after another. Any exception, inside the thread or while
    /// starting it, gives null.
    /// </summary>
    WpfControls.FormViewModel CreateForm(FormImageRequest request)
    {
      WpfControls.FormViewModel form = null;
      try
      {
        // Each build gets a fresh ServiceProvider made from the settings, activated for the build
        // thread by the ScopeActiveServiceProvider scope below.
        var serviceProvider = new ServiceProvider("FormImageGeneratorSessionID", m_Settings);

        var thread = new Thread(
          () =>
          {
            using (new ScopeActiveServiceProvider(serviceProvider))
            {
              try
              {
                IScreen screen;
                var screenRecord = request.ScreenRecord;
                if (screenRecord != null)
                {
                  // Added forms are created from their ScreenID alone, and other records also pass
                  // their stored host screen data. Without a record, the request's raw host data
                  // is used with no recognition flags.
                  if (screenRecord.ScreenID.IsAddedForm)
                    screen = m_ScreenFactory.CreateScreen(screenRecord.ScreenID);
                  else
                    screen = m_ScreenFactory.CreateScreen(screenRecord.HostScreenData, screenRecord.ScreenID);
                }
                else
                {
                  screen = m_ScreenFactory.CreateScreen(request.HostScreenData, RecognitionFlags.None);
                }
                form = new WpfControls.FormViewModel(screen, false);
              }
              catch (Exception)
              {
                form = null;
              }
            }
          }) { ApartmentState = ApartmentState.STA, IsBackground = true };

        thread.Start();

        thread.Join();
      }
      catch (Exception)
      {
      }
      return form;
    }

    private readonly ApplicationContext.IScreenFactory m_ScreenFactory;
    private readonly ISettings m_Settings;
    private readonly AutoResetEvent m_BackgroundWorkerAutoResetEvent = new AutoResetEvent(false);
    private readonly BlockingQueue m_ScreenCaptureProcessingQueue = new BlockingQueue();
    private BackgroundWorker m_BackGroundWorker;
  }
}
