using System;
using System.Collections;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.Physics;
using Agilent.Cdf.Api.Physics.Client;
using Agilent.Cdf.Api.Physics.Server;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;

namespace ExampleInstrument
{
    /// <summary>The output state, as SCPI character data.</summary>
    public enum OutputState
    {
        [ScpiName("OFF")] Off,
        [ScpiName("ON")] On
    }

    /// <summary>
    /// The settings of the example instrument, a signal source. The SCPI commands and the main window
    /// work on the same elements.
    /// </summary>
    public static class Instrument
    {
        public static readonly FrequencyDataElement Frequency = new FrequencyDataElement(1e9, new FixedAccuracy(0), 10e6, 20e9);
        public static readonly EnumDataElement Output = new EnumDataElement(OutputState.Off);
        public static readonly StringDataElement Title = new StringDataElement("Signal source");
        /// <summary>Disabled while the front panel's settings are locked.</summary>
        public static readonly DisableGroup Locked = new DisableGroup("Locked");

        static Instrument()
        {
            Frequency.StepProvider = new LinearSequenceProvider(1e6);
        }

        [STAThread]
        public static void Main()
        {
            Hashtable algorithms = new Hashtable();
            algorithms[WavelengthAlgorithm.Wavelength] = new WavelengthAlgorithm();
            PhysicsServer.Instance.AddAlgorithms(algorithms);
            InstrumentApplication.Run(new MainWindow(), new Commands());
        }
    }

    /// <summary>
    /// :SOURce:FREQuency &lt;frequency&gt;, :OUTPut[:STATe] OFF|ON and :DISPlay:TITLe &lt;string&gt;, with their queries.
    /// </summary>
    public class Commands : ApplicationScpiBuilder
    {
        public override void AddApplicationScpiToEngine()
        {
            ScpiTree tree = ApplicationScpiEngine.ScpiTree;
            tree.AddNodeToRoot("SOURce").AddChild(new ScpiNode("FREQuency", new ScpiNumericParameter(Instrument.Frequency)));
            tree.AddNodeToRoot("OUTPut").AddChild(new ScpiNode("[STATe]", new EnumParameter(Instrument.Output)));
            tree.AddNodeToRoot("DISPlay").AddChild(new ScpiNode("TITLe", new StringParameter(Instrument.Title)));
        }
    }

    /// <summary>The example's physics algorithm: the free-space wavelength of a frequency, in metres.</summary>
    public class WavelengthAlgorithm : Algorithm
    {
        public static readonly RequestName Wavelength = new RequestName("Wavelength");
        double m_frequency;

        protected override void CopySettings(IDataRequest dataRequest)
        {
            WavelengthRequest request = dataRequest as WavelengthRequest;
            if (request != null)
            {
                m_frequency = request.Frequency;
            }
        }

        public override void Execute()
        {
            PhysicsServer.Instance.NotifyCompletion(new PhysicsWorkerCompletedEventArgs(299792458.0 / m_frequency, null, false, TicketOfReferredRequest));
        }
    }

    /// <summary>The client request that runs <see cref="WavelengthAlgorithm"/> for a frequency.</summary>
    public class WavelengthRequest : ActionRequest
    {
        readonly double m_frequency;

        public WavelengthRequest(double frequency) : base(WavelengthAlgorithm.Wavelength)
        {
            m_frequency = frequency;
        }

        public double Frequency
        {
            get { return m_frequency; }
        }

        public override ISettings Settings
        {
            get { return null; }
        }
    }
}
