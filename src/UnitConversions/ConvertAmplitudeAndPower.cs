/*
 * Converts signal levels between power (dBm, watts, dB against a reference) and amplitude (RMS
 * volts, amperes, dBmA, dBuA, dBmV, dBuV, peak volts) for a given load impedance. Conversions to
 * and from volts and amperes go through DbmToWatt or WattToDbm; the decibel units shift dBm by the
 * impedance expressed in decibels.
 */
using System;

namespace Agilent.Cdf.Api.UnitConversions
{
    public static class ConvertAmplitudeAndPower
    {
        #region Amplitude and Power

        // Power conversion functions
        public static double DbmToWatt(double dbm)
        {
            // 10^(dbm/10) gives milliwatts, divided by 1000 for watts, e.g. 30 dBm gives 1000 mW,
            // which is 1 W.
            return (Math.Pow(10, dbm / 10) / 1000);
        }

        public static double WattToDbm(double watt)
        {
            // A watt value of 0 gives negative infinity and a negative value gives NaN from Log10.
            return 10 * Math.Log10(watt * 1000);
        }

        public static double DbmToDb(double dbm, double reference)
        {
            return (dbm - reference);
        }

        public static double DbToDbm(double db, double reference)
        {
            return (db + reference);
        }
		// Amplitude conversion functions
        public static double VrmsToDbm(double volt, double impedance)
        {
            // Power is V squared over R, e.g. 1 V into 50 ohms is 0.02 W, about 13.01 dBm.
            return WattToDbm((volt * volt) / impedance);
        }

        public static double DbmToVrms(double dbm, double impedance)
        {
            return Math.Sqrt(DbmToWatt(dbm) * impedance);
        }

        public static double DbmToAmpere(double dbm, double impedance)
        {
            return Math.Sqrt(DbmToWatt(dbm) / impedance);
        }

        public static double AmpereToDbm(double ampere, double impedance)
        {
            return WattToDbm((ampere * ampere) * impedance);
        }

        public static double DbmToDbua(double dbm, double impedance)
        {
            // The 60 dB shift moves the reference from one milliamp to one microamp, a factor of
            // 1000 in amplitude.
            return (DbmToDbma(dbm, impedance) + 60);
        }

        public static double DbuaToDbm(double dbua, double impedance)
        {
            return DbmaToDbm(dbua - 60, impedance);
        }

        public static double DbmToDbma(double dbm, double impedance)
        {
            // For 50 ohms DbImpedance is about 16.99, so 0 dBm becomes about 13.01 dBmA.
            return dbm + 30 - DbImpedance(impedance);
        }

        public static double DbmaToDbm(double dbma, double impedance)
        {
            return dbma - 30 + DbImpedance(impedance);
        }

        private static double DbImpedance(double impedance)
        {
            return 10 * Math.Log10(impedance);
        }

        public static double DbmvToDbm(double dbmv, double impedance)
        {
            // For 50 ohms, 46.99 dBmV comes back to 0 dBm.
            return dbmv - (30 + DbImpedance(impedance));
        }

        public static double DbmToDbmv(double dbm, double impedance)
        {
            return dbm + (30 + DbImpedance(impedance));
        }

        public static double DbuvToDbm(double dbuv, double impedance)
        {
            return DbmvToDbm(dbuv - 60, impedance);
        }

        public static double DbmToDbuv(double dbm, double impedance)
        {
            return DbmToDbmv(dbm, impedance) + 60;
        }

        private static double VpkToDbm(double voltPeak, double impedance)
        {
            // The RMS voltage is the peak voltage over the square root of 2, so power is Vpk
            // squared over twice the impedance.
            return 10 * Math.Log10((((voltPeak * voltPeak) / (2 * impedance)) * 1000));
        }

        private static double DbmToVpk(double dbm, double impedance)
        {
            return Math.Sqrt(Math.Pow(10, dbm / 10) / 1000 * (2 * impedance));
        }
        #endregion
    }
}
