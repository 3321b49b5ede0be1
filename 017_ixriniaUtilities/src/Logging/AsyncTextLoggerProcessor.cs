/*
 * Appends log lines to a text file through a bounded queue drained by one long-running background
 * task, so callers rarely wait on file I/O. Messages go onto the queue until Dispose completes
 * adding. After that, or if adding completes during the call, EnqueueMessage writes the line
 * itself under a lock. Dispose waits for the background task, which first drains every queued
 * message.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Utilities.Logging
{
  public class AsyncTextLoggerProcessor : IDisposable
  {
    #region properties

    private string OutputFilename { get; }
    /// <summary>
    /// Holds at most 1024 messages; Add blocks the caller while the queue is full.
    /// </summary>
    private readonly BlockingCollection<string> _messageQueue = new BlockingCollection<string>(1024);
    private readonly Task _outputTask;
    private object Lock { get; } = new object();
    #endregion
    #region construction and destruction

    public AsyncTextLoggerProcessor(string outputFilename)
    {
      OutputFilename = outputFilename;
      // The object-state overload binds to the static ProcessLogQueue(object), which forwards to
      // the instance loop; LongRunning asks for a dedicated thread.
      _outputTask = Task.Factory.StartNew(ProcessLogQueue, this, TaskCreationOptions.LongRunning);
    }
    #endregion
    #region public methods

    public void EnqueueMessage(string message)
    {
      if (_messageQueue.IsAddingCompleted == false)
      {
        try
        {
          _messageQueue.Add(message);
          return;
        }
        catch (InvalidOperationException)
        {
          // when adding completed in the meantime
        }
      }

      lock(Lock)
      {
        WriteMessage(message);
      }
    }
    #endregion

    #region event handling

    private void WriteMessage(string message)
    {
      try
      {
        // The file is opened, appended to and closed for each message, and any failure silently
        // drops that line.
        using (var writer = new StreamWriter(OutputFilename, append: true))
        {
          writer.WriteLine(message);
        }
      }
      catch (Exception)
      {
        /* ignore exceptions */
      }
    }

    private void ProcessLogQueue()
    {
      foreach (var message in _messageQueue.GetConsumingEnumerable())
      {
        WriteMessage(message);
      }
    }

    private static void ProcessLogQueue(object state)
    {
      ((AsyncTextLoggerProcessor)state).ProcessLogQueue();
    }
    #endregion
    #region method interface - IDisposable

    public void Dispose()
    {
      // Completing adding ends the consuming loop once the queue is empty, so the wait returns
      // only after queued messages are written.
      _messageQueue.CompleteAdding();
      try
      {
        _outputTask.Wait();
      }
      catch (TaskCanceledException)
      {
        /* ignore exceptions */
      }
      catch (AggregateException aggregateException)
        when (aggregateException.InnerExceptions.Count == 1 && aggregateException.InnerExceptions[0] is TaskCanceledException)
      {
        /* ignore outer exceptions */
      }
    }
    #endregion
  }
}
