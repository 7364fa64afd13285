using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// A collections of ScpiParameters, one for each of multiple index values.
    /// ScpiParameterArray works together with IndexedValueUIAction to convert a normal
    /// action command or query into an indexed command or query.
    /// </summary>
    public class ScpiParameterArray : ScpiParameter
    {
        /// <summary>
        /// Holds one parameter per combination of suffix values; it may have one to five
        /// dimensions, and array index i is the suffix value minus that suffix's MinValue.
        /// </summary>
        private System.Array m_parameters;
        private NumericSuffixDataElement[] m_numericSuffixes;
        private ScpiParameter m_firstParameter;

        /// <summary>
        /// Build a one-dimensional ScpiParameterArray.
        /// </summary>
        /// <param name="dataElement">The suffix used as the index to the commmand</param>
        /// <param name="parameters">The parameters to be used for each of the different indexed commands</param>
        public ScpiParameterArray(NumericSuffixDataElement dataElement, [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Only exposing an array class and its members")] ScpiParameter[] parameters)
            : this(new NumericSuffixDataElement[] { dataElement }, parameters)
        {
            // This check runs only after the chained constructor has finished, which has already
            // used dataElement.
            if (dataElement == null)
            {
                throw new ArgumentNullException("dataElement");
            }
            // One parameter is needed for each allowed suffix value. For example, with MinValue 1
            // and MaxValue 4, exactly 4 parameters are required.
            if (parameters.Length != dataElement.MaxValue - dataElement.MinValue + 1)
            {
                throw new ArgumentOutOfRangeException("parameters", "parameters.Length must be equal to the range of values allowed in dataElement.");
            }
        }
        /// <summary>
        /// Build a two-dimensional ScpiParameterArray
        /// </summary>
        /// <param name="suffixDataElement1">The first suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement2">The second suffix used as the index to the commmand</param>
        /// <param name="parameters">The parameters to be used</param>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Only exposing an array class and its members")]
        public ScpiParameterArray(NumericSuffixDataElement suffixDataElement1, NumericSuffixDataElement suffixDataElement2, ScpiParameter[,] parameters)
            : this(new NumericSuffixDataElement[] { suffixDataElement1, suffixDataElement2 }, parameters)
        {
        }
        /// <summary>
        /// Build a three-dimensional ScpiParameterArray
        /// </summary>
        /// <param name="suffixDataElement1">The first suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement2">The second suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement3">The third suffix used as the index to the commmand</param>
        /// <param name="parameters">The parameters to be used</param>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Only exposing an array class and its members")]
        public ScpiParameterArray(NumericSuffixDataElement suffixDataElement1, NumericSuffixDataElement suffixDataElement2, NumericSuffixDataElement suffixDataElement3, ScpiParameter[, ,] parameters)
            : this(new NumericSuffixDataElement[] { suffixDataElement1, suffixDataElement2, suffixDataElement3 }, parameters)
        {
        }
        /// <summary>
        /// Build a four-dimensional ScpiParameterArray
        /// </summary>
        /// <param name="suffixDataElement1">The first suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement2">The second suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement3">The third suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement4">The fourth suffix used as the index to the commmand</param>
        /// <param name="parameters">The parameters to be used</param>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Only exposing an array class and its members")]
        public ScpiParameterArray(NumericSuffixDataElement suffixDataElement1, NumericSuffixDataElement suffixDataElement2, NumericSuffixDataElement suffixDataElement3, NumericSuffixDataElement suffixDataElement4, ScpiParameter[, , ,] parameters)
            : this(new NumericSuffixDataElement[] { suffixDataElement1, suffixDataElement2, suffixDataElement3, suffixDataElement4 }, parameters)
        {
        }
        /// <summary>
        /// Build a five-dimensional ScpiParameterArray
        /// </summary>
        /// <param name="suffixDataElement1">The first suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement2">The second suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement3">The third suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement4">The fourth suffix used as the index to the commmand</param>
        /// <param name="suffixDataElement5">The fifth suffix used as the index to the commmand</param>
        /// <param name="parameters">The parameters to be used</param>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Only exposing an array class and its members")]
        public ScpiParameterArray(NumericSuffixDataElement suffixDataElement1, NumericSuffixDataElement suffixDataElement2, NumericSuffixDataElement suffixDataElement3, NumericSuffixDataElement suffixDataElement4, NumericSuffixDataElement suffixDataElement5, ScpiParameter[, , , ,] parameters)
            : this(new NumericSuffixDataElement[] { suffixDataElement1, suffixDataElement2, suffixDataElement3, suffixDataElement4, suffixDataElement5 }, parameters)
        {
        }
        /// <summary>
        /// Shared constructor for all ranks: the array rank must equal the number of suffix
        /// elements, and every element must be a non-null parameter of one concrete type.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Unable to specify width of parameter type array")]
        private ScpiParameterArray(NumericSuffixDataElement[] suffixDataElements, Array parameters)
            : base(new ParameterDataElement(parameters))
        {
            if (suffixDataElements == null)
            {
                throw new ArgumentNullException("suffixDataElements");
            }
            else
            {
                for (int i = 0; i < suffixDataElements.Length; i++)
                {
                    if (suffixDataElements[i] == null)
                    {
                        throw new ArgumentNullException("suffixDataElements", "suffixDataElement[" + i.ToString() + "] is null");
                    }
                }
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            // Gets the element at index all zeros, which corresponds to each suffix at its
            // minimum; this element stands for the whole array when checking first characters and
            // setting the initial value.
            int[] index = new int[suffixDataElements.Length];
            for (int i = 0; i < index.Length; i++)
            {
                index[i] = 0;
            }
            m_firstParameter = (ScpiParameter)parameters.GetValue(index);
            Type t = m_firstParameter.GetType();
            foreach (ScpiParameter p in parameters)
            {
                if (p.GetType() != t)
                {
                    throw new ArgumentException("All elements must be of the same type", "parameters");
                }
            }
            ((IArgument)DataElement).Value = ((IArgument)m_firstParameter.DataElement).Value;
            m_numericSuffixes = suffixDataElements;
            m_parameters = parameters;
        }

        /// <summary>
        /// The data element used by this parameter
        /// </summary>
        public new DataElement DataElement
        {
            get
            {
                return base.DataElement;
            }
        }

        internal override bool IsValidFirstChar(char firstCharacter)
        {
            ((ParameterDataElement)DataElement).setByAction = false;
            return m_firstParameter.IsValidFirstChar(firstCharacter);
        }

        private ScpiParameter FindIndexedScpiParameter(UITransaction transaction)
        {
            int[] index = new int[m_numericSuffixes.Length];
            for (int i = 0; i < index.Length; i++)
            {
                // Turns the parsed suffix values into zero-based array indices. For example, a
                // suffix of 3 with MinValue 1 selects index 2. An out-of-range index makes
                // GetValue throw.
                index[i] = (int)transaction.GetValue(m_numericSuffixes[i]) - m_numericSuffixes[i].MinValue;
            }
            ScpiParameter p = (ScpiParameter)m_parameters.GetValue(index);
            return p;
        }

        internal override void ParseParameter(ScpiReader reader, UITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            // The suffix values must already be in the transaction, so the header has to be parsed
            // before this parameter.
            ScpiParameter currentParameter = FindIndexedScpiParameter(transaction);
            //use code in the indexed element
            currentParameter.ParseParameter(reader, transaction);
            //obtain the results
            object value = transaction.GetValue(currentParameter.DataElement);
            //give results to the parent element
            transaction.AddValue(DataElement, value);
        }

        internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            // The response comes from the parameter chosen by the current suffixes; its element is
            // filled in from the combined element before it is formatted.
            ScpiParameter currentParameter = FindIndexedScpiParameter(transaction);
            DataElement childElement = currentParameter.DataElement;

            //transaction may already contain data if it was a combined UI element but it wasn't used for this value
            //therefore initialize it from default if no events set it or update it with the most recent event
            if (transaction.GetValue(childElement) == null)
            {
                //we don't set default events by this point because with a combined UI action there would be a collision
                transaction.AddValue(childElement, transaction.GetValue(DataElement));
            }
            else if (((ParameterDataElement)DataElement).setByAction)
            {
                //attempt to add the to the transaction.  If setByAction == false then childElement was already
                //set by default, not by this action
                transaction.SetValue(childElement, transaction.GetValue(DataElement));
            }

            //use code in the indexed element
            currentParameter.FormatResponse(writer, transaction);
        }

        /// <summary>
        /// Combined element for all indexed parameters. It keeps their elements and records with
        /// setByAction whether a SetValue has happened since the last first-character check.
        /// </summary>
        internal class ParameterDataElement : DataElement
        {
            DataElement[] dataElements;
            internal bool setByAction = false;

            internal DataElement[] DataElements
            {
                get { return dataElements; }
            }

            public ParameterDataElement(Array parameters)
                : base(new Object())
            {
                if (parameters == null)
                {
                    throw new ArgumentNullException("parameters");
                }
                dataElements = new DataElement[parameters.Length];

                int i = 0;
                foreach (ScpiParameter p in parameters)
                {
                    dataElements[i] = p.DataElement;
                    i++;
                }
            }

            /// <summary>
            /// Values pass through unchanged, since the actual type depends on the indexed
            /// parameter.
            /// </summary>
            internal override object Downcast(object valueToCast)
            {
                return valueToCast;
            }

            internal override object Upcast(object valueToCast)
            {
                return valueToCast;
            }

            internal override void SetValue(object newValue, SessionId sessionId)
            {
                // The flag is set before the base call, so it is already set even if the base
                // SetValue throws.
                this.setByAction = true;
                base.SetValue(newValue, sessionId);
            }
        }
    }
}
