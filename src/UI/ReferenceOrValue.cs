/*
 * Holds either a fixed value or a DataElement. When it holds an element, Value reads the element's
 * current value and ValueChanged follows the element's Invalidated event. Subclasses add typed
 * access and a Create factory.
 */
using System;
namespace Agilent.Cdf.Api.UI
{
    public abstract class ReferenceOrValue
    {
        private object m_object;
        private DataElement m_element;

        protected ReferenceOrValue(object obj)
        {
            this.m_object = obj;
            // The as-cast gives null for anything that is not a DataElement, so IsDynamic is false
            // and Value returns the stored object unchanged.
            this.m_element = obj as DataElement;
        }

        public abstract ReferenceOrValue Create(object obj);

        public bool IsDynamic
        {
            get
            {
                return null != this.m_element;
            }
        }

        public event EventHandler ValueChanged
        {
            // For a fixed value, adding or removing a handler does nothing, because a constant
            // never raises a change.
            add { if (this.IsDynamic) { this.m_element.Invalidated += value; } }
            remove { if (this.IsDynamic) { this.m_element.Invalidated -= value; } }
        }

        public object Value
        {
            get
            {
                if (this.IsDynamic)
                {
                    return ((IArgument)this.m_element).Value;
                }
                return this.m_object;
            }
        }

        protected DataElement DataElement
        {
            get { return this.m_element; }
        }
    }
}
