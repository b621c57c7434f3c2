/*
 * Polls the PLM server for pending ConversionTask items on a timer and drives each one through its
 * lifecycle: InProgress, then optional remote conversion plus event handlers, then Succeeded or
 * Error. ConversionTaskProcessingCycle owns the timer and the run lock, and builds every AML query
 * and edit. ConversionServerClient performs the SOAP call to the conversion server and turns its
 * reply into FileConversionResult objects. Those results are attached to the task's final edit as
 * ConversionTaskResult relationships, so the status and the results are stored in a single
 * request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Exceptions;
using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Settings;
using Aras.IOM;

namespace Aras.ConversionFramework.Processing
{
    /// <summary>
    /// Takes the pending conversion tasks of one rule from the PLM server, every Interval ms once
    /// started; has each converted by the conversion server its rule's converter type names (when the
    /// rule has one), then runs its OnConvert and OnAfterConvert event handlers; the task ends Succeeded
    /// with a ConversionTaskResult per converted file, or Error with the message.
    /// </summary>
    public class ConversionTaskProcessingCycle
    {
        /// <summary>
        /// _runLock lets only one run process tasks at a time. _timerLock guards only the _timer
        /// field, so Start, Stop and IsStopped never wait behind a run.
        /// </summary>
        private readonly object _runLock = new object();
        private readonly object _timerLock = new object();
        private Timer _timer;

        public ConversionTaskProcessingCycle(HttpServerConnection serverConnection, IConversionSettings conversionSettings, IProcessingCycleSettings processingCycleConfig)
        {
            if (serverConnection == null)
                throw new ArgumentNullException("serverConnection");
            if (processingCycleConfig == null)
                throw new ArgumentNullException("processingCycleConfig");
            ServerConnection = serverConnection;
            ConversionSettings = conversionSettings;
            ProcessingCycleConfig = processingCycleConfig;
        }

        public HttpServerConnection ServerConnection { get; private set; }

        public IConversionSettings ConversionSettings { get; private set; }

        public IProcessingCycleSettings ProcessingCycleConfig { get; private set; }

        public bool IsStopped
        {
            get { lock (_timerLock) return _timer == null; }
        }

        public void Start()
        {
            lock (_timerLock)
            {
                if (_timer == null)
                    _timer = new Timer(OnTimer, null, 0, ProcessingCycleConfig.Interval);
            }
        }

        public void Stop()
        {
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void OnTimer(object state)
        {
            // Timer callbacks can overlap when a run lasts longer than Interval. A tick that finds
            // a run in progress returns at once instead of queueing behind it.
            if (!Monitor.TryEnter(_runLock))
                return;
            try
            {
                RunOnce();
            }
            catch (Exception ex)
            {
                // Exceptions are only traced here, because one escaping a thread-pool timer
                // callback would end the process.
                Trace.WriteLine(ex.ToString(), "ConversionTaskProcessingCycle");
            }
            finally
            {
                Monitor.Exit(_runLock);
            }
        }

        /// <summary>Processes up to MaxBatch pending tasks; returns how many were taken.</summary>
        public int RunOnce()
        {
            // The Monitor is re-entrant, so a timer tick that already holds the lock gets through.
            // A direct call from elsewhere waits until the current run finishes.
            lock (_runLock)
            {
                Item tasks = GetPendingTasks();
                if (tasks.isError())
                {
                    // Fault code 0: no items found.
                    if (tasks.getErrorCode() == "0")
                        return 0;
                    throw new ConversionException(tasks.getErrorString());
                }
                int count = tasks.getItemCount();
                // Tasks are processed in the query's created_on order. An exception from Process
                // stops the rest of the batch, and those tasks stay Pending for a later run.
                for (int i = 0; i < count; i++)
                    Process(new ConversionTask { Item = tasks.getItemByIndex(i) });
                return count;
            }
        }

        private Item GetPendingTasks()
        {
            Innovator innovator = new Innovator(ServerConnection);
            Item query = innovator.newItem("ConversionTask", "get");
            // maxRecords is at least 1. For example, MaxBatch 0 gives "1" and MaxBatch 5 gives
            // "5".
            query.setAttribute("maxRecords", Math.Max(ProcessingCycleConfig.MaxBatch, 1).ToString(CultureInfo.InvariantCulture));
            query.setAttribute("orderBy", "created_on");
            query.setProperty("status", ConversionTaskStatusType.Pending.ToString());
            // The ConversionRule sub-query filters tasks by their rule's name. With no name it has
            // no criteria, so it matches tasks of any rule.
            Item rule = innovator.newItem("ConversionRule", "get");
            if (!string.IsNullOrEmpty(ProcessingCycleConfig.ConversionRuleName))
                rule.setProperty("name", ProcessingCycleConfig.ConversionRuleName);
            query.setPropertyItem("rule_id", rule);
            // The event handler relationships are fetched together with the tasks, so
            // RunEventHandlers can read them from the task item without another query.
            query.addRelationship(innovator.newItem("ConversionTaskEventHandler", "get"));
            return query.apply();
        }

        private void Process(ConversionTask task)
        {
            Innovator innovator = new Innovator(ServerConnection);
            // This update runs outside the try block. If marking the task InProgress fails, the
            // exception leaves Process and the task's status is left unchanged.
            Item update = NewUpdate(innovator, task, ConversionTaskStatusType.InProgress, null);
            CheckResult(update.apply());
            try
            {
                // The final edit is built before the conversion. Its empty error_message clears
                // any earlier message, and the conversion results are added to it as
                // relationships.
                update = NewUpdate(innovator, task, ConversionTaskStatusType.Succeeded, string.Empty);
                // Testing the raw property avoids loading the ConverterType when the rule has
                // none; in that case only the event handlers run.
                if (!string.IsNullOrEmpty(task.Rule.Item.getProperty("converter_type")))
                {
                    ConverterType converterType = task.Rule.ConverterType;
                    // The whole task item, including its fetched handler relationships, is sent to
                    // the conversion server as AML text.
                    IList<FileConversionResult> results = ConversionServerClient.Convert(converterType.ConversionServerUrl, task.Item.node.OuterXml,
                        ProcessingCycleConfig.DB, ProcessingCycleConfig.User, ProcessingCycleConfig.Password);
                    foreach (FileConversionResult result in results)
                    {
                        Item resultItem = innovator.newItem("ConversionTaskResult", "add");
                        resultItem.setProperty("file_id", result.VaultFileId);
                        resultItem.setProperty("status", result.Status);
                        update.addRelationship(resultItem);
                    }
                }
                RunEventHandlers(innovator, task, ConversionTaskEventType.OnConvert);
                RunEventHandlers(innovator, task, ConversionTaskEventType.OnAfterConvert);
                CheckResult(update.apply());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "ConversionTaskProcessingCycle");
                // Any failure in conversion, handlers or the final edit ends here. The collected
                // results are discarded with the unapplied edit, and only the Error status and
                // message are stored. If that edit fails too, the exception propagates to RunOnce.
                CheckResult(NewUpdate(innovator, task, ConversionTaskStatusType.Error, ex.Message).apply());
            }
        }

        /// <summary>
        /// Runs the task's handlers of the event as the server methods their user data names, and stores
        /// each handler's status (Succeed or Failed); a failed handler's message is thrown.
        /// </summary>
        private static void RunEventHandlers(Innovator innovator, ConversionTask task, ConversionTaskEventType eventType)
        {
            foreach (ConversionTaskEventHandler handler in task.ConversionTaskEventHandlers)
            {
                if (handler.EventType != eventType)
                    continue;
                // The task item is applied with the handler's user data as the action.
                Item result = task.Item.apply(handler.UserData);
                Item status = innovator.newItem("ConversionTaskEventHandler", "edit");
                status.setID(handler.Item.getID());
                // The handler's status is stored before its result is checked, so a Failed handler
                // is recorded even though the task then fails. The exception also skips the
                // remaining handlers, including every OnAfterConvert handler when an OnConvert
                // handler fails.
                status.setProperty("status", (result.isError() ? ConversionTaskHandlerStatusType.Failed : ConversionTaskHandlerStatusType.Succeed).ToString());
                CheckResult(status.apply());
                CheckResult(result);
            }
        }

        private static Item NewUpdate(Innovator innovator, ConversionTask task, ConversionTaskStatusType status, string errorMessage)
        {
            Item update = innovator.newItem("ConversionTask", "edit");
            update.setID(task.ID);
            update.setProperty("status", ConversionTask.StatusName(status));
            // A null message leaves error_message untouched, as in the InProgress edit; an empty
            // string clears it.
            if (errorMessage != null)
                update.setProperty("error_message", errorMessage);
            return update;
        }

        private static void CheckResult(Item result)
        {
            if (result.isError())
                throw new ConversionException(result.getErrorString());
        }
    }

    /// <summary>
    /// Calls the conversion server's SOAP method Convert(taskAML), with the database and user the
    /// server logs in to the PLM server as in the DB, AUTHUSER and AUTHPASSWORD headers.
    /// </summary>
    internal static class ConversionServerClient
    {
        private const string ServiceNamespace = "http://www.aras.example/Conversion";

        internal static IList<FileConversionResult> Convert(Uri serviceUrl, string taskAml, string database, string user, string password)
        {
            // With XmlResolver set to null, the documents resolve no external DTDs or entities.
            XmlDocument envelope = new XmlDocument { XmlResolver = null };
            envelope.LoadXml("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><Convert xmlns=\""
                + ServiceNamespace + "\"><taskAML/></Convert></soap:Body></soap:Envelope>");
            // Setting InnerText escapes the task AML, so it travels as a string parameter rather
            // than as nested XML.
            envelope.SelectSingleNode("//*[local-name()='taskAML']").InnerText = taskAml;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUrl);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"" + ServiceNamespace + "/Convert\"";
            request.Headers["DB"] = database;
            request.Headers["AUTHUSER"] = user;
            request.Headers["AUTHPASSWORD"] = password;
            using (Stream stream = request.GetRequestStream())
                envelope.Save(stream);

            XmlDocument response = new XmlDocument { XmlResolver = null };
            try
            {
                using (WebResponse webResponse = request.GetResponse())
                using (Stream stream = webResponse.GetResponseStream())
                    response.Load(stream);
            }
            catch (WebException ex)
            {
                // With no response, for example on a connection failure, there is no body to read
                // and the exception is rethrown as is.
                if (ex.Response == null)
                    throw;
                // A SOAP fault arrives with an HTTP error status, so the error body is loaded to
                // read its faultstring. A body that is not XML rethrows the original WebException
                // instead.
                using (Stream stream = ex.Response.GetResponseStream())
                {
                    try
                    {
                        response.Load(stream);
                    }
                    catch (XmlException)
                    {
                        throw ex;
                    }
                }
            }

            // local-name() matches the Fault element whatever its namespace prefix; faultstring
            // itself is unqualified.
            XmlNode fault = response.SelectSingleNode("//*[local-name()='Fault']/faultstring");
            if (fault != null)
                throw new ConversionException(fault.InnerText);
            List<FileConversionResult> results = new List<FileConversionResult>();
            // Each FileConversionResult element under ConvertResult becomes one result, matched by
            // local name so response namespaces do not matter. No matching elements gives an empty
            // list.
            foreach (XmlElement result in response.SelectNodes("//*[local-name()='ConvertResult']/*[local-name()='FileConversionResult']"))
            {
                results.Add(new FileConversionResult(ChildText(result, "VaultFileId"), ChildText(result, "Status")));
            }
            return results;
        }

        private static string ChildText(XmlElement element, string name)
        {
            // A missing child element gives null rather than an exception.
            XmlNode child = element.SelectSingleNode("*[local-name()='" + name + "']");
            return child == null ? null : child.InnerText;
        }
    }
}
