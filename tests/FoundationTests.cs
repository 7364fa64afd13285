/*
 * Tests the foundation API's status publishing, instrument exceptions, unit conversions, event log
 * writes and manual-reset waits with xUnit. Each test session owns its own recording status
 * system, so a test reads what Publish enqueued from that session's list rather than from a shared
 * queue. The custom message test registers a resource manager that knows one format string. The
 * event log test reads back the file named by an environment variable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.UnitConversions;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    /// <summary>A status system that keeps what reaches it.</summary>
    class RecordingStatusSystem : StatusSystem
    {
        /// <summary>
        /// Enqueue adds under a lock on this list so concurrent publishers cannot corrupt it, and
        /// tests index it in publish order.
        /// </summary>
        public readonly List<StatusQueueItem> Items = new List<StatusQueueItem>();
        /// <summary>
        /// Session bookkeeping is ignored; only enqueued items are recorded.
        /// </summary>
        internal override void InternalAddSessionId(SessionId sessionId) { }
        internal override void InternalRemoveSessionId(SessionId sessionId) { }
        internal override void Enqueue(StatusQueueItem item, SessionId sessionId) { lock (Items) { Items.Add(item); } }
    }

    /// <summary>A session that publishes to a recording status system of its own.</summary>
    class TestSession : SessionId.Concrete
    {
        public readonly RecordingStatusSystem Status;
        public TestSession(SessionType type) : this(type, new RecordingStatusSystem()) { }
        /// <summary>
        /// The public constructor passes a fresh recording system through this one, so the base
        /// class and the Status field hold the same instance.
        /// </summary>
        TestSession(SessionType type, RecordingStatusSystem status) : base("test", type, status) { Status = status; }
    }

    public class FoundationTests
    {
        enum TestMessage { TooHot }

        class TestMessages : ResourceManager
        {
            public override string GetString(string name, CultureInfo culture)
            {
                // Any name other than TooHot yields null, so lookups of other keys find no
                // message.
                return name == "TooHot" ? "{0} degrees is too hot" : null;
            }
        }

        [Fact]
        public void PublishedStatusReachesTheSessionsStatusSystem()
        {
            TestSession session = new TestSession(SessionType.Internal);
            RecordingStatusSystem statusSystem = session.Status;

            session.Publish(StatusSeverity.Error, ScpiStatusNumber.UndefinedHeader);
            session.Publish(StatusSeverity.Information, ScpiStatusNumber.OperationComplete);

            // Index 0 is the error published first and index 1 the completion.
            StatusQueueItem header = statusSystem.Items[0];
            // -113 is the SCPI number of Undefined header, so the standard message lookup must
            // give that text.
            Assert.Equal(-113, Convert.ToInt32(header.StatusNumber));
            Assert.Equal("Undefined header", header.GetStandardStatusMessage(CultureInfo.InvariantCulture));
            Assert.Same(session, header.SessionId);
            // The -1xx header error falls in the command error class, while the completion has a
            // category of its own.
            Assert.Equal(InstrumentErrorCategory.CommandError, StatusSystem.CategorizeStatus(header.StatusId));
            Assert.Equal(InstrumentErrorCategory.OperationComplete, StatusSystem.CategorizeStatus(statusSystem.Items[1].StatusId));
        }

        [Fact]
        public void PublishRefusesAGlobalStatusForOneSession()
        {
            SessionId session = new TestSession(SessionType.Internal);
            // PowerOn concerns the whole instrument, so publishing it to one session is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => session.Publish(StatusSeverity.Information, ScpiStatusNumber.PowerOn));
        }

        [Fact]
        public void FatalConstraintSessionThrowsWhatIsPublished()
        {
            // The fatal-constraint session turns a publish into a thrown InstrumentException
            // carrying the number, -222 for DataOutOfRange, while the discard session takes the
            // same publish without throwing.
            InstrumentException e = Assert.ThrowsAny<InstrumentException>(
                () => SessionId.FatalConstraintSessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.DataOutOfRange));
            Assert.Equal(-222, e.StatusNumber);
            SessionId.DiscardSessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.DataOutOfRange);
        }

        [Fact]
        public void InstrumentExceptionCarriesItsStatusAndCustomMessage()
        {
            // The catalog lets InstrumentException find the custom text by the enum member's name
            // and format it with the extra argument: TooHot with 90 gives "90 degrees is too hot".
            StatusSystem.RegisterMessageCatalog(typeof(TestMessage), new TestMessages());
            InstrumentException e = new InstrumentException(ScpiStatusNumber.HardwareError, TestMessage.TooHot, 90);

            Assert.Equal(-240, e.StatusNumber);
            Assert.Equal(StatusSeverity.Error, e.Severity);
            Assert.Equal("90 degrees is too hot", e.GetCustomStatusMessage(CultureInfo.InvariantCulture));
            // Without a message key there is no custom message, so the result is null.
            Assert.Null(new InstrumentException(ScpiStatusNumber.HardwareError).GetCustomStatusMessage(CultureInfo.InvariantCulture));
        }

        [Fact]
        public void UnitConversionsGiveTheRightNumbers()
        {
            // Worked values: 30 dBm is 1 W, because 10^((30 − 30) / 10) = 1, and 0 °C is 273.15 K.
            // The Fahrenheit round trip is checked to 9 decimal places instead of 12, because two
            // conversions add rounding.
            Assert.Equal(1.0, ConvertAmplitudeAndPower.DbmToWatt(30), 12);
            Assert.Equal(30.0, ConvertAmplitudeAndPower.WattToDbm(1), 12);
            Assert.Equal(Math.PI, ConvertAngle.DegreeToRadian(180), 12);
            Assert.Equal(90.0, ConvertAngle.RadianToDegree(Math.PI / 2), 12);
            Assert.Equal(273.15, ConvertTemperature.CelsiusToKelvin(0), 12);
            Assert.Equal(212.0, ConvertTemperature.KelvinToFahrenheit(ConvertTemperature.FahrenheitToKelvin(212)), 9);
        }

        [Fact]
        public void EventLogEntryLandsInTheEventLogAndUndefinedIdsAreRefused()
        {
            // The test fails at once if the variable naming the log file is missing.
            string log = Environment.GetEnvironmentVariable("CDF_EVENT_LOG");
            Assert.False(string.IsNullOrEmpty(log), "the test command names the stand-in event log");
            // A GUID makes the message unique, so the search below finds only this run's line even
            // when the file holds earlier entries.
            string message = "foundation test " + Guid.NewGuid();

            EventLogHelper.WriteEntry(message, EventLogEntryType.Warning, EventId.Diagnostic);

            string line = Array.Find(File.ReadAllLines(log), l => l.Contains(message));
            // The line must hold the entry type followed by the id's number, which for this
            // Diagnostic warning is "Warning 4".
            Assert.Contains("Warning 4", line);
            // Raw ids 10 and 7999 are refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => EventLogHelper.WriteEntry("x", EventLogEntryType.Error, 10));
            Assert.Throws<ArgumentOutOfRangeException>(() => EventLogHelper.WriteEntry("x", EventLogEntryType.Error, 7999));
        }

        [Fact]
        public void ManualResetEventWakesOnSetAndTimesOutWithout()
        {
            AgilentManualResetEvent e = new AgilentManualResetEvent(false);
            // The event is unset, so the 50 ms wait times out and returns false.
            Assert.False(AgilentWaitHandle.WaitOne(e, 50));

            // Another thread sets the event after 50 ms, so the unbounded wait returns true once
            // that happens.
            new Thread(() => { Thread.Sleep(50); e.Set(); }).Start();
            Assert.True(e.WaitOne());
            Assert.True(AgilentWaitHandle.WaitOne(e, 0), "a manual-reset event stays set");
            // Only Reset clears the event; a zero-timeout wait then reports false at once.
            e.Reset();
            Assert.False(AgilentWaitHandle.WaitOne(e, 0));
            e.Close();
        }
    }
}
