using System;


namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// A structure that describes the capability constraints of a modeling algorithm.
    /// </summary>
    /// <typeparam name="T">the parameter type for which the capabilites are described</typeparam>
    public struct Capability<T> where T : struct
    {
        private string m_parameterName;
        private T m_minValue;
        private T m_maxValue;
        private T m_precision;
        private T m_resolution;

        /// <summary>
        /// Construct a Capability.
        /// </summary>
        /// <param name="parameterName">the name of the parameter.</param>
        /// <param name="minValue">the minimum value</param>
        /// <param name="maxValue">the maximum value</param>
        /// <param name="precision">the precision</param>
        /// <param name="resolution">the resolution</param>
        public Capability(string parameterName, T minValue, T maxValue, T precision, T resolution)
        {
            this.m_parameterName = parameterName;
            this.m_minValue = minValue;
            this.m_maxValue = maxValue;
            this.m_precision = precision;
            this.m_resolution = resolution;
        }

        #region public string ParameterName
        /// <summary>
        /// Gets the Parameter Name associated with this <see cref="Capability&lt;T&gt;"/> 
        /// structure.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return this.m_parameterName;
            }
        }
        #endregion

        #region public T MinimumValue
        /// <summary>
        /// Gets the minimum value associated with this 
        /// <see cref="Capability&lt;T&gt;"/> structure.
        /// </summary>
        public T MinimumValue
        {
            get
            {
                return this.m_minValue;
            }
        }
        #endregion

        #region public T MaximumValue
        /// <summary>
        /// Gets the maximum value associated with this 
        /// <see cref="Capability&lt;T&gt;"/> structure.
        /// </summary>
        public T MaximumValue
        {
            get
            {
                return this.m_maxValue;
            }
        }
        #endregion

        #region public T Precision
        /// <summary>
        /// Gets the precision associated with this 
        /// <see cref="Capability&lt;T&gt;"/> structure.
        /// </summary>
        public T Precision
        {
            get
            {
                return this.m_precision;
            }
        }
        #endregion

        #region public T Resolution
        /// <summary>
        /// Gets the resolution associated with this 
        /// <see cref="Capability&lt;T&gt;"/> structure.
        /// </summary>
        public T Resolution
        {
            get
            {
                return this.m_resolution;
            }
        }
        #endregion

        #region Object overrides
        /// <summary>
        /// These only pass through to ValueType, which compares field by field.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
