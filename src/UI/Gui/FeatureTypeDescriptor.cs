/*
 * Holds a fixed array of feature property descriptors and hands it to the component model through
 * ICustomTypeDescriptor, so consumers enumerate these descriptors instead of the reflected members
 * of this class. The public GetProperties and the explicit interface GetProperties overloads all
 * expose the same array. Most other interface members return null, event lookups fall back to
 * TypeDescriptor, and the descriptor names itself as the owner of every property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Agilent.Cdf.Api.UI.Gui
{
    /// <summary>
    /// A feature property represents a displayable value.
    /// </summary>
    public sealed class FeatureTypeDescriptor : ICustomTypeDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the FeatureTypeDescriptor class
        /// </summary>
        /// <param name="list">List of properties associated with this descriptor.</param>
        public FeatureTypeDescriptor(Collection<FeaturePropertyDescriptor> list)
        {
            // A null list leaves m_properties null, so the public GetProperties then returns null.
            if (list != null)
            {
                // The descriptors are copied into a new array, so adding to or removing from the
                // caller's collection later does not change this descriptor; the descriptor
                // objects themselves are shared.
                m_properties = new FeaturePropertyDescriptor[list.Count];
                list.CopyTo(m_properties, 0);
            }
        }

        /// <summary>
        /// Gets and sets the default property for the feature.
        /// </summary>
        public FeaturePropertyDescriptor DefaultProperty
        {
            get { return m_defaultProperty; }
            set { m_defaultProperty = value; }
        }

        /// <summary>
        /// Get all the feature properties
        /// </summary>
        public FeaturePropertyDescriptor[] GetProperties()
        {
            // Returns the internal array itself, so writing into it changes what the interface
            // GetProperties reports.
            return m_properties;
        }

        #region Not Implemented Descriptor members.

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return null;
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return null;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return null;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return null;
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            // Passing true tells TypeDescriptor not to consult a custom type descriptor, which
            // keeps it from calling back into this implementation.
            return TypeDescriptor.GetEvents(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties(new Attribute[0]);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; each call wraps the same array in a new collection.
            return new PropertyDescriptorCollection(m_properties);
        }

        Object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every property resolves to this descriptor as its owning component.
            return this;
        }

        #endregion Not Implemented Descriptor members.

        #region Private Data

        private FeaturePropertyDescriptor[] m_properties;
        /// <summary>
        /// Written and read only through DefaultProperty.
        /// </summary>
        private FeaturePropertyDescriptor m_defaultProperty;

        #endregion Private Data
    }
}
