/*
 * Exercises the data elements and their UI adapters: range checks and clipping on numeric
 * elements, parsing and formatting through NumericUIAdapter, EnumUIAdapter and
 * NondecimalUIAdapter, stepping, and CommandUIAction transactions that set parameters, call a
 * device delegate and hand back responses. The Reader, Read and Write helpers drive each adapter
 * as a client would. Text is read into a Hashtable keyed by the adapter's DataElement, and values
 * are written through a BinaryWriter and decoded back as ASCII. Errors surface as
 * InstrumentException on SCPI sessions and as status queue items on GUI sessions, and the tests
 * check the status number in each case.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    public class DataElementTests
    {
        /// <summary>
        /// Wraps a session so that StatusDataStructure can be handed a different object from the
        /// one it is later asked about; StatusDataIsRemovedUnderTheBaseSessionItWasAddedUnder
        /// relies on this.
        /// </summary>
        class DecoratedSession : SessionId.Decorator
        {
            public DecoratedSession(SessionId decorated) : base(decorated) { }
        }

        /// <summary>
        /// The ScpiName attributes give each value its SCPI long form, and the capitals give the
        /// short form, so Trigger answers to TRIG and to TRIGger.
        /// </summary>
        enum Source
        {
            [ScpiName("IMMediate")] Immediate,
            [ScpiName("TRIGger")] Trigger
        }

        /// <summary>
        /// Shape of the device call for CommandUIAction. In the test the return value lands in the
        /// level element, the frequency argument comes from the frequency element, and the out
        /// argument goes to points.
        /// </summary>
        delegate double Measure(double frequency, out int points);

        static CdfReader Reader(string text)
        {
            // Encodes and decodes with the same Unicode encoding, so the reader sees exactly the
            // given characters.
            return new CdfReader(new MemoryStream(Encoding.Unicode.GetBytes(text)), Encoding.Unicode);
        }

        static object Read(SimpleUIAdapter adapter, string text)
        {
            // ReadValue puts its result into this table under the adapter's DataElement, so the
            // parsed value is fetched by that key. A parse exception leaves the method before the
            // lookup.
            Hashtable cache = new Hashtable();
            adapter.ReadValue(Reader(text), cache);
            return cache[adapter.DataElement];
        }

        static string Write(SimpleUIAdapter adapter, object value)
        {
            MemoryStream stream = new MemoryStream();
            // ASCII is used both for writing and for decoding, so each character is one byte.
            // Flush runs before ToArray so everything written is in the stream.
            BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII);
            adapter.WriteValue(writer, value);
            writer.Flush();
            return Encoding.ASCII.GetString(stream.ToArray());
        }

        [Fact]
        public void FrequencyAboveMaximumIsClippedWithAWarningAndIeeeCodesMapToInfinityAndNan()
        {
            TestSession session = new TestSession(SessionType.Scpi);
            FrequencyDataElement frequency = new FrequencyDataElement(1e6, new FixedAccuracy(0), 10, 3e9);

            // The limits are 10 and 3e9, so 5e9 is clipped to 3e9 instead of being refused, and
            // exactly one DataOutOfRange warning is queued.
            frequency.SetValue(5e9, session);

            Assert.Equal(3e9, frequency.Value);
            StatusQueueItem warning = Assert.Single(session.Status.Items);
            Assert.Equal(StatusSeverity.Warning, warning.Severity);
            Assert.Equal(ScpiStatusNumber.DataOutOfRange, warning.StatusNumber);
            Assert.Contains("clipped", warning.GetCustomStatusMessage(CultureInfo.InvariantCulture));

            // NaN is not clipped; it is refused outright with IllegalParameterValue.
            InstrumentException nan = Assert.ThrowsAny<InstrumentException>(() => frequency.SetValue(double.NaN, session));
            Assert.Equal(ScpiStatusNumber.IllegalParameterValue, nan.StatusQueueItem.StatusNumber);

            // With infinite limits nothing is clipped, so the SCPI codes come through as values:
            // 9.9E37 becomes positive infinity and 9.91E37 becomes NaN.
            FrequencyDataElement open = new FrequencyDataElement(0, new FixedAccuracy(0), true, double.NegativeInfinity, double.PositiveInfinity);
            open.SetValue(9.9E37, session);
            Assert.Equal(double.PositiveInfinity, open.Value);
            open.SetValue(9.91E37, session);
            Assert.True(double.IsNaN(open.Value));
        }

        [Fact]
        public void NumericTextParsesWithSuffixesAndFormatsInEFGAndI()
        {
            FrequencyDataElement frequency = new FrequencyDataElement(0, new FixedAccuracy(0));
            NumericUIAdapter scpi = new NumericUIAdapter((QuantityDataElement)frequency, "E", CultureInfo.InvariantCulture);
            // Suffixes scale the number, so "5 kHz" and "5E3" both give 5000. MAHZ is megahertz,
            // as in SCPI, where M alone means milli.
            Assert.Equal(5000.0, Read(scpi, "5 kHz"));
            Assert.Equal(5000.0, Read(scpi, "5E3"));
            Assert.Equal(2.5e6, Read(scpi, "2.5MAHZ"));
            // A power unit is not a frequency unit, so this read throws.
            Assert.ThrowsAny<InstrumentException>(() => Read(scpi, "5 dBm"));
            // A precision in the format only shapes the output.
            Assert.Equal(5000.0, Read(new NumericUIAdapter((QuantityDataElement)frequency, "E5", CultureInfo.InvariantCulture), "5 kHz"));

            DbmDataElement power = new DbmDataElement(0, new FixedAccuracy(2), -100, 30);
            // The power element takes dBm directly and converts linear power units. For example, 1
            // mW is 10·log10(1 mW / 1 mW) = 0 dBm.
            Assert.Equal(-12.5, Read(new NumericUIAdapter((QuantityDataElement)power, "E", CultureInfo.InvariantCulture), "-12.5 dBm"));
            Assert.Equal(0.0, Read(new NumericUIAdapter((QuantityDataElement)power, "E", CultureInfo.InvariantCulture), "1 mW"));

            // E gives 1.235E+03 here, while F and G both round 1234.5678 to 1235.
            Assert.Equal("1.235E+03", scpi.Format("E", 1234.5678, null));
            Assert.Equal("1235", scpi.Format("F", 1234.5678, null));
            Assert.Equal("1235", scpi.Format("G", 1234.5678, null));
            // Infinity is written as the SCPI code 9.9E+37, the same code the first test reads
            // back as infinity.
            Assert.Equal("9.9E+37", scpi.Format("E", double.PositiveInfinity, null));
            NumericUIAdapter gui = new NumericUIAdapter((QuantityDataElement)frequency, "I", CultureInfo.GetCultureInfo("en-US"));
            Assert.Equal("1.500 kHz", gui.Format("I", 1500.0, null).Trim());
        }

        [Fact]
        public void EnumBooleanAndNondecimalAdaptersReadAndWrite()
        {
            EnumUIAdapter source = new EnumUIAdapter(new EnumDataElement(Source.Immediate), "S", CultureInfo.InvariantCulture);
            // Matching ignores case and accepts either the short or the long form. Writing in S
            // format gives the short form.
            Assert.Equal(Source.Trigger, Read(source, "TRIG"));
            Assert.Equal(Source.Trigger, Read(source, "trigger"));
            Assert.Equal("TRIG", Write(source, Source.Trigger));
            // TRIGG is neither TRIG nor TRIGger, so it is an illegal value. The 13-character word
            // gets CharacterDataTooLong instead, since SCPI character data allows at most 12
            // characters.
            InstrumentException bad = Assert.ThrowsAny<InstrumentException>(() => Read(source, "TRIGG"));
            Assert.Equal(ScpiStatusNumber.IllegalParameterValue, bad.StatusQueueItem.StatusNumber);
            bad = Assert.ThrowsAny<InstrumentException>(() => Read(source, "ABCDEFGHIJKLM"));
            Assert.Equal(ScpiStatusNumber.CharacterDataTooLong, bad.StatusQueueItem.StatusNumber);
            // In G format with en-US the adapter accepts "Trig" and writes the enum's own name,
            // Immediate, not the SCPI form.
            EnumUIAdapter screen = new EnumUIAdapter(new EnumDataElement(Source.Immediate), "G", CultureInfo.GetCultureInfo("en-US"));
            Assert.Equal(Source.Trigger, Read(screen, "Trig"));
            Assert.Equal("Immediate", Write(screen, Source.Immediate));

            BooleanDataElement state = new BooleanDataElement(false);
            EnumUIAdapter onOff = new EnumUIAdapter(state, "S", CultureInfo.InvariantCulture);
            using (UITransaction t = CommandUIAction.Empty.StartTransaction(new TestSession(SessionType.Scpi)))
            {
                // The boolean read is staged in the transaction t and read back with GetValue; ON
                // gives true.
                onOff.ReadValue(Reader("ON"), t);
                Assert.Equal(true, t.GetValue(state));
            }
            // Upcast passes false through the element's IArgument before writing, and the boolean
            // is written as OFF.
            Assert.Equal("OFF", Write(onOff, ((IArgument)state).Upcast(false)));

            // With a one-byte initial value, leading zeros are allowed, so #H000FF still fits one
            // byte. #H1FF needs a second byte and is refused with TooManyDigits. Writing drops the
            // #H prefix.
            NondecimalUIAdapter hex = new NondecimalUIAdapter(new NondecimalDataElement(new NondecimalValue(new byte[] { 0 })), NondecimalBase.Hexadecimal, CultureInfo.InvariantCulture);
            NondecimalValue value = (NondecimalValue)Read(hex, "#HFF");
            Assert.Equal((byte)0xFF, value[0]);
            Assert.Equal("FF", Write(hex, value));
            Assert.Equal((byte)0xFF, ((NondecimalValue)Read(hex, "#H000FF"))[0]);
            bad = Assert.ThrowsAny<InstrumentException>(() => Read(hex, "#H1FF"));
            Assert.Equal(ScpiStatusNumber.TooManyDigits, bad.StatusQueueItem.StatusNumber);
        }

        [Fact]
        public void SteppingFollowsLinearAndLogarithmicSequences()
        {
            // A GUI session collects the clip warning from stepping in its status queue.
            TestSession session = new TestSession(SessionType.Gui);
            FrequencyDataElement frequency = new FrequencyDataElement(1.2e6, new FixedAccuracy(0), 0, 3e6);
            NumericUIAdapter adapter = new NumericUIAdapter((QuantityDataElement)frequency, "E", CultureInfo.InvariantCulture);

            frequency.StepProvider = new LinearSequenceProvider(1e6);
            // The linear sequence has a point every 1e6, so stepping up from 1.2e6 lands on the
            // next point, 2e6, not on 2.2e6. Five more steps would pass 3e6, so the value is
            // clipped there and one status item is queued.
            adapter.Step(1, session);
            Assert.Equal(2e6, frequency.Value);
            adapter.Step(5, session);
            Assert.Equal(3e6, frequency.Value);
            Assert.Single(session.Status.Items);

            // The logarithmic sequence steps through powers of ten: up one from 2e5 is 1e6, and
            // down two from there is 1e5 then 1e4.
            frequency.StepProvider = new LogarithmicSequenceProvider(1);
            frequency.Value = 2e5;
            adapter.Step(1, session);
            Assert.Equal(1e6, frequency.Value);
            adapter.Step(-2, session);
            Assert.Equal(1e4, frequency.Value);
        }

        [Fact]
        public void CommandActionRunsTheDeviceThroughATransaction()
        {
            FrequencyDataElement frequency = new FrequencyDataElement(1e6, new FixedAccuracy(0), 0, 3e9);
            IntDataElement points = new IntDataElement(0);
            DoubleDataElement level = new DoubleDataElement(0, new FixedAccuracy(3));
            double seen = 0;
            // The delegate's parameters and return value are matched to the elements listed after
            // it. seen records the argument the delegate was called with.
            CommandUIAction action = new CommandUIAction(
                new Measure(delegate(double f, out int n) { seen = f; n = 401; return -3.25; }), level, frequency, points);

            ValueResponseRequest response = new ValueResponseRequest(level);
            // The set request applies 2e6 before the device call, so the delegate sees it. The
            // response request collects the return value, -3.25.
            Assert.True(action.Execute(new TestSession(SessionType.Scpi),
                new ParameterSetRequest[] { new ParameterValueSetRequest(frequency, 2e6, false) },
                new ResponseRequest[] { response }));
            Assert.Equal(2e6, seen);
            Assert.Equal(2e6, frequency.Value);
            Assert.Equal(401, points.Value);
            Assert.Equal(-3.25, response.Response);

            CommandUIAction failing = new CommandUIAction(
                new Measure(delegate(double f, out int n) { throw new InstrumentException(ScpiStatusNumber.HardwareError); }), level, frequency, points);
            // The same failure is thrown on a SCPI session. On a GUI session, Execute returns
            // false and the error goes to the status queue instead.
            Assert.ThrowsAny<InstrumentException>(() => failing.Execute(new TestSession(SessionType.Scpi)));
            TestSession gui = new TestSession(SessionType.Gui);
            Assert.False(failing.Execute(gui, new ParameterSetRequest[] { new ParameterValueSetRequest(frequency, 1e6, false) }));
            Assert.Equal(ScpiStatusNumber.HardwareError, Assert.Single(gui.Status.Items).StatusNumber);
            // A set request with a null value makes Execute return false.
            Assert.False(CommandUIAction.Empty.Execute(gui, new ParameterSetRequest[] { new ParameterValueSetRequest(frequency, null, false) }));

            // A query transaction over frequency holds no value until Execute fills it from the
            // element.
            using (UITransaction query = QueryUIAction.Empty.StartTransaction(gui, new DataElement[] { frequency }))
            {
                Assert.Null(query.GetValue(frequency));
                query.Execute();
                Assert.Equal(1e6, query.GetValue(frequency));
            }
        }

        [Fact]
        public void NestedScopesAreDiscardedAndValuesComeBackInTheirOuterForm()
        {
            IntDataElement count = new IntDataElement(0, 0, 255, true);
            using (UITransaction t = CommandUIAction.Empty.StartTransaction(new TestSession(SessionType.Scpi)))
            {
                // The snapshot carries the transaction's session under
                // SessionIdDataElement.Instance.
                Assert.Same(t.SessionId, t.Snapshot[SessionIdDataElement.Instance]);
                // The value is staged as the double 7.0 but read back as the int 7. A second
                // AddValue for the same element in the same scope throws ArgumentException.
                t.AddValue(count, 7.0);
                Assert.Throws<ArgumentException>(() => t.AddValue(count, 8));
                // The nested scope may stage its own value, 9, which hides 7 until
                // EndNestedTransaction discards it. Execute then commits 7 to the element.
                t.BeginNestedTransaction();
                t.AddValue(count, 9);
                Assert.Equal(9, t.GetValue(count));
                t.EndNestedTransaction();
                Assert.Equal(7, t.GetValue(count));
                t.Execute();
            }
            Assert.Equal(7, count.Value);
            // Unlike the frequency element, this integer element refuses 300 against its 255
            // maximum instead of clipping it.
            InstrumentException refused = Assert.ThrowsAny<InstrumentException>(() => count.SetValue(300, SessionId.DiscardSessionId));
            Assert.Equal(ScpiStatusNumber.DataOutOfRange, refused.StatusQueueItem.StatusNumber);
        }

        [Fact]
        public void StatusDataIsRemovedUnderTheBaseSessionItWasAddedUnder()
        {
            TestSession session = new TestSession(SessionType.Scpi);
            StatusDataStructure data = new StatusDataStructure();
            // The data is added under a decorator, found under the bare session, and removed under
            // a second decorator instance. The last AddSessionId then completes without throwing.
            data.AddSessionId(new DecoratedSession(session));
            Assert.NotNull(data.LookupSessionSpecificObject(session));
            data.RemoveSessionId(new DecoratedSession(session));
            data.AddSessionId(session);
        }

        [Fact]
        public void DisabledGroupMakesItsElementsAndEnumValuesRefuse()
        {
            FrequencyDataElement frequency = new FrequencyDataElement(1e6, new FixedAccuracy(0));
            DisableGroup group = new DisableGroup("sweep");
            int changes = 0;
            // Counts EnabledChanged. Disabling the group and enabling it again raise the event
            // once each, giving 2.
            frequency.Enabler.EnabledChanged += delegate { changes++; };
            group.Add(frequency.Enabler);
            group.Disabled = true;

            TestSession gui = new TestSession(SessionType.Gui);
            // While the group is disabled, a GUI set request is refused with SettingsConflict.
            // IsEnabled reports false both as its return value and in the event args.
            Assert.False(CommandUIAction.Empty.Execute(gui, new ParameterSetRequest[] { new ParameterValueSetRequest(frequency, 2e6, false) }));
            Assert.Equal(ScpiStatusNumber.SettingsConflict, Assert.Single(gui.Status.Items).StatusNumber);
            EnabledEventArgs e = new EnabledEventArgs();
            Assert.False(frequency.Enabler.IsEnabled(e));
            Assert.False(e.Enabled);

            group.Disabled = false;
            Assert.Equal(2, changes);
            Assert.True(CommandUIAction.Empty.Execute(gui, new ParameterSetRequest[] { new ParameterValueSetRequest(frequency, 2e6, false) }));
            Assert.Equal(2e6, frequency.Value);

            EnumDataElement source = new EnumDataElement(Source.Immediate);
            DisableGroup triggers = new DisableGroup("");
            // Only the Trigger value is put in the group, so disabling the group leaves Immediate
            // allowed. Trigger throws, and so does a number that no enum member has.
            triggers.Add(source.GetDisableGroupMember(Source.Trigger));
            triggers.Disabled = true;
            Assert.Equal(Source.Immediate, source.Constrain(Source.Immediate, SessionId.DiscardSessionId));
            Assert.ThrowsAny<InstrumentException>(() => source.Constrain(Source.Trigger, SessionId.DiscardSessionId));
            Assert.ThrowsAny<InstrumentException>(() => source.Constrain((Source)7, SessionId.DiscardSessionId));
        }
    }
}
