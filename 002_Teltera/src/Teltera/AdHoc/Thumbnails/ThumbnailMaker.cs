/*
 * Generates report thumbnails in the background. A caller registers a request under a per-report
 * key, the task is prepared and queued, and a single low-priority STA worker thread handles it.
 * For a normal request the worker renders the report HTML at 1024 pixels wide, shrinks it to the
 * requested size, and saves it or deletes the stored thumbnail. The key registry in
 * AdHocSettings.ThumbnailMakeTasks drops duplicate requests until the worker finishes and removes
 * the key. CurrentPlannedTask, ConvertedImage and Converter are written only by methods running on
 * the worker thread, which sleeps while the queue is empty and is woken by Thread.Interrupt.
 */
using Teltera.AdHoc.Database;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.UI;
using System.Windows.Forms;

namespace Teltera.AdHoc.Thumbnails
{
    internal static class ThumbnailMaker
    {
        /// <summary>
        /// Every page is rendered at this width, and both the downscale factor and the row length
        /// used to index pixel bytes come from it.
        /// </summary>
        private const int NativeSnapshotWidth = 1024;
        /// <summary>
        /// Pending tasks in FIFO order; ResumeTasksProcessing also locks on this object.
        /// </summary>
        private static readonly ConcurrentQueue<ThumbnailMakeTask> Queue = new ConcurrentQueue<ThumbnailMakeTask>();
        /// <summary>
        /// Created on the first enqueue and never set back to null, so at most one worker thread
        /// exists.
        /// </summary>
        private static Thread WorkerThread = null;
        /// <summary>
        /// Holds 1 from the moment the worker announces it will sleep until it wakes or finds a
        /// task; ResumeTasksProcessing interrupts the worker only while this is nonzero.
        /// </summary>
        private static int WorkerThreadSleeps = 0;
        /// <summary>
        /// The task the worker is processing; ResampleImage reads its size fields from here and
        /// writes Thumbnail and Success.
        /// </summary>
        private static ThumbnailMakeTask CurrentPlannedTask = null;
        /// <summary>
        /// Built when the first task arrives and reused for every later task.
        /// </summary>
        private static GenericHtmlToImageConverter Converter = null;
        /// <summary>
        /// Passes the rendered page from the worker loop to ResampleImage; the loop disposes it
        /// after resampling.
        /// </summary>
        private static Image ConvertedImage = null;
        /// <summary>
        /// Box-filter downsampling: each thumbnail pixel is the mean of the source pixels under a
        /// scale-by-scale square, with partly covered pixels weighted by the fraction covered.
        /// Success is set only when the whole pass completes; an exception is logged and Success
        /// keeps the false value the worker loop set.
        /// </summary>
        private static void ResampleImage()
        {
            if (CurrentPlannedTask == null) return;
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMaker", "ResampleImage");
            byte[] bytes;

            try
            {
                float scale, rowStart, rowEnd;
                int t = 0;
                // The pixels are copied into a managed array so the sampling loops read plain
                // bytes, and the GDI+ bitmap can be disposed right after the copy.
                using (Bitmap bmp = new Bitmap(ConvertedImage))
                {
                    var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                    var data = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
                    var size = Math.Abs(data.Stride) * bmp.Height;
                    bytes = new byte[size];
                    Marshal.Copy(data.Scan0, bytes, 0, size);
                    bmp.UnlockBits(data);
                    data = null;
                }
                CurrentPlannedTask.Thumbnail = new Bitmap(CurrentPlannedTask.ThumbnailWidth, CurrentPlannedTask.ThumbnailHeight);
                // Source pixels per thumbnail pixel along each axis; for example, a ThumbnailWidth
                // of 256 gives 1024 / 256 = 4, so each output pixel averages a 4×4 block.
                scale = (float)NativeSnapshotWidth / CurrentPlannedTask.ThumbnailWidth;
                rowStart = 0;
                rowEnd = scale;
                // A row is produced only while its bottom edge stays below VertSize; the strict
                // comparison keeps floor(rowEnd), used as y1 on the last step, a valid row index.
                while (rowEnd < CurrentPlannedTask.VertSize)
                {
                    float colStart = 0;
                    float colEnd = scale;
                    int jj = 0;
                    // The same bound applies to columns against NativeSnapshotWidth, so x1 on the
                    // last step never passes pixel 1023.
                    while (colEnd < NativeSnapshotWidth)
                    {
                        float red = 0, green = 0, blue = 0, weight = 0;
                        float y = rowStart;
                        float yNext = y + 1;
                        bool lastRow = false;
                        // The square is walked in unit steps on each axis; the final step is
                        // shortened to end exactly at rowEnd or colEnd, and lastRow and lastCol
                        // mark it as the last pass.
                        while (true)
                        {
                            int y0 = (int)Math.Floor(y);
                            int y1 = (int)Math.Floor(yNext);
                            // A step from y to yNext spans at most two source rows: wy0 is the
                            // part inside row y0 and wy1 the part inside row y1. For y = 2.5 and
                            // yNext = 3.5 both weights are 0.5; for y = 2 and yNext = 3, wy0 is 1
                            // and wy1 is 0.
                            float wy0 = y1 - y;
                            float wy1 = yNext - y1;
                            float x = colStart;
                            float xNext = x + 1;
                            bool lastCol = false;
                            while (true)
                            {
                                int x0 = (int)Math.Floor(x);
                                int x1 = (int)Math.Floor(xNext);
                                float wx0 = x1 - x;
                                float wx1 = xNext - x1;
                                // The four products give the area of the step's cell that lies in
                                // each of the up to four source pixels it touches.
                                float w00 = wx0 * wy0;
                                float w01 = wx1 * wy0;
                                float w10 = wx0 * wy1;
                                float w11 = wx1 * wy1;
                                // Pixel (x, y) starts at byte 4 × (1024 × y + x), which assumes 4
                                // bytes per pixel and rows exactly NativeSnapshotWidth pixels
                                // long; bytes are read as blue, green, red, and the fourth byte is
                                // not read.
                                int index = (NativeSnapshotWidth * y0 + x0) << 2;
                                blue += bytes[index] * w00;
                                green += bytes[index + 1] * w00;
                                red += bytes[index + 2] * w00;
                                index = (NativeSnapshotWidth * y0 + x1) << 2;
                                blue += bytes[index] * w01;
                                green += bytes[index + 1] * w01;
                                red += bytes[index + 2] * w01;
                                index = (NativeSnapshotWidth * y1 + x0) << 2;
                                blue += bytes[index] * w10;
                                green += bytes[index + 1] * w10;
                                red += bytes[index + 2] * w10;
                                index = (NativeSnapshotWidth * y1 + x1) << 2;
                                blue += bytes[index] * w11;
                                green += bytes[index + 1] * w11;
                                red += bytes[index + 2] * w11;
                                // The total covered area is kept so the division below yields a
                                // true mean even when the block edges fall mid-pixel.
                                weight += w00 + w01 + w10 + w11;
                                x = xNext;
                                if (lastCol) break;
                                xNext = x + 1;
                                if (xNext > colEnd)
                                {
                                    xNext = colEnd;
                                    lastCol = true;
                                }
                            }
                            y = yNext;
                            if (lastRow) break;
                            yNext = y + 1;
                            if (yNext > rowEnd)
                            {
                                yNext = rowEnd;
                                lastRow = true;
                            }
                        }
                        // The colour sums are divided by the total weight, and alpha is fixed at
                        // 255, so every written pixel is opaque.
                        float norm = 1f / weight;
                        CurrentPlannedTask.Thumbnail.SetPixel(jj, t,
                                Color.FromArgb(255, (int)Math.Round(red * norm), (int)Math.Round(green * norm), (int)Math.Round(blue * norm)));
                        // Each column starts where the previous one ended, so fractional edges
                        // carry forward; with scale 2.5 the columns span 0 to 2.5, then 2.5 to 5,
                        // and so on.
                        colStart = colEnd;
                        colEnd = colEnd + scale;
                        jj++;
                    }
                    rowStart = rowEnd;
                    rowEnd = rowEnd + scale;
                    t++;
                }
                CurrentPlannedTask.Success = true;
            }
            catch (Exception ex)
            {
                Log.WriteError("e", ex);
            }
            // Drops the reference to the large pixel buffer before the method returns.
            bytes = new byte[0];
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "ResampleImage");
        }
        /// <summary>
        /// Returns only after CurrentPlannedTask holds a dequeued task; while the queue is empty
        /// the worker blocks in an infinite sleep that Thread.Interrupt ends.
        /// </summary>
        private static void GetTaskOrSleep()
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMaker", "GetTaskOrSleep");
            if (!Queue.TryDequeue(out CurrentPlannedTask))
            {
                CurrentPlannedTask = null;
            }
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc, "CurrentPlannedTask", CurrentPlannedTask, false);
            while (CurrentPlannedTask == null)
            {
                try
                {
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Sending working thread to sleep...");
                    // The flag is raised before the queue is checked again, so a task enqueued
                    // after the first attempt is either found here or its enqueuer sees the flag
                    // and sends an interrupt.
                    Interlocked.Exchange(ref WorkerThreadSleeps, 1);
                    if (Queue.TryDequeue(out CurrentPlannedTask))
                    {
                        WorkerThreadSleeps = 0;
                        continue;
                    }
                    // If the interrupt arrived before this call, the sleep throws at once, so a
                    // wake-up sent just before sleeping is not lost.
                    Thread.Sleep(Timeout.Infinite);

                }
                catch (ThreadInterruptedException)
                {
                    // After waking, the flag is cleared and the queue retried; if it is still
                    // empty the loop goes back to sleep.
                    WorkerThreadSleeps = 0;
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Working thread was awakened");
                    if (!Queue.TryDequeue(out CurrentPlannedTask))
                    {
                        CurrentPlannedTask = null;
                    }
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc, "CurrentPlannedTask", CurrentPlannedTask, false);
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and the loop tries again, raising the flag
                    // anew.
                    Log.WriteError("e", ex);
                }
            }
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "GetTaskOrSleep");
        }
        /// <summary>
        /// Handles one task per pass, forever: fetch a task, then render and resample unless it is
        /// delete-only. On success the thumbnail is saved, otherwise deleted, and then the task's
        /// resources and its registry key are released.
        /// </summary>
        private static void MakeThumbnailWorkerLoop()
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMaker", "MakeThumbnailWorkerLoop");
            while (true)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Next worker thread loop started");
                GetTaskOrSleep();
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc, "CurrentPlannedTask", CurrentPlannedTask, false);
                try
                {
                    if (Converter == null)
                    {
                        // The converter is built with the first task's AzureConfig; after that
                        // only the canvas size changes from task to task.
                        Converter = new GenericHtmlToImageConverter(CurrentPlannedTask.AzureConfig) { ClipHtmlView = true };
                    }
                    // Delete-only tasks skip rendering, so Success stays false and they go through
                    // the delete branch below.
                    CurrentPlannedTask.Success = false;
                    if (!CurrentPlannedTask.DeleteOnly)
                    {
                        // The canvas height keeps the thumbnail's aspect ratio at 1024 wide; a
                        // 256×192 thumbnail gives round(1024 × 0.75) = 768.
                        CurrentPlannedTask.VertSize = (int)Math.Round(NativeSnapshotWidth * ((double)CurrentPlannedTask.ThumbnailHeight / (double)CurrentPlannedTask.ThumbnailWidth));
                        Converter.SetCanvasSize(NativeSnapshotWidth, CurrentPlannedTask.VertSize);
                        var st = DateTime.Now;
                        while (DateTime.Now.Subtract(st).TotalMilliseconds < 200) Application.DoEvents();
                        CurrentPlannedTask.Finished = false;
                        try
                        {
                            ConvertedImage = Converter.ConvertHtmlToImageObject(CurrentPlannedTask.Html);
                            // A null image leaves Success false, so the stored thumbnail is
                            // deleted rather than saved.
                            if (ConvertedImage != null)
                            {
                                ResampleImage();
                                ConvertedImage.Dispose();
                            }
                        }
                        catch (Exception ieex)
                        {
                            Log.WriteError("e6", ieex);
                        }

                        CurrentPlannedTask.Finished = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteError("e", ex);
                }
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Conversion job finished, CurrentPlannedTask.Success=" + CurrentPlannedTask.Success);
                try
                {
                    // A failed render and a delete-only task both end in
                    // ThumbnailManager.DeleteThumbnail.
                    if (CurrentPlannedTask.Success)
                    {
                        ThumbnailManager.SaveThumbnail(CurrentPlannedTask);
                        if (CurrentPlannedTask.Thumbnail != null)
                        {
                            CurrentPlannedTask.Thumbnail.Dispose();
                        }
                    }
                    else
                    {
                        ThumbnailManager.DeleteThumbnail(CurrentPlannedTask);
                    }

                    // The task is finished, so its large references are cleared and its database
                    // commands disposed.
                    CurrentPlannedTask.Html = null;
                    CurrentPlannedTask.CurrentConfig = null;
                    CurrentPlannedTask.ReportInfo = null;
                    if (CurrentPlannedTask.SaveCommand != null) CurrentPlannedTask.SaveCommand.Dispose();
                    if (CurrentPlannedTask.DeleteCommand != null) CurrentPlannedTask.DeleteCommand.Dispose();
                    string tmpStr;
                    // Removing the key lets a later request for the same report and tenant
                    // register again.
                    AdHocSettings.ThumbnailMakeTasks.TryRemove(CurrentPlannedTask.TaskId, out tmpStr);
                    CurrentPlannedTask = null;
                }
                catch (Exception ex)
                {
                    Log.WriteError("e2", ex);
                }
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "CurrentPlannedTask dispatched, worker thread loop finished");
            }
        }
        /// <summary>
        /// Starts the worker on first use, or wakes it if it has announced sleep. The lock covers
        /// only the if/else, so two concurrent callers cannot both create a thread.
        /// </summary>
        private static void ResumeTasksProcessing()
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMaker", "ResumeTasksProcessing");
            lock (Queue)
            if (WorkerThread == null)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Instantiating worker thread...");
                WorkerThread = new Thread(new ThreadStart(MakeThumbnailWorkerLoop));
                // The worker runs in a single-threaded apartment at the lowest priority.
                WorkerThread.SetApartmentState(ApartmentState.STA);
                WorkerThread.Priority = ThreadPriority.Lowest;
                WorkerThread.Start();
            }
            else if (WorkerThreadSleeps != 0)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Awakening worker thread...");
                WorkerThread.Interrupt();
            }
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "ResumeTasksProcessing");
        }
        /// <summary>
        /// Prepares and checks a task on the caller's thread before queuing. On any failure the
        /// task is dropped and its registry key removed, so the report can be requested again
        /// later.
        /// </summary>
        private static void PutTaskToQueue(ThumbnailMakeTask task)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMaker", "PutTaskToQueue", LogCommand.AddStringValue, "task.TaskId", task.TaskId);
            try
            {
                // For a database-backed config, the driver's target DBMS and the save and delete
                // commands are captured now, bound to the report's FullName and the initiating
                // tenant.
                if (task.CurrentConfig is DatabaseAdHocConfig)
                {
                    task.TargetDBMS = ((DatabaseAdHocConfig)task.CurrentConfig).CurrentDriver.TargetDBMS;
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddVariableBaseDesc, "task.TargetDBMS", task.TargetDBMS, true);
                    task.SaveCommand = ((DatabaseAdHocConfig)task.CurrentConfig).CurrentDriver.UpdateThumbnail(task.ReportInfo.FullName, task.InitiatorTenantId);
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddIDbCommandData, "task.SaveCommand", task.SaveCommand);
                    task.DeleteCommand = ((DatabaseAdHocConfig)task.CurrentConfig).CurrentDriver.DeleteThumbnail(task.ReportInfo.FullName, task.InitiatorTenantId);
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddIDbCommandData, "task.DeleteCommand", task.DeleteCommand);
                }
                if (!task.DeleteOnly)
                {
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Testing save routine...");
                    // A 1×1 bitmap is saved through the same ThumbnailManager.SaveThumbnail the
                    // worker uses; a false result throws, so a task that cannot be saved never
                    // reaches the queue. Thumbnail points to this disposed bitmap until
                    // ResampleImage assigns a new one.
                    using (var tmpBitmap = task.Thumbnail = new Bitmap(1, 1))
                    {
                        if (!ThumbnailManager.SaveThumbnail(task))
                        {
                            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Save routine test failed");
                            throw new Exception("Saving test failed, terminating thumbnail generation.");
                        }
                    }
                    Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage, "Save routine test passed");
                    if (task.CurrentConfig is DatabaseAdHocConfig)
                    {
                        // A fresh save command replaces the one used by the test save.
                        task.SaveCommand = ((DatabaseAdHocConfig)task.CurrentConfig).CurrentDriver.UpdateThumbnail(task.ReportInfo.FullName, task.InitiatorTenantId);
                        Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddIDbCommandData, "task.SaveCommand (restored)", task.SaveCommand);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("e", ex);
                string tmpStr;
                AdHocSettings.ThumbnailMakeTasks.TryRemove(task.TaskId, out tmpStr);
                return;
            }
            // The task is enqueued before the worker is resumed, so a worker woken by the
            // interrupt finds it in the queue.
            Queue.Enqueue(task);
            ResumeTasksProcessing();
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "PutTaskToQueue");
        }
        /// <summary>
        /// Builds the registry key as "IZRSID###" + FullName + "###" + tenant + "###" + True or
        /// False. Global reports use "_global_" as the tenant, so users of any tenant share one key
        /// for them.
        /// </summary>
        private static string GenerateReportSnapshotId(ReportInfo reportInfo, string currentUserTenantId, bool deleteOnly)
        {
            if (Utility.IsGlobalReportInfo(currentUserTenantId, reportInfo.TenantID)) currentUserTenantId = "_global_";
            return "IZRSID###" + reportInfo.FullName + "###" + currentUserTenantId + "###" + deleteOnly;
        }
        private static string RegisterTaskForThumbnail(ReportInfo reportInfo, string currentUserTenantId, bool deleteOnly)
        {
            var reportSnapshotId = GenerateReportSnapshotId(reportInfo, currentUserTenantId, deleteOnly);
            // TryAdd fails when the key already exists, so a repeat request while one is pending
            // returns null and is dropped. Create and delete requests differ in the last key part,
            // so one of each can be pending.
            if (!AdHocSettings.ThumbnailMakeTasks.TryAdd(reportSnapshotId, "processing")) return null;
            return reportSnapshotId;
        }
        /// <summary>
        /// Queues a render-and-save task for a report. Nothing is queued when thumbnails are
        /// disabled or the same request is already registered.
        /// </summary>
        internal static void CreateThumbnail(string html, int thumbnailWidth, int thumbnailHeight, ReportInfo reportInfo, string assumedListReportsCacheKey)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMaker", "CreateThumbnail");

            if (!AdHocSettings.GenerateThumbnails)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "CreateThumbnail", LogCommand.AddSimpleMessage, "Feature disabled");
                return;
            }
            // The initiating tenant is read here on the caller's thread and carried in the task
            // for key building and the database commands.
            var initiatorTenantId = AdHocSettings.CurrentUserTenantId;
            var reportSnapshotId = RegisterTaskForThumbnail(reportInfo, initiatorTenantId, false);
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddStringValue, "reportSnapshotId", reportSnapshotId);
            if (string.IsNullOrEmpty(reportSnapshotId))
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "CreateThumbnail");
                return;
            }
            var saveFileName = Utility.GetReportAuxiliaryFilePath(AdHocSettings.ReportsPath, reportInfo.Category, reportInfo.Name, reportInfo.TenantID, "Thumbnails", "png", !(AdHocSettings.AdHocConfig is DatabaseAdHocConfig));
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddStringValue, "saveFileName", saveFileName);
            PutTaskToQueue(new ThumbnailMakeTask(html, thumbnailWidth, thumbnailHeight, reportInfo, initiatorTenantId,
                reportSnapshotId, AdHocSettings.AdHocConfig, saveFileName, assumedListReportsCacheKey, AdHocSettings.EvoAzureServiceConfig));
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "CreateThumbnail");
        }
        /// <summary>
        /// Queues a delete-only task with empty HTML and zero size. It skips the save test in
        /// PutTaskToQueue and rendering in the worker, and ends in
        /// ThumbnailManager.DeleteThumbnail.
        /// </summary>
        internal static void DeleteThumbnail(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMaker", "DeleteThumbnail");

            if (!AdHocSettings.GenerateThumbnails)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "DeleteThumbnail", LogCommand.AddSimpleMessage, "Feature disabled");
                return;
            }
            var initiatorTenantId = AdHocSettings.CurrentUserTenantId;
            var reportSnapshotId = RegisterTaskForThumbnail(reportInfo, initiatorTenantId, true);
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddStringValue, "reportSnapshotId", reportSnapshotId);
            if (string.IsNullOrEmpty(reportSnapshotId))
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "DeleteThumbnail");
                return;
            }
            var saveFileName = Utility.GetReportAuxiliaryFilePath(AdHocSettings.ReportsPath, reportInfo.Category, reportInfo.Name, reportInfo.TenantID, "Thumbnails", "png", !(AdHocSettings.AdHocConfig is DatabaseAdHocConfig));
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddStringValue, "saveFileName", saveFileName);
            PutTaskToQueue(new ThumbnailMakeTask("", 0, 0, reportInfo, initiatorTenantId,
                reportSnapshotId, AdHocSettings.AdHocConfig, saveFileName, "", AdHocSettings.EvoAzureServiceConfig)
            { DeleteOnly = true });
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "DeleteThumbnail");
        }
        /// <summary>
        /// Checks only the create key (deleteOnly false), so a pending delete does not count. The
        /// key stays registered until the worker finishes the task or PutTaskToQueue rejects it.
        /// </summary>
        internal static bool IsThumbnailGenerationInProgress(ReportInfo reportInfo, string currentUserTenantId)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMaker", "IsThumbnailGenerationInProgress");
            var reportSnapshotId = GenerateReportSnapshotId(reportInfo, currentUserTenantId, false);
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddStringValue, "reportSnapshotId", reportSnapshotId);
            var result = AdHocSettings.ThumbnailMakeTasks.ContainsKey(reportSnapshotId);
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMaker", "IsThumbnailGenerationInProgress", LogCommand.AddVariableBaseDesc, "result", result, true);
            return result;
        }
    }
}
