/*
 * Builds three lookup tables that turn short PTP codes into display text for clock state, accuracy
 * and traceability, and gives the instrument MAC address from network configuration read once. The
 * constructor stores the DIO manager, loads the network configuration, and then fills the tables.
 * GetInstrumentMacAddress depends on that earlier load, since it reads MacAddress from the same
 * configuration object and passes it through LxiRequired.ConvertMacAddress.
 */
using System.Collections.Generic;

using Agilent.Cdf.Core.Lxi.Web.ComServer.Interop;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// A class that implements the Lxi PTP standard
    /// </summary>
    internal class LxiPrecisionTime : ILxiPrecisionTime
    {
        LxiDioMngr m_lxiDioMngr;
        /// <summary>
        /// Filled by Retrieve in the constructor only; GetInstrumentMacAddress reads MacAddress
        /// from whatever that call loaded.
        /// </summary>
        private SystemManagement.NetworkConfiguration m_networkConfig;
        /// <summary>
        /// Several codes (INIT, LIST, PREM) map to the same text "Other", so this table cannot be
        /// reversed to find a unique code.
        /// </summary>
        private Dictionary<string, string> m_stateTranslator = new Dictionary<string, string>();
        /// <summary>
        /// Keys are short codes such as "2.5US", which maps to "2.5 microseconds".
        /// </summary>
        private Dictionary<string, string> m_accuracyTranslator = new Dictionary<string, string>();
        private Dictionary<string, string> m_traceabililityTranslator = new Dictionary<string, string>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lxiDioMngr">Built as part of LxiDio</param>
        internal LxiPrecisionTime(LxiDioMngr lxiDioMngr)
        {
            m_lxiDioMngr = lxiDioMngr;
            m_networkConfig = new SystemManagement.NetworkConfiguration();
            // Must run before GetInstrumentMacAddress is used, because that method reads
            // MacAddress from this object.
            m_networkConfig.Retrieve();
            // Each Construct method fills its table with Dictionary.Add, so calling one a second
            // time would throw ArgumentException on the first key already present.
            ConstructAccuracyTranslator();
            ConstructStateTranslator();
            ConstructTraceabilityTranslator();
        }

        /// <summary>
        /// Shell constructor
        /// </summary>
        private LxiPrecisionTime()
        {
        }

        /// <summary>
        /// Get the names of PTP states.
        /// </summary>
        public object [] SummaryData()
        {
            return new object[1];
        }

        internal string GetInstrumentPtpClockInElapsedSeconds()
        {
            return "Not implemented on CE";
        }

        private object GetInstrumentMacAddress()
        {
            string mac = m_networkConfig.MacAddress;
            // The converted form is returned as object, not string.
            return LxiRequired.ConvertMacAddress(mac);
        }

        private void ConstructStateTranslator()
        {
            //Prepare translator and setup states.
            m_stateTranslator.Add("INIT", "Other");
            // Faulty, Disabled, Master, Passive, Uncalibrated and Slave each get their own text,
            // while INIT, LIST and PREM all collapse into Other.
            m_stateTranslator.Add("FAUL", "Faulty");
            m_stateTranslator.Add("DIS", "Disabled");
            m_stateTranslator.Add("LIST", "Other");
            m_stateTranslator.Add("PREM", "Other");
            m_stateTranslator.Add("MAST", "Master");
            m_stateTranslator.Add("PASS", "Passive");
            m_stateTranslator.Add("UNC", "Uncalibrated");
            m_stateTranslator.Add("SLAV", "Slave");
        }

        private void ConstructAccuracyTranslator()
        {
            //Prepare translator and setup accuracy values
            m_accuracyTranslator.Add("25NS", "25 nanoseconds");
            m_accuracyTranslator.Add("100NS", "100 nanoseconds");
            m_accuracyTranslator.Add("250NS", "250 nanoseconds");
            m_accuracyTranslator.Add("1US", "1 microsecond");
            m_accuracyTranslator.Add("2.5US", "2.5 microseconds");
            m_accuracyTranslator.Add("10US", "10 microseconds");
            m_accuracyTranslator.Add("25US", "25 microseconds");
            m_accuracyTranslator.Add("100US", "100 microseconds");
            m_accuracyTranslator.Add("250US", "250 microseconds");
            m_accuracyTranslator.Add("1MS", "1 millisecond");
            m_accuracyTranslator.Add("2.5MS", "2.5 milliseconds");
            m_accuracyTranslator.Add("10MS", "10 milliseconds");
            m_accuracyTranslator.Add("25MS", "25 milliseconds");
            m_accuracyTranslator.Add("100MS", "100 milliseconds");
            m_accuracyTranslator.Add("250MS", "250 milliseconds");
            m_accuracyTranslator.Add("1S", "1 second");
            m_accuracyTranslator.Add("10S", "10 seconds");
            // GT10S covers anything above the largest listed step of 10 seconds, and UNKN maps to
            // Unknown.
            m_accuracyTranslator.Add("GT10S", "Greater than 10 seconds");
            m_accuracyTranslator.Add("UNKN", "Unknown");
        }

        private void ConstructTraceabilityTranslator()
        {
            //Prepare translator and setup traceability values
            m_traceabililityTranslator.Add("ATOM", "Atomic");
            // GPS, PTP and NTP map to themselves; the other codes expand an abbreviation, for
            // example HAND to Handset.
            m_traceabililityTranslator.Add("GPS", "GPS");
            m_traceabililityTranslator.Add("RAD", "Radio");
            m_traceabililityTranslator.Add("PTP", "PTP");
            m_traceabililityTranslator.Add("NTP", "NTP");
            m_traceabililityTranslator.Add("HAND", "Handset");
            m_traceabililityTranslator.Add("OTH", "Other");
            m_traceabililityTranslator.Add("OSC", "Oscillator");
        }

    }
}
