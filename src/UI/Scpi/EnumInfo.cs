/*
 * Builds per-enum lookup tables by reflection so values can be matched to SCPI and GUI names.
 * EnumInfo wraps each public static field of an enum type in an EnumMember and indexes the members
 * three ways: by value, by SCPI short and long names, and by GUI short name. EnumMember reads the
 * field's custom attributes. When a ScpiNameAttribute or GuiNameAttribute is missing, it infers
 * one from the field name and appends it to its own attribute list, so later attribute lookups
 * find it. GetInfo caches one EnumInfo per type in a static table. GetEnumMember builds a fresh,
 * uncached EnumInfo on each call.
 */
namespace Agilent.Cdf.Api.UI.Scpi
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using Agilent.Cdf.Api;
    using Agilent.Cdf.Api.UI.UIAdapters;

    /// <summary>
    /// Provides a consolidated description of an enum type.
    /// </summary>
    class EnumInfo : ICollection
    {
        /// <summary>
        /// Keyed by enum Type and shared by every caller of GetInfo. Because the key is the type
        /// alone, the mustBeUnit check only runs when the entry is first built.
        /// </summary>
        static IDictionary s_cache = new Hashtable();
        /// <summary>
        /// Indexed by (int)EnumFormat. The constructor fills exactly the Scpi and Gui slots, so
        /// both of those values must fall in 0..1.
        /// </summary>
        IDictionary[] m_nameToMember;
        Type m_enumType;
        /// <summary>
        /// Maps an enum value to the first member found with that value. Later fields sharing the
        /// same underlying value stay in m_members but are not reachable through the value indexer.
        /// </summary>
        IDictionary m_enumToMember = new ListDictionary();
        /// <summary>
        /// Holds every field in GetFields order, including members with duplicate values; the
        /// ICollection members enumerate this array.
        /// </summary>
        EnumMember[] m_members;
        bool m_isUnit;

        EnumInfo(Type enumType, bool mustBeUnit)
        {
            m_enumType = enumType;
            // The attribute may be inherited (inherit is true). The result is passed to each
            // EnumMember, so unit-ness is decided per enum, not per member.
            m_isUnit = enumType.GetCustomAttributes(typeof(UnitListAttribute), true).Length > 0;

          if (mustBeUnit && !m_isUnit)
            {
                throw new ArgumentException(String.Format("Enum {0}.{1} must have a UnitList attribute.", m_enumType.Namespace, m_enumType.Name));
            }

            // Static and Public limit the result to the enum's named constants and exclude the
            // instance value field.
            FieldInfo[] fields = m_enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            m_members = (EnumMember[])Array.CreateInstance(typeof(EnumMember), fields.Length);
            IDictionary scpiNameToMember = new ListDictionary();
            IDictionary guiNameToMember = new ListDictionary();
            for (int index = 0; index < fields.Length; ++index)
            {
                EnumMember member = new EnumMember(fields[index], m_isUnit);
                m_members[index] = member;
                // Keeps the first member with a given value and skips later duplicates instead of
                // throwing.
                if (!m_enumToMember.Contains(member.Value))
                {
                    m_enumToMember.Add(member.Value, member);
                }

                // Reading GuiName forces its lazy creation, inferring a GUI name from the SCPI
                // name when the field has no GuiNameAttribute.
                if (member.GuiName != null)
                {
                    // Only the GUI short form is indexed, while SCPI names register both forms
                    // below.
                    AddName(guiNameToMember, member.GuiName.ShortForm, member);
                }

                foreach (ScpiName scpiName in member.ScpiNames)
                {
                    // Short and long forms share one table. AddName tolerates a form that repeats
                    // for the same member, such as a short form equal to the long form, but throws
                    // when two members claim the same string.
                    AddName(scpiNameToMember, scpiName.ShortForm, member);
                    AddName(scpiNameToMember, scpiName.LongForm, member);
                }
            }

            m_nameToMember = new IDictionary[2];
            m_nameToMember[(int)EnumFormat.Scpi] = scpiNameToMember;
            m_nameToMember[(int)EnumFormat.Gui] = guiNameToMember;
        }

        /// <summary>
        /// Returns the cached EnumInfo for the type, building and storing it on first use. A
        /// constructor exception leaves nothing cached.
        /// </summary>
        public static EnumInfo GetInfo(Type enumType, bool mustBeUnit)
        {
            EnumInfo info = (EnumInfo)s_cache[enumType];
            if (info == null)
            {
                s_cache[enumType] = info = new EnumInfo(enumType, mustBeUnit);
            }

            return info;
        }

        public static EnumMember GetEnumMember(Enum enumValue, bool mustBeUnit)
        {
            // Builds a new EnumInfo on every call. The indexer returns null when the value matches
            // no declared field, for example a combined flags value.
            return new EnumInfo(enumValue.GetType(), mustBeUnit)[enumValue];
        }

        /// <summary>
        /// Inserts name into dictionary for member. Re-adding the same name for the same member is
        /// ignored, while a different member already holding the name causes an ArgumentException
        /// naming both members. Matching uses the dictionary's default, case-sensitive string
        /// equality.
        /// </summary>
        static void AddName(IDictionary dictionary, string name, EnumMember member)
        {
            EnumMember prevMember = (EnumMember)dictionary[name];
            if (prevMember == null)
            {
                dictionary.Add(name, member);
            }
            else if (prevMember != member)
            {
                string msg = string.Format("The members {0} and {1} of enum {2} " +
                    "both define the same name {3}.", prevMember.Name, member.Name, member.Value.GetType(), name);
                throw new ArgumentException(msg, "name");
            }
        }

        public EnumMember this[Enum enumValue]
        {
            // Returns null when no member has that value.
            get { return (EnumMember)m_enumToMember[enumValue]; }
        }

        public bool IsUnit
        {
            get { return m_isUnit; }
        }
        /// <summary>
        /// Exact-name lookup. SCPI input is upper-cased with Scpi.CultureInfo before matching,
        /// while GUI input is matched exactly as given. Returns null when nothing matches.
        /// </summary>
        public EnumMember Find(string identifierName, EnumFormat ui)
        {
            if (ui == EnumFormat.Scpi)
            {
                identifierName = identifierName.ToUpper(Scpi.CultureInfo);
            }

            return (EnumMember)m_nameToMember[(int)ui][identifierName];
        }

        /// <summary>
        /// Finds the member whose registered name is the longest suffix of identifierName. For
        /// example, with names "V" and "MV" registered and input "10MV", both names end the input,
        /// but "MV" is longer and wins. Returns null when no name is a suffix.
        /// </summary>
        public EnumMember FindTail(string identifierName, EnumFormat ui)
        {
            if (ui == EnumFormat.Scpi)
            {
                identifierName = identifierName.ToUpper(Scpi.CultureInfo);
            }

            EnumMember result = null;
            string longestName = null;
            foreach (DictionaryEntry entry in m_nameToMember[(int)ui])
            {
                string name = (string)entry.Key;
                // Skips names no longer than the current best. A tie keeps the first match in
                // dictionary order.
                if (longestName == null || longestName.Length < name.Length)
                {
                    if (identifierName.EndsWith(name))
                    {
                        result = (EnumMember)entry.Value;
                        longestName = name;
                    }
                }
            }

            return result;
        }

        #region ICollection Members

        /// <summary>
        /// The ICollection members forward to m_members, so enumeration and Count include members
        /// whose values duplicate another's.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_members.GetEnumerator();
        }

        public bool IsSynchronized
        {
            get { return m_members.IsSynchronized; }
        }

        public int Count
        {
            get { return ((ICollection)m_members).Count; }
        }

        public void CopyTo(Array array, int index)
        {
            m_members.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return m_members.SyncRoot; }
        }

        #endregion // ICollection Members
    }

    /// <summary>
    /// Provides a consolidated description of an enum member.
    /// </summary>
    class EnumMember
    {
        /// <summary>
        /// Derives default SCPI and GUI names from an identifier when the field carries no naming
        /// attribute.
        /// </summary>
        class Inferred
        {
            Inferred()
            {
            }

            /// <summary>
            /// Returns the index of the first ASCII a–z character, or -1 when there is none.
            /// </summary>
            static int IndexOfLower(string s)
            {
                return s.IndexOfAny("abcdefghijklmnopqrstuvwxyz".ToCharArray());
            }

            /// <summary>
            /// Builds the SCPI name from the first character, every later uppercase letter, and the
            /// tail after the last uppercase letter, all upper-cased. Lowercase letters between
            /// capitals are dropped. For example, "MaxHold" gives "MHOLD", then "MHOLd". "Power"
            /// gives "POWER", and its fourth letter is a vowel, so it becomes "POWer". "Frequency"
            /// gives "FREQuency".
            /// </summary>
            public static string MixedName(string identifierName)
            {
                StringBuilder result = new StringBuilder();
                if (identifierName.Length > 0)
                {
                    result.Append(char.ToUpper(identifierName[0], Scpi.CultureInfo));
                }

                // Stays 0 when no later letter is uppercase, so the tail taken below is everything
                // after the first character.
                int lastUppercase = 0;
                for (int index = 1; index < identifierName.Length; ++index)
                {
                    if (char.IsUpper(identifierName[index]))
                    {
                        result.Append(char.ToUpper(identifierName[index], Scpi.CultureInfo));
                        lastUppercase = index;
                    }
                }

                string identifierWithoutCaps = identifierName.Substring(lastUppercase + 1);
                result.Append(identifierWithoutCaps.ToUpper(Scpi.CultureInfo));

                string temp = result.ToString();

                // Prepare a two-part, long SCPI name using this approach:
                // The first portion is either:
                //      1.first four letters, up to and including the last non-lowercase letter; or,
                //      2.first three letters, if there are more than four letters and the fourth is a vowel.
                // The second portion is then reminder of the identifierName converted to lowercase.

                int firstShort = IndexOfLower(temp);
                // For identifiers made of ASCII letters, temp is fully upper-cased and holds no
                // a–z, so firstShort is -1 and the four-or-three-letter rule below always decides
                // the split.
                if (firstShort <= 1)
                {
                    firstShort = Math.Min(temp.Length, 4);
                    if (temp.Length > 4 && "AEIOUaeiou".IndexOf(temp[3]) >= 0)
                    {
                        firstShort = 3;
                    }
                }

                string longName = temp.Substring(0, firstShort);
                // Lower-cases everything after the split, turning "FREQUENCY" into "FREQuency".
                longName += temp.Remove(0, firstShort).ToLower(Scpi.CultureInfo);
                return longName;
            }

            public static string GuiName(string name)
            {
                // Keeps the first character and lower-cases the rest, so "FREQuency" becomes
                // "Frequency". An empty name throws from Substring.
                return name.Substring(0, 1) + name.Remove(0, 1).ToLower(CultureInfo.InvariantCulture);
            }
        }

        readonly bool m_isUnit;
        FieldInfo m_field;
        /// <summary>
        /// Starts as the field's own custom attributes. AddAttribute appends inferred naming
        /// attributes, so the indexer sees them afterwards.
        /// </summary>
        object[] m_attributes;
        /// <summary>
        /// Holds the primary SCPI name first, followed by one entry per alias attribute.
        /// </summary>
        ArrayList m_scpiNames;
        /// <summary>
        /// Built lazily by GuiName and then reused.
        /// </summary>
        UIName m_guiName;

        public EnumMember(FieldInfo field, bool isUnit)
        {
            m_field = field;
            m_isUnit = isUnit;
            // The constructor reads attributes first because PopulateScpiNames looks up
            // ScpiNameAttribute through the indexer over this array.
            m_attributes = m_field.GetCustomAttributes(true);

            PopulateScpiNames();
        }

        public Enum Value
        {
            // Reads the static field value through reflection on each access.
            get { return (Enum)m_field.GetValue(null); }
        }

        public string Name
        {
            get { return m_field.Name; }
        }

        /// <summary>
        /// Returns the first attribute assignable to attributeType, in reflection order followed by
        /// any appended inferred attributes. Returns null when none matches.
        /// </summary>
        public Attribute this[Type attributeType]
        {
            get
            {
                foreach (Attribute attribute in m_attributes)
                {
                    if (attributeType.IsAssignableFrom(attribute.GetType()))
                    {
                        return attribute;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Replaces the array with a copy one slot longer, so earlier references to the old array
        /// do not see the new attribute.
        /// </summary>
        void AddAttribute(Attribute attribute)
        {
            Attribute[] x = new Attribute[m_attributes.Length + 1];
            m_attributes.CopyTo(x, 0);
            x[m_attributes.Length] = attribute;
            m_attributes = x;
        }

        /// <summary>
        /// Fills m_scpiNames with the primary name, explicit or inferred from the field name,
        /// followed by aliases. An alias without an explicit ScpiNameAttribute is rejected with
        /// NotSupportedException, because the inferred primary would otherwise pair with
        /// hand-written aliases.
        /// </summary>
        void PopulateScpiNames()
        {
            ScpiNameAttribute name = (ScpiNameAttribute)this[typeof(ScpiNameAttribute)];
            ScpiNameAliasAttribute[] aliases = (ScpiNameAliasAttribute[])
                m_field.GetCustomAttributes(typeof(ScpiNameAliasAttribute), true);
            m_scpiNames = new ArrayList();

            if (name == null)
            {
                if (aliases.Length > 0)
                {
                    string msg = String.Format(
                        "The member {0} of enum {1} has a ScpiNameAliasAttribute without defining a ScpiNameAttribute.",
                        Name,
                        this.Value.GetType());
                    throw new NotSupportedException(msg);
                }

                // Appending the inferred attribute makes later lookups through the indexer find
                // it.
                AddAttribute(name = new ScpiNameAttribute(Inferred.MixedName(m_field.Name)));
            }

            if (name != null)
            {
                m_scpiNames.Add(new ScpiName(
                    name.ShortForm,
                    name.LongForm,
                    m_isUnit,
                    m_field.DeclaringType.Name + "." + m_field.Name));
            }

            foreach (ScpiNameAliasAttribute alias in aliases)
            {
                ScpiName scpiName = new ScpiName(
                    alias.ShortForm,
                    alias.LongForm,
                    m_isUnit,
                    m_field.DeclaringType.Name + "." + m_field.Name);
                m_scpiNames.Add(scpiName);
            }
        }

        public ScpiName ScpiName
        {
            // Returns the primary name. PopulateScpiNames always adds it first, so the list is
            // never empty.
            get { return (ScpiName)ScpiNames[0]; }
        }

        public IList ScpiNames
        {
            get { return m_scpiNames; }
        }

        public UIName GuiName
        {
            get
            {
                if (m_guiName == null)
                {
                    // Inference takes the short and long forms of the primary SCPI name through
                    // Inferred.GuiName, then stores the result as an attribute so the next lookup
                    // finds it directly.
                    GuiNameAttribute name = (GuiNameAttribute)this[typeof(GuiNameAttribute)];
                    if (name == null)
                    {
                        string shortForm = Inferred.GuiName(this.ScpiName.ShortForm);
                        string longForm = Inferred.GuiName(this.ScpiName.LongForm);
                        AddAttribute(name = new GuiNameAttribute(shortForm, longForm));
                    }

                    if (name != null)
                    {
                        m_guiName = new UIName(name.ShortForm, name.LongForm, m_isUnit);
                    }
                }

                return m_guiName;
            }
        }

        /// <summary>
        /// ScpiName is returned as a UIName, so ScpiName derives from UIName. Any EnumFormat other
        /// than Scpi or Gui throws ArgumentOutOfRangeException.
        /// </summary>
        public UIName this[EnumFormat ui]
        {
            get
            {
                switch (ui)
                {
                    case EnumFormat.Scpi:
                        return ScpiName;
                    case EnumFormat.Gui:
                        return GuiName;
                    default:
                        throw new ArgumentOutOfRangeException("ui");
                }
            }
        }

        PrefixNotAllowedAttribute PrefixNotAllowedAttribute
        {
            get
            {
                return (PrefixNotAllowedAttribute)this[typeof(PrefixNotAllowedAttribute)];
            }
        }

        public bool PrefixNotAllowed
        {
            get { return this.PrefixNotAllowedAttribute != null; }
        }

        /// <summary>
        /// Returns the PrefixNotAllowedAttribute exponent, or 0 when the member has no such
        /// attribute.
        /// </summary>
        public int Exponent
        {
            get
            {
                PrefixNotAllowedAttribute pna = this.PrefixNotAllowedAttribute;
                return pna != null ? pna.Exponent : 0;
            }
        }
    }
}
