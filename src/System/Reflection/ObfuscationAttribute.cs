using System;

namespace System.Reflection
{
    //
    // Summary:
    //     Controls obfuscation (that is, renaming, code removal, and so on) of an
    //     assembly or type members.
    [AttributeUsage(AttributeTargets.Delegate |
      AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Struct |
      AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Method |
      AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.Property
        | AttributeTargets.Assembly,
      AllowMultiple = true,
      Inherited = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class ObfuscationAttribute : Attribute
    {
        //
        // Summary:
        //     Initializes a new instance of the System.Reflection.ObfuscationAttribute
        //     class.
        public ObfuscationAttribute()
        {
        }

        /// <summary>
        /// Backing fields for the properties below. Nothing in this class acts on them.
        /// </summary>
        private bool m_exclude;
        private bool m_applyToMembers = true;
        private string m_feature;
        private bool m_stripAfterObfuscation;

        //
        // Summary:
        //     Gets or sets a value indicating whether obfuscation of all members of the
        //     assembly is required.
        //
        // Returns:
        //     true if all members of the assembly should be obfuscated; otherwise, false.
        public bool ApplyToMembers
        {
            // Plain stored value that the attribute's consumer reads.
            get
            {
                return m_applyToMembers;
            }
            set
            {
                m_applyToMembers = value;
            }
        }

        //
        // Summary:
        //     Gets or sets a Boolean value indicating whether obfuscation is required
        //     for the attribute target.
        //
        // Returns:
        //     true if obfuscation is required for the attribute target; otherwise, false.
        public bool Exclude
        {
            // Plain stored value, false unless it is set.
            get
            {
                return m_exclude;
            }
            set
            {
                m_exclude = value;
            }
        }
        //
        // Summary:
        //     Gets or sets an arbitrary string value.
        //
        // Returns:
        //     An arbitrary string value that corresponds to a particular obfuscation mode.
        public string Feature
        {
            // Free-form mode string, null unless it is set.
            get
            {
                return m_feature;
            }
            set
            {
                m_feature = value;
            }
        }

        //
        // Summary:
        //     Gets or sets a value indicating whether the metadata should be stripped after
        //     obfuscation.
        //
        // Returns:
        //     true if the metadata should be stripped after obfuscation; otherwise, false.
        public bool StripAfterObfuscation
        {

            // Plain stored value, false unless it is set.
            get
            {
                return m_stripAfterObfuscation;
            }
            set
            {
                m_stripAfterObfuscation = value;
            }
        }
    }
}
