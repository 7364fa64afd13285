using System;
using Agilent.Cdf.Api.UI;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Adapts user input, in various formats, to a format that can be used to update a DataElement.
    /// </summary>
    public abstract class UIAdapter
    {
        /// <summary>
        /// Never null: enforced by the constructor.
        /// </summary>
        private DataElement m_dataElement;

        protected UIAdapter(DataElement dataElement)
        {
            if (dataElement == null)
            {
                throw new ArgumentNullException("dataElement");
            }
            this.m_dataElement = dataElement;
        }

        /// <exclude />
        protected internal DataElement DataElement
        {
            get { return m_dataElement; }
        }
    }
}
