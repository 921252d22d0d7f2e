/*
 * One log entry as a caller hands it to XmlLogger.Write(LogEntry) and WriteError, and its
 * conversion into a logentry element under an application node.
 */
using CentralError;
using System;

namespace ErrorSystem
{
    /// <summary>
    ///   The fields of one log entry.
    ///   </summary>
    public class LogEntry
    {
        private string _title;
        private DateTime _utcTimeStamp;
        private string _id;
        private string _type;
        private string _module;
        private string _method;
        private string _message;

        /// <summary>
        ///   Gets or sets Title
        ///   </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        ///   Gets or sets UtcTimeStamp
        ///   </summary>
        public DateTime UtcTimeStamp
        {
            get { return _utcTimeStamp; }
            set { _utcTimeStamp = value; }
        }

        /// <summary>
        ///   Gets or sets Id
        ///   </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        ///   Gets or sets Type
        ///   </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        ///   Gets or sets Module
        ///   </summary>
        public string Module
        {
            get { return _module; }
            set { _module = value; }
        }

        /// <summary>
        ///   Gets or sets Method
        ///   </summary>
        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        ///   Gets or sets Message
        ///   </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        ///   Appends this entry as one logentry element under the application node.
        ///   </summary>
        /// <param name="appNode">the application node</param>
        public void ToXmlEntry(ref appType appNode)
        {
            logentryType logEntry = appNode.logentry.Append();

            logEntry.title.Append().Value = Title;

            logEntry.utcTstamp.Append().Value = UtcTimeStamp.ToString();

            logEntry.id.Append().Value = Id;

            logEntry.type2.Append().Value = Type;

            logEntry.module.Append().Value = Module;

            logEntry.method.Append().Value = Method;

            logEntry.message.Append().Value = Message;
        }
    }
}
