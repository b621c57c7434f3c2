/*
 * Runs HTML-to-image snapshots one at a time on a single STA worker thread fed by a concurrent
 * queue. Each CreateSnapshot overload enqueues a SnapshotMakeTask and calls ResumeTasksProcessing,
 * which starts the worker on first use or interrupts it when parked. The blocking overload then
 * pumps messages until the worker flags the task ReadyToReturn; the callback overload returns the
 * task uid at once and the worker later invokes the callback. The worker takes tasks through
 * GetTaskOrSleep, renders with a shared converter, and dispatches results; TryAbandonTask aborts
 * the worker if the named task is the one in progress and starts a fresh one.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using System.Web;

namespace Teltera.AdHoc
{
    internal static class HtmlToImageRenderer
    {
        /// <summary>
        /// Pending tasks in FIFO order; any thread enqueues, and only the worker dequeues, in
        /// GetTaskOrSleep.
        /// </summary>
        private static readonly ConcurrentQueue<SnapshotMakeTask> Queue =
                new ConcurrentQueue<SnapshotMakeTask>()
            ;
        /// <summary>
        /// Null until the first ResumeTasksProcessing, and set back to null by TryAbandonTask so
        /// the next resume starts a new thread.
        /// </summary>
        private static Thread WorkerThread;
        /// <summary>
        /// Set to 1 just before the worker parks in an infinite sleep; ResumeTasksProcessing
        /// interrupts the worker only if it takes this from 1 to 0, so one sleep gets one interrupt.
        /// </summary>
        private static int WorkerThreadSleeps;
        /// <summary>
        /// The task the worker is handling, or null while it is idle or parked; TryAbandonTask
        /// reads it from other threads.
        /// </summary>
        private static SnapshotMakeTask CurrentPlannedTask;
        /// <summary>
        /// Built by the worker from the config of the first task it handles after start or abandon,
        /// then reused for every later task regardless of that task's config.
        /// </summary>
        private static GenericHtmlToImageConverter Converter;
        /// <summary>
        /// Guards creation of the worker thread.
        /// </summary>
        private static readonly object WorkerStartLock = new object();
        /// <summary>
        /// Guards switching CurrentPlannedTask against TryAbandonTask's check-and-abort.
        /// </summary>
        private static readonly object CurrentTaskLock = new object();

        /// <summary>
        /// Returns only once CurrentPlannedTask holds a dequeued task. Each dequeue happens under
        /// CurrentTaskLock so TryAbandonTask never checks a task while it is being switched.
        /// </summary>
        private static void GetTaskOrSleep()
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote,
                "HtmlToImageRenderer", "GetTaskOrSleep");
            lock (CurrentTaskLock)
            if (!Queue.TryDequeue(out CurrentPlannedTask))
                CurrentPlannedTask = null;
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc,
                "CurrentPlannedTask", CurrentPlannedTask, false);
            // An interrupt can arrive when the queue is empty again, so after every wake-up the
            // dequeue is retried and the thread parks again if it found nothing.
            while (CurrentPlannedTask == null)
                try
                {
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                        "Sending working thread to sleep...");
                    // Raised before sleeping so a producer that enqueues right now will interrupt;
                    // an Interrupt issued before Sleep starts still wakes it. The queue is checked
                    // again after raising, for a producer that enqueued just before; the flag is
                    // then taken back, unless a producer took it first and so will interrupt.
                    Interlocked.Exchange(ref WorkerThreadSleeps, 1);
                    // Example: a producer enqueues after the first dequeue failed but before the
                    // flag was raised, and finds the flag 0 so does not interrupt; here the queue
                    // is non-empty, the exchange takes 1 to 0, and the self-thrown exception jumps
                    // straight to the dequeue.
                    if (Queue.IsEmpty || Interlocked.CompareExchange(ref WorkerThreadSleeps, 0, 1) == 0)
                        Thread.Sleep(-1);
                    else
                        throw new ThreadInterruptedException();
                }
                catch(ThreadInterruptedException)
                {
                    // By now the flag is already 0, taken either by the waking producer or by the
                    // exchange above; this plain write just keeps it cleared.
                    WorkerThreadSleeps = 0;
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                        "Working thread was awakened");
                    lock (CurrentTaskLock)
                    if (!Queue.TryDequeue(out CurrentPlannedTask))
                        CurrentPlannedTask = null;
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc,
                        "CurrentPlannedTask", CurrentPlannedTask, false);
                }
                catch(Exception e)
                {
                    Log.WriteError("e", e);
                }
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote,
                "HtmlToImageRenderer", "GetTaskOrSleep");
        }
        /// <summary>
        /// Never returns; the thread ends only through the Abort in TryAbandonTask.
        /// </summary>
        private static void MakeThumbnailWorkerLoop()
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote,
                "HtmlToImageRenderer", "MakeThumbnailWorkerLoop");
            while (true)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                    "Next worker thread loop started");
                GetTaskOrSleep();
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc,
                    "CurrentPlannedTask", CurrentPlannedTask, false);
                string currentErr = "";

                try
                {
                    // Gives this thread the HttpContext carried by the task, so code that reads
                    // HttpContext.Current during conversion sees that context.
                    HttpContext.Current = CurrentPlannedTask.SourceContext;
                    if (Converter == null)
                        Converter = new GenericHtmlToImageConverter(
                            CurrentPlannedTask.AzureConfig);
                    CurrentPlannedTask.Success = false;
                    Converter.SetCanvasSize(CurrentPlannedTask.Width, CurrentPlannedTask.Height);
                    DateTime start = DateTime.Now;
                    // Pumps Windows messages on this STA thread for about 200 ms after resizing
                    // and before converting.
                    while (DateTime.Now.Subtract(start).TotalMilliseconds < 200)
                        System.Windows.Forms.Application.DoEvents();
                    // Finished stays false for the whole conversion; TryAbandonTask aborts only a
                    // task in this state.
                    CurrentPlannedTask.Finished = false;
                    CurrentPlannedTask.Snapshot = null;
                    try
                    {
                        Image snapShot = Converter.ConvertHtmlToImageObject(
                            CurrentPlannedTask.Html);
                        // A null image leaves Success false with an empty error text.
                        if (snapShot != null)
                        {
                            CurrentPlannedTask.Snapshot = snapShot;
                            CurrentPlannedTask.Success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError("ex6", ex);
                        currentErr = "ex6=" + ex.Message;
                    }
                    CurrentPlannedTask.Finished = true;
                }
                catch (Exception ex)
                {
                    Log.WriteError("ex", ex);
                    // Errors from outside the conversion are appended after any conversion error,
                    // e.g. "ex6=message; ex=message".
                    currentErr += (!string.IsNullOrEmpty(currentErr) ? "; " : "")
                        + "ex=" + ex.Message;
                }
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                    "Conversion job finished, CurrentPlannedTask.Success="
                    + CurrentPlannedTask.Success
                );
                try
                {
                    CurrentPlannedTask.Html = null; // memory saving
                    // Callback tasks receive the image and error text through the callback, on
                    // this worker thread. Other tasks get the error text stored first and
                    // ReadyToReturn set last, because the blocking caller reads the fields as soon
                    // as it sees that flag.
                    if (CurrentPlannedTask.Callback != null)
                        CurrentPlannedTask.Callback(
                            CurrentPlannedTask.Snapshot,
                            currentErr
                        );
                    else
                    {
                        CurrentPlannedTask.InnerErrorMsg = currentErr;
                        CurrentPlannedTask.ReadyToReturn = true;
                    }
                    // Clearing the current task marks the worker idle, so a later TryAbandonTask
                    // with this uid finds nothing to abort.
                    CurrentPlannedTask = null;
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                        "CurrentPlannedTask dispatched, worker thread loop finished"
                    );
                }
                catch (Exception ex)
                {
                    Log.WriteError("oe", ex);
                }
            }
        }
        /// <summary>
        /// Starts the worker on first call. Otherwise it interrupts only if it takes the sleep flag
        /// from 1 to 0; a busy worker has the flag at 0, gets no interrupt, and picks up the new
        /// task at its next dequeue.
        /// </summary>
        private static void ResumeTasksProcessing()
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote,
                "HtmlToImageRenderer", "ResumeTasksProcessing");
            lock (WorkerStartLock)
            if (WorkerThread == null)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                    "Instantiating worker thread...");
                WorkerThread = new Thread(MakeThumbnailWorkerLoop);
                WorkerThread.SetApartmentState(ApartmentState.STA);
                WorkerThread.Start();
            }
            else if (Interlocked.CompareExchange(ref WorkerThreadSleeps, 0, 1) != 0)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                    "Awakening worker thread...");
                WorkerThread.Interrupt();
            }
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote,
                "HtmlToImageRenderer", "ResumeTasksProcessing");
        }

        /// <summary>
        /// Blocking overload: enqueues the task, then pumps messages on the calling thread until
        /// the worker sets ReadyToReturn, and returns the snapshot, null on failure, with the error
        /// text in innerErrorMsg.
        /// </summary>
        internal static Image CreateSnapshot(string html, int browserWidth, int browserHeight,
                out string innerErrorMsg)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote,
                "HtmlToImageRenderer", "CreateSnapshot");
            SnapshotMakeTask task = new SnapshotMakeTask(
                browserWidth, browserHeight, html, null, AdHocSettings.EvoAzureServiceConfig);
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                "Instantiated task object for BLOCKING processing. TaskUid="
                    + (task == null ? "NULL" : task.TaskUid));
            Queue.Enqueue(task);
            ResumeTasksProcessing();
            while (!task.ReadyToReturn)
                System.Windows.Forms.Application.DoEvents();
            innerErrorMsg = task.InnerErrorMsg;
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote,
                "HtmlToImageRenderer", "CreateSnapshot",
                LogCommand.AddVariableBaseDesc, "task.Snapshot", task.Snapshot, false);
            return task.Snapshot;
        }
        /// <summary>
        /// Callback overload: returns the new task's uid straight away, which the caller can pass
        /// to TryAbandonTask. The source context is assigned only when non-null, otherwise the task
        /// keeps its own value.
        /// </summary>
        internal static string CreateSnapshot(string html, int browserWidth, int browserHeight,
                SnapshotReadyCallback callback, HttpContext sourceContext)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote,
                "HtmlToImageRenderer", "CreateSnapshot");
            SnapshotMakeTask task = new SnapshotMakeTask(
                browserWidth, browserHeight, html, callback, AdHocSettings.EvoAzureServiceConfig);
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                "Instantiated task object for ASYNC processing. TaskUid="
                    + (task == null ? "NULL" : task.TaskUid));
            if (sourceContext != null)
                task.SourceContext = sourceContext;
            Queue.Enqueue(task);
            ResumeTasksProcessing();
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote,
                "HtmlToImageRenderer", "CreateSnapshot");
            return task.TaskUid;
        }
        /// <summary>
        /// Acts only when the named task is the current one and not yet Finished; queued tasks and
        /// finished tasks are left alone. The check and abort run under CurrentTaskLock, so the
        /// worker cannot switch tasks between them.
        /// </summary>
        internal static void TryAbandonTask(string taskUid)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote,
                "HtmlToImageRenderer", "TryAbandonTask",
                LogCommand.AddStringValue, "taskUid", taskUid);
            try
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc,
                    "CurrentPlannedTask", CurrentPlannedTask, false);
                lock (CurrentTaskLock)
                if(CurrentPlannedTask != null)
                {
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc,
                        "CurrentPlannedTask.TaskUid", CurrentPlannedTask.TaskUid, true,
                        LogCommand.AddVariableBaseDesc,
                        "CurrentPlannedTask.Finished", CurrentPlannedTask.Finished, true);
                    if (CurrentPlannedTask.TaskUid == taskUid
                            && !CurrentPlannedTask.Finished)
                    {
                        Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                            "Aborting worker thread...");
                        try
                        {
                            WorkerThread.Abort();
                        }
                        catch(Exception ex)
                        {
                            Log.WriteError("e1", ex);
                        }
                        // Clearing both fields makes ResumeTasksProcessing start a new worker,
                        // which builds a new converter and carries on with the queue.
                        WorkerThread = null;
                        Converter = null;
                        ResumeTasksProcessing();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("e2", ex);
            }

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote,
                "HtmlToImageRenderer", "TryAbandonTask");
        }
    }
}
