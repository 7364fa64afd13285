using System;
using System.Globalization;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Summary description for ListDataElement.
	/// </summary>
	public class ListDataElement : DataElement
	{
        private System.Type m_elementType;
        private DataElement m_constraintsDataElement;

        /// <summary>
        /// Instantiates a ListDataElement
        /// </summary>
        /// <param name="defaultValue">The default list value; its element type
        /// determines the element type of this data element</param>
        public ListDataElement(ListValue defaultValue) : base(defaultValue)
        {
            // Also validates the default value itself. Because a fatal-constraint session is used,
            // any violation surfaces at construction time.
            ListConstrain(defaultValue, SessionId.FatalConstraintSessionId);
            this.m_elementType = defaultValue.ElementType;
        }

        /// <summary>
        /// Instantiates a ListDataElement
        /// </summary>
        /// <param name="defaultValue">Pass a value of type type[] to create a list data element of that type</param>
        public ListDataElement(Array defaultValue)
            : this(new ListValue(defaultValue))
        {}

        /// <summary>
        /// Gets or sets the value of the data element. Requires that the
        /// session information be passed to any constraints that cause errors.
        /// </summary>
        internal new ListValue Value
        {
            get { return (ListValue)base.Value; }
            set { base.Value = value; }
        }

        /// <summary>
        /// Gets or sets the factory default value. The factory default
        /// value should be set up by the programmer at design time. The value
        /// type should be compatible with the data element's value type.
        /// </summary>
        internal new ListValue FactoryDefaultValue
        {
            get { return (ListValue)base.FactoryDefaultValue; }
            set { base.FactoryDefaultValue = value; }
        }

        /// <summary>
        /// Gets the value that the instrument currently reacts to when
        /// a "Reset" event occurs, e.g. the instrument reboots.
        /// </summary>
        internal new ListValue CurrentDefaultValue
        {
            get { return (ListValue)base.CurrentDefaultValue; }
        }

        public System.Type ElementType
        {
            get { return m_elementType; }
        }

        public DataElement ConstraintsDataElement
        {
            get { return m_constraintsDataElement; }
            set { m_constraintsDataElement = value; }
        }

        /// <summary>
        /// Generic checks run first; the result must still be a ListValue for the cast to hold.
        /// </summary>
        internal override object Constrain(object valueToConstrain, SessionId sessionId)
        {
            //First step (of three total adapter interface steps) is the ListDataElement does
            //is to perform any 'common' data element constraining as specified in the interface
            //(i.e. min/max, default values, not singleton etc.
            object valueConstrained = base.Constrain(valueToConstrain, sessionId);

            return ListConstrain((ListValue)valueConstrained,sessionId);
        }

        public ListValue Constrain(ListValue valueToConstrain, SessionId sessionId)
        {
            return (ListValue)Constrain( (object)valueToConstrain, sessionId );
        }

        private ListValue ListConstrain(ListValue valueToConstrain, SessionId sessionId)
        {
            // Mixing element types is a programming error, so an ArgumentException is thrown
            // instead of an instrument status.
            if( this.FactoryDefaultValue.ElementType != valueToConstrain.ElementType )
            {
                String msg = String.Format("Attempted to assign a {0} list to a {1} list.",
                    valueToConstrain.ElementType, this.FactoryDefaultValue.ElementType);
                throw new System.ArgumentException( msg );
            }

            lock (((System.Collections.ICollection)valueToConstrain).SyncRoot)
            {
                // constraints (if present)
                IArgument constraints = m_constraintsDataElement;
                // Boolean lists are never element-constrained.
                if( constraints != null && valueToConstrain.ElementType != typeof(bool) )
                {
                    // if constraints are not infinite applay them to each element
                    bool constraintsInfinite = false; 
                    DoubleDataElement constraintsDouble = constraints as DoubleDataElement;
                    // A double element with unbounded minimum and maximum cannot change any value,
                    // so the per-element pass is skipped.
                    if( constraintsDouble != null &&
                        constraintsDouble.MaxValue == Double.PositiveInfinity &&
                        constraintsDouble.MinValue == Double.NegativeInfinity )
                    {
                        constraintsInfinite = true;
                    }

                    if( ! constraintsInfinite )
                    {
                        // create constrained array
                        Array constrainedArray = Array.CreateInstance(
                            valueToConstrain.ElementType, valueToConstrain.Length );

                        // apply constraints to each element
                        for( int i=0; i < valueToConstrain.Length; i++ )
                        {
                            // convert element to type of constraints data element
                            object value = Convert.ChangeType(
                                valueToConstrain[i], m_constraintsDataElement.GetValueType(),
                                CultureInfo.InvariantCulture );

                            // apply the constraints to the element
                            object constrained = m_constraintsDataElement.Constrain(value, sessionId);

                            // convert result to correct type
                            constrained = Convert.ChangeType(
                                constrained, valueToConstrain.ElementType, CultureInfo.InvariantCulture );

                            // update constrained list
                            constrainedArray.SetValue( constrained, i );
                        }

                        // save the result
                        valueToConstrain = new ListValue( constrainedArray );
                    }
                }
            }

            return valueToConstrain;
        }

        internal override object Downcast(object value)
        {
            return (ListValue) value;
        }

        internal override object Upcast(object value)
        {
            return (ListValue) value;
        }
    }
}
