/*
 * Buffers log messages in a dataflow BufferBlock and hands them in batches to the abstract
 * WriteToLog from a background loop started by the constructor. Critical messages also trigger
 * Flush, which drains the buffer on the caller's thread. Dispose completes the block and waits for
 * the loop to write what remained. Messages arriving after the block has completed are written one
 * at a time, synchronously, under a private lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace ixrinia.Utilities.Logging
{

    public abstract class AsyncLogSubscriber : ILogSubscriber, IDisposable
    {
        private readonly BufferBlock<TraceMessage> m_MessageBufferBlock = new BufferBlock<TraceMessage>();
        private readonly Task m_OutputTask;
        public abstract LogCategory LogCategory { get; set; }
        public abstract LogLevel LogLevel { get; set; }

        protected abstract void WriteToLog(IList<TraceMessage> message);

        private object Lock { get; } = new object();

        protected AsyncLogSubscriber()
        {
            m_OutputTask = Task.Run(ProcessLogQueueAsync);
        }

        protected void EnqueueMessage(TraceMessage message)
        {
            // Once the block's completion has finished, posting is skipped and the message falls
            // through to the synchronous write below. An InvalidOperationException from Post takes
            // the same path.
            if(!m_MessageBufferBlock.Completion.IsCompleted)
                try
                {
                    m_MessageBufferBlock.Post(message);
                    return;
                }
                catch(InvalidOperationException)
                {
                    // Underlying buffer block deferred completion
                }
            // Buffer block completed... sync write instead
            lock(Lock)
                WriteMessage(message);
        }

        private void WriteMessage(TraceMessage message)
        {
            // Swallow exceptions from logging mechanism - should never get to 
            // this point anyway as empty implementation of WriteToLog 
            // should be avoided
            try { WriteToLog(new List<TraceMessage> { message }); }
            catch(Exception) { }
        }

        /// <summary>
        /// Create a log entry of a given severity.
        /// </summary>
        /// <param name="logCategory"></param>
        /// <param name="logLevel"></param>
        /// <param name="properties"></param>
        /// <param name="exception"></param>
        /// <param name="formattableString"></param>
        public void Log(LogCategory logCategory, LogLevel logLevel, KeyValuePair<string, object>[] properties,
                        Exception exception, FormattableString formattableString)
        {
            EnqueueMessage(new TraceMessage(logLevel, formattableString, exception, properties));
            // Flush runs after the enqueue on this thread, so a critical message and anything
            // buffered before it are written before Log returns, unless the background loop
            // already took them.
            if(logLevel == LogLevel.Critical) Flush();
        }

        protected virtual async Task ProcessLogQueueAsync()
        {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            // OutputAvailableAsync returns false only once the block is completed and empty, so
            // the loop ends after Dispose. TryReceiveAll hands over every buffered message as one
            // list. Exceptions from WriteToLog are discarded so one failing batch does not stop
            // the loop.
            while(await m_MessageBufferBlock.OutputAvailableAsync())
                if(m_MessageBufferBlock.TryReceiveAll(out var toLogs))
                    try { WriteToLog(toLogs); }
                    catch(Exception) { }
        }

        #region Dispose

        public virtual void Dispose()
        {
            m_MessageBufferBlock.Complete();
            // Wait wraps task failures in AggregateException. Only a lone TaskCanceledException is
            // swallowed; any other failure propagates out of Dispose.
            try { m_OutputTask.Wait(); }
            catch(TaskCanceledException) { }
            catch(AggregateException ex)
                when(ex.InnerExceptions.Count == 1 && ex.InnerExceptions[0] is TaskCanceledException) { }
        }

        /// <summary>
        /// Unlike the background loop, exceptions thrown by WriteToLog here reach the caller.
        /// </summary>
        public void Flush()
        {
            while(m_MessageBufferBlock.TryReceiveAll(out var toLogs)) WriteToLog(toLogs);
        }

        #endregion Dispose
    }
}
