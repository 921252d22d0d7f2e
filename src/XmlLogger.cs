/*
 * Appends log entries to an XML document grouped by client and application, and sends its own
 * failures to the Application event log. The constructor finds the log path beside the executing
 * assembly and writes a skeleton document if the file is missing. It then loads the file and looks
 * up the application node, which sets ErrorDoc and AppNode, the state every later write shares.
 * Each write appends under AppNode in memory and saves the whole document back to LogFile. A
 * separate resolver loads referenced assemblies from embedded resources.
 */
using CentralError;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

/// <summary>
/// Resolves assembly requests from resources embedded in the executing assembly, caching each
/// loaded assembly under its resource name.
/// </summary>
internal class Module
{
    /// <summary>
    /// Keyed by the full resource name built in OnResolveAssembly, not by the assembly's display
    /// name.
    /// </summary>
    private static Dictionary<string, Assembly> assemblies;

    /// <summary>
    /// Runs when the ErrorSystem assembly loads: creates the cache and registers the resolver.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Initialize()
    {
        assemblies = new Dictionary<string, Assembly>();
        AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
    }

    private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
    {
        var assemblyName = "Vitevic.EmbeddedAssembly." + new AssemblyName(args.Name).Name + ".dll";
        // A cache hit returns the same Assembly instance, because each Assembly.Load of a byte
        // array yields a new, distinct assembly.
        if (assemblies.ContainsKey(assemblyName)) return assemblies[assemblyName];

        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName))
        {
            if (stream != null)
            {
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                var assembly = Assembly.Load(buffer);
                assemblies[assemblyName] = assembly;
                return assembly;
            }
        }
        // Returning null tells the runtime this resolver cannot supply the assembly.
        return null;
    }
}

namespace ErrorSystem
{
    /// <summary>
    ///   Class will create XML logging files for your applications.  This class is a wrapper around the CentralError.CentralError2 class.  The class allows you to maintain a common logging API for all applications and thus saves development time.
    ///   </summary>
    /// <remarks>
    ///    The file is organized by client supplied Id and application supplied id.  This allows each application to write to its own node within the file and thus make the file easier to read.  It will default to the name 'LogFile.xml' for the file name and is saved in the application's runtime directory.
    /// </remarks>
    public class XmlLogger
    {
        private string _appId;
        /// <summary>
        /// Kept as a field so Write(LogEntry) can pass it by ref; null when FindApplication
        /// failed.
        /// </summary>
        private appType _appNode;
        private string _clientId;
        private CentralError.CentralError2 _errorDoc;
        private string _logFile;
        /// <summary>
        /// Logging starts on; while it is off, both Write methods return without writing.
        /// </summary>
        private bool _enabled = true;

        /// <summary>
        ///   Default constructor that accepts a Client Id, Application Id and file name.
        ///   </summary>
        /// <param name="clientId">Client Id</param>
        /// <param name="appId">Application Id</param>
        /// <param name="filename">XML file name</param>
        /// <remarks>
        ///   Class will create XML logging files for your applications.  This class is a wrapper around the CentralError.CentralError2 class.  The class allows you to maintain a common logging API for all applications and thus saves development time.
        ///   </remarks>
        public XmlLogger(string clientId, string appId, string filename = "LogFile.xml")
        {

            // ClientId, AppId and LogFile must be set before CreateBaseXml, which writes all three
            // into the new file.
            ClientId = clientId;

            AppId = appId;

            // If filename is an absolute path, Path.Combine returns it unchanged, so the log can
            // live outside the program directory.
            LogFile = Path.Combine(AssemblyDirectory, filename);

            // An existing file is kept; FindApplication adds a missing client or application node,
            // which the first write saves.
            if (!File.Exists(LogFile))
            {

                Console.WriteLine("File does not exist.  Creating base XML");

                CreateBaseXml();

            }

            // Also loads the file into ErrorDoc, so both shared members depend on this call
            // succeeding.
            AppNode = FindApplication(LogFile, AppId);

        }

        /// <summary>
        ///   Gets or sets AppId
        ///   </summary>
        public string AppId
        {
            get { return _appId; }
            set { _appId = value; }
        }

        /// <summary>
        ///   Gets or sets AppNode
        ///   </summary>
        public appType AppNode
        {
            get { return _appNode; }
            set { _appNode = value; }
        }

        /// <summary>
        ///   Gets or sets ClientId
        ///   </summary>
        public string ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether enabled.
        ///   </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        /// <remarks>
        ///   Turn XML logging on or off.  If set to false, the Write method is ignored.
        ///   </remarks>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        ///   Gets or sets ErrorDoc
        ///   </summary>
        public CentralError.CentralError2 ErrorDoc
        {
            get { return _errorDoc; }
            set { _errorDoc = value; }
        }

        /// <summary>
        ///   Gets or sets LogFile
        ///   </summary>
        public string LogFile
        {
            get { return _logFile; }
            set { _logFile = value; }
        }

        private static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        ///   Write a logging message to the Xml file.
        ///   </summary>
        /// <param name="msg">logging message</param>
        /// <remarks>
        ///   The message forms the basis of the body for the XML file.  All messages will be timestamped using the current UTC time.
        ///   </remarks>
        public void Write(string msg)
        {
            try
            {
                // Returns before anything is appended or saved, so a disabled logger leaves the
                // file untouched.
                if (!Enabled) return;

                // If AppNode is null, this line throws and the failure goes to the event log
                // rather than to the caller.
                logentryType logEntry = AppNode.logentry.Append(); //Needed

                logEntry.title.Append(); //Needed

                // DateTime.ToString uses the current culture, so the timestamp text format varies
                // with machine settings.
                logEntry.utcTstamp.Append().Value = DateTime.UtcNow.ToString(); //Needed

                logEntry.id.Append(); //Needed

                logEntry.type2.Append();

                logEntry.module.Append();

                logEntry.method.Append();

                logEntry.message.Append().Value = msg;

                // The entire document is rewritten on every call, so file cost grows with the
                // number of entries.
                ErrorDoc.SaveToFile(LogFile, true);

            }
            catch (Exception e)
            {

                // Failures are written as Information entries with event id 101 and category 1;
                // nothing is rethrown.
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Application";

                    eventLog.WriteEntry(e.Message + "  " + e.StackTrace, EventLogEntryType.Information, 101, 1);

                }
            }

        }

        /// <summary>
        ///   Write a logging entry to the Xml log
        ///   </summary>
        /// <param name="logEntry">logging entry object</param>
        /// <remarks>
        ///   This method is used with the LogEntry class.
        ///   </remarks>
        public void Write(LogEntry logEntry)
        {
            try
            {
                if (!Enabled) return;

                // These exceptions are caught below and only reach the event log, never the
                // caller.
                if (logEntry == null) throw new ArgumentNullException("LogEntry");

                if (ErrorDoc == null) throw new ArgumentNullException("ErrorDoc");

                if (_appNode == null) throw new ArgumentNullException("_appNode");

                // Passed by ref, so ToXmlEntry can replace the node held in _appNode.
                logEntry.ToXmlEntry(ref _appNode);

                ErrorDoc.SaveToFile(LogFile, true);

            }
            catch (Exception e)
            {

                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Application";

                    eventLog.WriteEntry(e.Message + "  " + e.StackTrace, EventLogEntryType.Information, 101, 1);

                }
            }

        }

        /// <summary>
        ///   Write all the exception information to the log even if logging is currently turned off.
        ///   </summary>
        /// <param name="logEntry">exception information in the form of a LogEntry object</param>
        /// <remarks>
        /// Write all the exception information to the log even if logging is currently turned off.  The exception is placed in an event log so that you will know that there was an error and which entry didn't make it to the log file.
        /// </remarks>
        public void WriteError(LogEntry logEntry)
        {
            try
            {
                // The caller's setting is saved so it can be restored after the forced write.
                bool curr = Enabled;

                Enabled = true;

                // Any timestamp the caller set is overwritten with the current UTC time.
                logEntry.UtcTimeStamp = DateTime.UtcNow;

                Write(logEntry);

                // Reached even when the write fails, because Write(LogEntry) catches its own
                // exceptions.
                Enabled = curr;

            }
            catch (Exception e)
            {
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Application";

                    eventLog.WriteEntry(e.Message + "  " + e.StackTrace, EventLogEntryType.Information, 101, 1);

                }
            }
        }
        private void CreateBaseXml()
        {
            try
            {
                // Builds the skeleton as cerror, then one client with ClientId, then one app with
                // AppId.
                CentralError2 errorDoc = CentralError2.CreateDocument();

                clientType client = errorDoc.cerror.Append().client.Append();

                client.ID.Value = ClientId;

                client.app.Append().ID.Value = AppId;

                // This document is not kept; the constructor reloads the file through
                // FindApplication.
                errorDoc.SaveToFile(LogFile, true);

            }
            catch (Exception e)
            {
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Application";

                    eventLog.WriteEntry(e.Message + "  " + e.StackTrace, EventLogEntryType.Information, 101, 1);

                }
            }
        }

        private appType FindApplication(string filename, string appId)
        {
            try
            {
                // Replaces ErrorDoc with the file's contents, discarding any unsaved in-memory
                // entries.
                ErrorDoc = CentralError2.LoadFromFile(filename);

                cerrorType cError = ErrorDoc.cerror.First;

                // Null until a client with ClientId is found; a missing client is added below.
                clientType client = null;

                foreach (clientType cl in cError.client)
                {
                    // The loop does not stop at a match, so if several clients share ClientId, the
                    // last one wins.
                    if (cl.ID.Value == ClientId)

                        client = cl;

                }

                if (client == null)
                {
                    client = cError.client.Append();

                    client.ID.Value = ClientId;
                }

                foreach (appType app in client.app)
                {
                    // Unlike the client search, the first application with a matching ID is
                    // returned.
                    if (app.ID.Value == appId)

                        return app;

                }

                // No application matched, so it is added in memory; the next write saves it.
                appType newApp = client.app.Append();

                newApp.ID.Value = appId;

                return newApp;
            }
            catch (Exception e)
            {
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Application";

                    eventLog.WriteEntry(e.Message + "  " + e.StackTrace, EventLogEntryType.Information, 101, 1);

                }
            }

            // Null means a load failure; later writes then fail into the event log.
            return null;

        }

    }
}
