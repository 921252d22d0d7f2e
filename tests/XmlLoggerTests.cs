/*
 * Tests for ErrorSystem.XmlLogger that run it against real XML files and read the results back
 * with LINQ to XML. Each test creates loggers on a file in its own temporary folder, writes
 * through Write, WriteError or Enabled, and then checks which logentry elements exist, in what
 * order and with what values. The last test routes the event log into the same folder to see how a
 * failing write is reported.
 */
using ErrorSystem;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class XmlLoggerTests : IDisposable
{
    /// <summary>
    /// A fresh GUID-named folder per test instance keeps tests from sharing log files or event log
    /// entries.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "xmllogger-" + Guid.NewGuid().ToString("N"));

    public XmlLoggerTests()
    {
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        // Recursive delete removes the log files and the event log folder together.
        Directory.Delete(_dir, true);
    }

    private string LogPath(string name = "log.xml")
    {
        return Path.Combine(_dir, name);
    }

    private static XElement[] Entries(string file)
    {
        // Descendants collects entries from every client and app in document order, so order
        // assertions cover the whole file.
        return XDocument.Load(file).Descendants("logentry").ToArray();
    }

    /// <summary>
    /// Current UTC time cut down to whole seconds, e.g. 04:05:06.700 becomes 04:05:06, because the
    /// parsed stamp carries no fraction of a second; without the cut, InRange could fail.
    /// </summary>
    private static DateTime Now()
    {
        DateTime now = DateTime.UtcNow;
        return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond);
    }

    private static LogEntry Sample()
    {
        // A fixed timestamp lets WriteLogEntry compare against a known string and lets WriteError
        // show that the stamp is replaced.
        return new LogEntry { Title = "T", Id = "7", Type = "Error", Module = "Mod", Method = "Run", Message = "boom", UtcTimeStamp = new DateTime(2001, 2, 3, 4, 5, 6) };
    }

    [Fact]
    public void Constructor_WritesSkeletonForMissingFile_AndKeepsExistingFile()
    {
        string file = LogPath();

        XmlLogger logger = new XmlLogger("ACME", "Billing", file);

        XElement client = XDocument.Load(file).Root.Element("client");
        Assert.Equal("cerror", client.Parent.Name.LocalName);
        Assert.Equal("ACME", (string)client.Attribute("ID"));
        Assert.Equal("Billing", (string)client.Element("app").Attribute("ID"));
        Assert.Equal("Billing", logger.AppNode.ID.Value);

        string other = LogPath("other.xml");
        File.WriteAllText(other, "<cerror><client ID=\"X\" /></cerror>");
        // The file already exists, so the assertion below requires it to be left byte for byte as
        // it was, even though it has no Billing app.
        new XmlLogger("ACME", "Billing", other);
        Assert.Equal("<cerror><client ID=\"X\" /></cerror>", File.ReadAllText(other));
    }

    [Fact]
    public void WriteString_AppendsTimedEntries_AcrossLoggersInOrder()
    {
        string file = LogPath();
        DateTime before = Now();

        XmlLogger first = new XmlLogger("ACME", "Billing", file);
        first.Write("one");
        first.Write("two");
        // A second logger on the same file must append after the first one's entries rather than
        // overwrite them.
        new XmlLogger("ACME", "Billing", file).Write("three");

        XElement[] entries = Entries(file);
        Assert.Equal(new[] { "one", "two", "three" }, entries.Select(e => (string)e.Element("message")));
        Assert.Equal(new[] { "title", "utcTstamp", "id", "type", "module", "method", "message" }, entries[0].Elements().Select(e => e.Name.LocalName));
        DateTime stamp = DateTime.Parse((string)entries[0].Element("utcTstamp"));
        Assert.InRange(stamp, before, DateTime.UtcNow);
    }

    [Fact]
    public void Write_GoesUnderTheMatchingClientAndApplication()
    {
        string file = LogPath();
        File.WriteAllText(file, "<cerror><client ID=\"Other\"><app ID=\"Billing\" /></client><client ID=\"ACME\"><app ID=\"Shop\" /><app ID=\"Billing\" /></client></cerror>");

        new XmlLogger("ACME", "Billing", file).Write("here");
        new XmlLogger("ACME", "Pay", file).Write("new app");
        new XmlLogger("New", "Billing", file).Write("new client");
        new XmlLogger("ACME", "Pay", file).Write("again");

        XElement[] entries = Entries(file);
        // Expected order follows the document: the new Pay app is added under ACME after Billing,
        // reused for "again", and the new client comes last.
        Assert.Equal(new[] { "ACME/Billing", "ACME/Pay", "ACME/Pay", "New/Billing" }, entries.Select(e => e.Parent.Parent.Attribute("ID").Value + "/" + e.Parent.Attribute("ID").Value));
        // Three clients (Other, ACME, New) shows that no duplicate ACME client is added.
        Assert.Equal(3, XDocument.Load(file).Root.Elements("client").Count());
    }

    [Fact]
    public void WriteLogEntry_WritesEveryField()
    {
        string file = LogPath();

        new XmlLogger("ACME", "Billing", file).Write(Sample());

        XElement entry = Entries(file).Single();
        Assert.Equal(new[] { "T", new DateTime(2001, 2, 3, 4, 5, 6).ToString(), "7", "Error", "Mod", "Run", "boom" }, entry.Elements().Select(e => e.Value));
        Assert.Equal(new[] { "title", "utcTstamp", "id", "type", "module", "method", "message" }, entry.Elements().Select(e => e.Name.LocalName));
    }

    [Fact]
    public void WriteError_StampsTheCurrentUtcTime()
    {
        string file = LogPath();
        DateTime before = Now();

        new XmlLogger("ACME", "Billing", file).WriteError(Sample());

        XElement entry = Entries(file).Single();
        Assert.Equal("boom", (string)entry.Element("message"));
        Assert.InRange(DateTime.Parse((string)entry.Element("utcTstamp")), before, DateTime.UtcNow);
    }

    [Fact]
    public void Disabled_IgnoresWrites_ButWriteErrorStillWrites()
    {
        string file = LogPath();
        XmlLogger logger = new XmlLogger("ACME", "Billing", file);
        logger.Enabled = false;
        string skeleton = File.ReadAllText(file);

        logger.Write("ignored");
        logger.Write(Sample());
        // Both Write overloads leave the file unchanged while logging is off.
        Assert.Equal(skeleton, File.ReadAllText(file));

        logger.WriteError(Sample());
        Assert.Equal("boom", (string)Entries(file).Single().Element("message"));
        Assert.False(logger.Enabled);
    }

    [Fact]
    public void Failure_GoesToTheApplicationEventLog_NotToTheCaller()
    {
        // Points the Mono event log at a folder under the test directory, so only this test's
        // events are read back.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_dir, "events"));
        string file = LogPath();
        XmlLogger logger = new XmlLogger("ACME", "Billing", file);

        // A null entry makes the write fail; the test requires no exception, one Information event
        // with ID 101 naming Write, and no log entry.
        logger.Write((LogEntry)null);

        using (EventLog log = new EventLog("Application"))
        {
            EventLogEntry entry = log.Entries.Cast<EventLogEntry>().Single();
            Assert.Equal(EventLogEntryType.Information, entry.EntryType);
            Assert.Equal(101, entry.InstanceId);
            Assert.Contains("Write", entry.Message);
        }
        Assert.Empty(Entries(file));
    }
}
