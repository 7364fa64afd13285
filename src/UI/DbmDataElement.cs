using System;

using Agilent.Cdf.Api.UnitConversions;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A <see cref="DbmDataElement"/> is an extension of <see cref="QuantityDataElement"/> with the additional properties Reference and Impedance.
	/// </summary>
	public class DbmDataElement : QuantityDataElement
	{
        #region Private Fields...

        private DbmDataElement m_reference;
        private ImpedanceDataElement m_impedance;

        #endregion

        #region Constructors...

        protected DbmDataElement
            (
            double defaultValue,
            System.Enum internalUnit,
            Accuracy accuracy,
            bool nanAllowed,
            NumericConstraint minConstraint,
            NumericConstraint maxConstraint,
            ImpedanceDataElement impedance,
            DbmDataElement reference
            )
            :
            base(defaultValue, internalUnit, accuracy, nanAllowed, minConstraint, maxConstraint)
		{
            // Changes to the reference or the impedance invalidate this element, because the
            // converted values depend on them.
            m_reference = reference;
            if (m_reference != null)
            {
                m_reference.Invalidated += Reference_Invalidated;
            }

            m_impedance = impedance;
            if (m_impedance != null)
            {
                m_impedance.Invalidated += Reference_Invalidated;
            }
		}

        private void Reference_Invalidated(object sender, EventArgs args)
        {
            Invalidate();
        }

        /// <summary>
        /// Creates a new instance of DbmDataElement with the specified default value, internal unit, accuracy,
        /// min and max constraints and reference and impedance constants.
        /// </summary>
        /// <param name="defaultValue">Default value of this Scpi data element.</param>
        /// <param name="nanAllowed">Determines whether or not Not-A-Number (NAN) is a valid value for this
        /// Scpi data element.</param>
        /// <param name="minConstraint">Minimum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="maxConstraint">Maximum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="impedance">A reference to an ImpedanceDataElement instance, if null it means the
        /// impedance is not referenced by another object.</param>
        /// <param name="reference">A reference to a DbmDataElement instance, if null it means the
        /// reference is not referenced by another object.</param>
        /// <remarks>DbmDataElement values are represented using a "double" data type.</remarks>
        public DbmDataElement
            (
            double defaultValue,
            Accuracy accuracy,
            bool nanAllowed,
            NumericConstraint minConstraint,
            NumericConstraint maxConstraint,
            ImpedanceDataElement impedance,
            DbmDataElement reference
            )
            :
            this(defaultValue, DbmUnit.DecibelMilliwatt, accuracy, nanAllowed, minConstraint, maxConstraint, impedance, reference)
        {
        }

        /// <summary>
        /// Creates a new instance of DbmDataElement with the specified default value, internal unit, accuracy,
        /// min and max constraints and reference and impedance constants.
        /// </summary>
        /// <param name="defaultValue">Default value of this Scpi data element.</param>
        /// <param name="minConstraint">Minimum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="maxConstraint">Maximum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="impedance">A reference to an ImpedanceDataElement instance, if null it means the
        /// impedance is not referenced by another object.</param>
        /// <param name="reference">A reference to a DbmDataElement instance, if null it means the
        /// reference is not referenced by another object.</param>
        /// <remarks>DbmDataElement values are represented using a "double" data type.</remarks>
        public DbmDataElement
            (
            double defaultValue,
            Accuracy accuracy,
            NumericConstraint minConstraint,
            NumericConstraint maxConstraint,
            ImpedanceDataElement impedance,
            DbmDataElement reference
            )
            :
            this(defaultValue, accuracy, false, minConstraint, maxConstraint, impedance, reference)
        {
        }

        /// <summary>
        /// Creates a new instance of DbmDataElement with the specified default value, internal unit, accuracy and
        /// min and max constraints.
        /// </summary>
        /// <param name="defaultValue">Default value of this Scpi data element.</param>
        /// <param name="minConstraint">Minimum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="maxConstraint">Maximum constraint (could be either a constant or another Scpi data element).</param>
        public DbmDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            :
            this(defaultValue, accuracy, false, minConstraint, maxConstraint, null, null)
		{
		}

        /// <summary>
        /// Creates a new instance of DbmDataElement with the specified default value, internal unit,
        /// reference and impedance constants.
        /// </summary>
        /// <param name="defaultValue">Default value of this Scpi data element.</param>
        /// <param name="impedance">A reference to an ImpedanceDataElement instance, if null it means the
        /// impedance is not referenced by another object.</param>
        /// <param name="reference">A reference to a DbmDataElement instance, if null it means the
        /// reference is not referenced by another object.</param>
        public DbmDataElement(double defaultValue, Accuracy accuracy, ImpedanceDataElement impedance, DbmDataElement reference)
            :
            this(defaultValue, accuracy, false, double.NegativeInfinity, double.PositiveInfinity, impedance, reference)
        {
        }

        #endregion

        public DbmDataElement Reference
        {
            get { return m_reference; }
        }

        public ImpedanceDataElement Impedance
        {
            get { return m_impedance; }
        }

		#region QuantityDataElement implementation

        /// <summary>
        /// Returns the name of the missing dependency that the unit needs, or null when the unit
        /// can be used.
        /// </summary>
        protected override string CheckReferences(Enum unit)
        {
            DbmUnit unitEnum = (DbmUnit) unit;
            switch (unitEnum)
            {
                case DbmUnit.DecibelMilliwatt:
                case DbmUnit.Watt:
                    break;

                case DbmUnit.Volt:
                case DbmUnit.Ampere:
                case DbmUnit.DecibelMillivolt:
                case DbmUnit.DecibelMicrovolt:
                case DbmUnit.DecibelMilliampere:
                case DbmUnit.DecibelMicroampere:
                    if (m_impedance == null)
                    {
                        // Voltage and current units need an impedance to convert to and from
                        // power.
                        return "Impedance";
                    }
                    break;

                case DbmUnit.Decibel:
                    if (m_reference == null)
                    {
                        // Relative dB needs a reference element.
                        return "Reference";
                    }
                    break;

                default:
                    return base.CheckReferences(unit);
            }
            return null;
        }

        public override double ConvertFrom(double value, Enum sourceUnit)
		{
			DbmUnit unit = (DbmUnit) ValidateUnit(sourceUnit, typeof(DbmUnit));
			switch (unit)
			{
				case DbmUnit.DecibelMilliwatt:
					return value;
				case DbmUnit.Decibel:
                    // ValidateReferences runs before the reference is dereferenced, so a missing
                    // dependency is reported there instead of as a null reference.
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbToDbm(value, m_reference.Value);
				case DbmUnit.Watt:
					return ConvertAmplitudeAndPower.WattToDbm(value);
				case DbmUnit.Volt:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.VrmsToDbm(value, m_impedance.Value);
				case DbmUnit.Ampere:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.AmpereToDbm(value, m_impedance.Value);
				case DbmUnit.DecibelMillivolt:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbmvToDbm(value, m_impedance.Value);
				case DbmUnit.DecibelMicrovolt:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbuvToDbm(value, m_impedance.Value);
				case DbmUnit.DecibelMilliampere:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbmaToDbm(value, m_impedance.Value);
				case DbmUnit.DecibelMicroampere:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbuaToDbm(value, m_impedance.Value);
			}
			// A DbmUnit value not handled above is rejected as out of range.
			throw new ArgumentOutOfRangeException("sourceUnit");
		}

        public override double ConvertTo(double value, Enum targetUnit)
		{
			DbmUnit unit = (DbmUnit) ValidateUnit(targetUnit, typeof(DbmUnit));
			switch (unit)
			{
				case DbmUnit.DecibelMilliwatt:
					return value;
				case DbmUnit.Decibel:
                    ValidateReferences(unit);
                    return ConvertAmplitudeAndPower.DbmToDb(value, m_reference.Value);
				case DbmUnit.Watt:
					return ConvertAmplitudeAndPower.DbmToWatt(value);
				case DbmUnit.Volt:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbmToVrms(value, m_impedance.Value);
				case DbmUnit.Ampere:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbmToAmpere(value, m_impedance.Value);
				case DbmUnit.DecibelMillivolt:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbmToDbmv(value, m_impedance.Value);
				case DbmUnit.DecibelMicrovolt:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbmToDbuv(value, m_impedance.Value);
				case DbmUnit.DecibelMilliampere:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbmToDbma(value, m_impedance.Value);
				case DbmUnit.DecibelMicroampere:
                    ValidateReferences(unit);
					return ConvertAmplitudeAndPower.DbmToDbua(value, m_impedance.Value);
			}
			throw new ArgumentOutOfRangeException("targetUnit");
		}


		/// <summary>
		/// Get the accuracy of the requested unit.
		/// </summary>
		/// <remarks>
		/// This method is only applicable if the conversion between
		/// logarithmic and linear units. (i.e. Watts and dBm).
		/// If there is no conversion necessary between the source
		/// and target units, then the accuracy defined in the
		/// Scpi data element constructor is used.
		/// </remarks>
		public override Agilent.Cdf.Api.UI.Accuracy GetAccuracy(Enum targetUnit)
		{
			// Only the linear units, Watt, Volt and Ampere, get a derived relative accuracy.
			// Logarithmic units keep the configured accuracy.
			Enum unit = ValidateUnit(targetUnit, this.InternalUnit.GetType());

			// Check to see which of the target units is linear in nature
			// power/amplitude.
            DbmUnit dbmUnit = (DbmUnit) unit; 
            switch (dbmUnit)
            {
                case DbmUnit.Watt:
                case DbmUnit.Volt:
                case DbmUnit.Ampere:
                    // The size of one least-significant dBm step is measured in the linear unit.
                    // For example, 0 dBm is 1 mW; with 2 fixed digits, 0.01 dBm is about 1.0023
                    // mW, a relative change of about 0.0023. -log10 of that is about 2.64, which
                    // rounds up to 3, plus 1 gives 4 digits.
                    double value = ConvertTo(0.0, unit);
                    // Set a value in terms of dBm 
                    double valueInc = ConvertTo(Math.Pow(10.0, (double)-this.Accuracy.FixedDigits), unit);

                    // Calculate the relative accuracy. 
                    // Note that the minus sign with valueInc and value is intentionally
                    // dropped because it is calculating a positive relative accuracy value.
                    double relativeAccuracy = (valueInc - value) / value;

                    // Calculate the fixed digits relative to valueInc 
                    double neededDigits = -Math.Log10(relativeAccuracy);

                    // Round to the athumatically larger number 
                    double neededDigits2 = Math.Ceiling(neededDigits) + 1;

                    // Clamp to 10 or less 
                    neededDigits2 = Math.Min(neededDigits2, 10);

                    // Clamp to 1 or greater. 
                    neededDigits2 = Math.Max(neededDigits2, 1);

                    return new RelativeAccuracy((int)neededDigits2);
            }

			return this.Accuracy;
		}
		#endregion
	}

    [Obsolete("This class has been deprecated.  Please use the class DbmDataElement instead (no change in functionality, just a rename).  Obsoleted in Beta 11 Dec 2006", false)]
    public class AmplitudeDataElement : DbmDataElement
    {
        [Obsolete("This class has been deprecated.  Please use the class DbmDataElement instead (no change in functionality, just a rename).  Obsoleted in Beta 11 Dec 2006", false)]
        protected AmplitudeDataElement
            (
            double defaultValue,
            Enum internalUnit,
            Accuracy accuracy,
            bool nanAllowed,
            NumericConstraint minConstraint,
            NumericConstraint maxConstraint,
            ImpedanceDataElement impedance,
            AmplitudeDataElement reference
            )
            :
            base(defaultValue, internalUnit, accuracy, nanAllowed, minConstraint, maxConstraint, impedance, reference)
        {
        }

        /// <summary>
        /// Creates a new instance of DbmDataElement with the specified default value, internal unit, accuracy,
        /// min and max constraints and reference and impedance constants.
        /// </summary>
        /// <param name="defaultValue">Default value of this Scpi data element.</param>
        /// <param name="nanAllowed">Determines whether or not Not-A-Number (NAN) is a valid value for this
        /// Scpi data element.</param>
        /// <param name="minConstraint">Minimum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="maxConstraint">Maximum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="impedance">A reference to an ImpedanceDataElement instance, if null it means the
        /// impedance is not referenced by another object.</param>
        /// <param name="reference">A reference to a DbmDataElement instance, if null it means the
        /// reference is not referenced by another object.</param>
        /// <remarks>DbmDataElement values are represented using a "double" data type.</remarks>
        [Obsolete("This class has been deprecated.  Please use the class DbmDataElement instead (no change in functionality, just a rename).  Obsoleted in Beta 11 Dec 2006", false)]
        public AmplitudeDataElement
            (
            double defaultValue,
            Accuracy accuracy,
            bool nanAllowed,
            NumericConstraint minConstraint,
            NumericConstraint maxConstraint,
            ImpedanceDataElement impedance,
            AmplitudeDataElement reference
            )
            :
            this(defaultValue, DbmUnit.DecibelMilliwatt, accuracy, nanAllowed, minConstraint, maxConstraint, impedance, reference)
        {
        }

        /// <summary>
        /// Creates a new instance of DbmDataElement with the specified default value, internal unit, accuracy,
        /// min and max constraints and reference and impedance constants.
        /// </summary>
        /// <param name="defaultValue">Default value of this Scpi data element.</param>
        /// <param name="minConstraint">Minimum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="maxConstraint">Maximum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="impedance">A reference to an ImpedanceDataElement instance, if null it means the
        /// impedance is not referenced by another object.</param>
        /// <param name="reference">A reference to a DbmDataElement instance, if null it means the
        /// reference is not referenced by another object.</param>
        /// <remarks>DbmDataElement values are represented using a "double" data type.</remarks>
        [Obsolete("This class has been deprecated.  Please use the class DbmDataElement instead (no change in functionality, just a rename).  Obsoleted in Beta 11 Dec 2006", false)]
        public AmplitudeDataElement
            (
            double defaultValue,
            Accuracy accuracy,
            NumericConstraint minConstraint,
            NumericConstraint maxConstraint,
            ImpedanceDataElement impedance,
            AmplitudeDataElement reference
            )
            :
            this(defaultValue, accuracy, false, minConstraint, maxConstraint, impedance, reference)
        {
        }

        /// <summary>
        /// Creates a new instance of DbmDataElement with the specified default value, internal unit, accuracy and
        /// min and max constraints.
        /// </summary>
        /// <param name="defaultValue">Default value of this Scpi data element.</param>
        /// <param name="minConstraint">Minimum constraint (could be either a constant or another Scpi data element).</param>
        /// <param name="maxConstraint">Maximum constraint (could be either a constant or another Scpi data element).</param>
        [Obsolete("This class has been deprecated.  Please use the class DbmDataElement instead (no change in functionality, just a rename).  Obsoleted in Beta 11 Dec 2006", false)]
        public AmplitudeDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            :
            this(defaultValue, accuracy, false, minConstraint, maxConstraint, null, null)
        {
        }

        /// <summary>
        /// Creates a new instance of DbmDataElement with the specified default value, internal unit,
        /// reference and impedance constants.
        /// </summary>
        /// <param name="defaultValue">Default value of this Scpi data element.</param>
        /// <param name="impedance">A reference to an ImpedanceDataElement instance, if null it means the
        /// impedance is not referenced by another object.</param>
        /// <param name="reference">A reference to a DbmDataElement instance, if null it means the
        /// reference is not referenced by another object.</param>
        [Obsolete("This class has been deprecated.  Please use the class DbmDataElement instead (no change in functionality, just a rename).  Obsoleted in Beta 11 Dec 2006", false)]
        public AmplitudeDataElement(double defaultValue, Accuracy accuracy, ImpedanceDataElement impedance, AmplitudeDataElement reference)
            :
            this(defaultValue, accuracy, false, double.NegativeInfinity, double.PositiveInfinity, impedance, reference)
        {
        }
    }
}
