/*
 * Turns a report set into a mail message for a scheduled delivery. GenerateMessage looks up the
 * output generator by OutputTypeKey and runs it once. It then puts the produced bytes into the
 * body, an attachment, or both, according to OutputType and IncludeBody. SchedulerOutputCollection
 * keeps the outputs by key, with keys compared case-insensitively.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Mail;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    /// <summary>
    /// A scheduler output: the report set is exported through the output generator registered in
    /// AdHocSettings.OutputTypes under the format's name and sent as a mail message.
    /// </summary>
    [Serializable]
    public class SchedulerOutput : ISchedulerOutput
    {
        /// <summary>
        /// Apart from XLS, each member's name is used unchanged as the generator key, so a new
        /// member needs a generator registered under the same name.
        /// </summary>
        public enum SchedulerOutputFormat
        {
            HTML,
            CSV,
            PDF,
            XLS,
            DOC,
            XML,
            JSON
        }

        public enum SchedulerOutputType
        {
            Attachment,
            Body
        }

        public SchedulerOutputFormat Format { get; set; }
        public SchedulerOutputType OutputType { get; set; }
        /// <summary>
        /// With an attachment, the exported content is also written into the message body.
        /// </summary>
        public bool IncludeBody { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }

        public SchedulerOutput(SchedulerOutputFormat format, SchedulerOutputType outputType, bool includeBody)
        {
            Format = format;
            OutputType = outputType;
            IncludeBody = includeBody;
            // Name starts as the format's name, such as "PDF", and Visible starts as true.
            Name = format.ToString();
            Visible = true;
        }

        /// <summary>
        /// The key of the output generator in AdHocSettings.OutputTypes.
        /// </summary>
        internal string OutputTypeKey
        {
            // XLS maps to "XLS(MIME)", the same key ReportSetOutput uses for "XLS"; every other
            // format uses its own name, so PDF looks up "PDF".
            get { return Format == SchedulerOutputFormat.XLS ? "XLS(MIME)" : Format.ToString(); }
        }

        public MailMessage GenerateMessage(ReportSet reportSet, bool isDashboard)
        {
            ReportOutputGenerator generator = AdHocSettings.OutputTypes[OutputTypeKey];
            if (generator == null)
                throw new Exception("No output generator for " + OutputTypeKey);
            IContentGenerator content = generator.GenerateOutput(reportSet);
            MailMessage message = new MailMessage();
            message.Subject = reportSet.ReportName;
            message.Body = "";
            bool html = Format == SchedulerOutputFormat.HTML;
            // The body is the content decoded as UTF-8 and is marked as HTML only for the HTML
            // format. An Attachment output with IncludeBody carries the content twice, once in the
            // body and once in the attachment.
            if (OutputType == SchedulerOutputType.Body || IncludeBody)
            {
                message.Body = System.Text.Encoding.UTF8.GetString(content.Content);
                message.IsBodyHtml = html;
            }
            if (OutputType == SchedulerOutputType.Attachment)
            {
                // The generator's own file name wins; otherwise one is built from the report name.
                // An empty content type becomes application/octet-stream.
                string fileName = content.OutputFileName;
                if (string.IsNullOrEmpty(fileName))
                    fileName = generator.GetOutputFileName(reportSet.ReportName);
                message.Attachments.Add(new Attachment(new MemoryStream(content.Content), fileName,
                    string.IsNullOrEmpty(content.Type) ? "application/octet-stream" : content.Type));
            }
            return message;
        }
    }

    /// <summary>
    /// Scheduler outputs by key (case-insensitive, as the output types are).
    /// </summary>
    [Serializable]
    public class SchedulerOutputCollection : NameObjectCollectionBase
    {
        /// <summary>
        /// With this comparer, "pdf" and "PDF" are the same key.
        /// </summary>
        public SchedulerOutputCollection() : base(StringComparer.InvariantCultureIgnoreCase) { }

        /// <summary>
        /// NameObjectCollectionBase implements ISerializable, so deserialization calls this
        /// constructor.
        /// </summary>
        protected SchedulerOutputCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public ISchedulerOutput this[string key]
        {
            get { return (ISchedulerOutput)BaseGet(key); }
            // BaseSet replaces the value of the first entry with the key, or adds an entry when
            // there is none.
            set { BaseSet(key, value); }
        }

        public string[] AllKeys
        {
            get { return BaseGetAllKeys(); }
        }

        public void Add(string key, ISchedulerOutput output)
        {
            // BaseAdd does not reject a key that already exists: a second entry is added, and the
            // indexer still returns the first one.
            BaseAdd(key, output);
        }

        public void Remove(string key)
        {
            // Removes every entry with the key; an absent key changes nothing.
            BaseRemove(key);
        }
    }
}
