using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.UI;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// This class represents a SCPI based name.  Its special characteristic is that is has both
	/// a short form and a long form simultaneously.  The short form is completely upper case.
	/// The long form is mixed-case, with the short form embedded within it.
	/// </summary>
	public class ScpiName : UIName
	{
        /// <summary>
        /// Both forms are validated. The long form is upper-cased with the SCPI culture before it
        /// is checked.
        /// </summary>
        internal ScpiName(string shortForm, string longForm, bool isUnit, string context)
            :
            base
            (
            CheckScpiName(ExtractShortForm(shortForm, longForm, isUnit), isUnit, context),
            CheckScpiName(longForm.ToUpper(Scpi.Scpi.CultureInfo), isUnit, context),
            isUnit
            )
        {
        }

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="mixedName">
        /// The mixed case name.  The short form is derived from
        /// the upper case characters.
        /// </param>
        public ScpiName(string mixedName)
            :
            this((string) null, mixedName, false, "Node")
        {
        }

        internal string SyntaxDescription()
        {
            string result = this.ShortForm;
            if (this.LongForm != this.ShortForm)
            {
                StringBuilder buf = new StringBuilder();
                // Trailing digits of the short form are split off, but ix stops at 1, so the first
                // character is never treated as a digit suffix.
                int ix = this.ShortForm.Length - 1;
                while (ix > 0 && Char.IsDigit(this.ShortForm[ix]))
                {
                    buf.Insert(0, this.ShortForm[ix]);
                    ix--;
                }
                string shortPrefix = buf.ToString();
                result = this.ShortForm.Substring(0, ix + 1);
                // When the long form extends the short stem and ends with the same digits, it is
                // shown as a single mixed-case word, for example FREQ with FREQUENCY gives
                // FREQuency. Otherwise the result uses the stem|long alternative form.
                if (this.LongForm.StartsWith(result)
                    && this.LongForm.EndsWith(shortPrefix))
                {
                    string suffix = this.LongForm.Remove(0, result.Length);
                    suffix = suffix.ToLower(Scpi.Scpi.CultureInfo);
                    result += suffix;
                }
                else
                {
                    result = result + shortPrefix + "|" + this.LongForm;
                }
            }
            return result;
        }

        private static string ExtractShortForm(string shortForm, string mixedName, bool isUnit)
        {
            // An explicit short form is used exactly as given.
            if (shortForm != null)
            {
                return shortForm;
            }

            if (mixedName == null)
            {
                throw new ArgumentNullException("mixedName", mixedName);
            }

            // An empty name is accepted only for units. Anything else fails the upper-case check
            // below.
            if (mixedName.Length == 0)
            {
                if (isUnit)
                {
                    return mixedName;
                }
            }

            int upperCaseEnd;
            for (upperCaseEnd = 0; upperCaseEnd < mixedName.Length; upperCaseEnd++)
            {
                char c = mixedName[upperCaseEnd];
                if (!Char.IsUpper(c) && !Char.IsDigit(c))
                {
                    break;
                }
            }

            // The leading run counts upper-case letters and digits. It must contain at least one
            // character.
            if (upperCaseEnd < 1)
            {
                throw Utilities.CreateArgumentOutOfRangeException
                    (
                    "mixedName",
                    mixedName,
                    "Must begin with at least one upper case letter."
                    );
            }


            for (int ix = upperCaseEnd; ix < mixedName.Length; ix++)
            {
                // A second upper-case run after lower-case text makes the short form the whole
                // name in upper case.
                if (Char.IsUpper(mixedName[ix]))
                {
                    // At least two upper case letters should just be treated
                    // as a prefix and suffix instead of a mixed case string.
                    return mixedName.ToUpper();
                }
            }

            StringBuilder suffix = new StringBuilder();
            // Trailing digits are carried into the short form, for example Input2 gives I2. The
            // loop never reaches upperCaseEnd.
            for (int ix = mixedName.Length - 1; ix > upperCaseEnd; ix--)
            {
                if (!Char.IsDigit(mixedName[ix]))
                {
                    break;
                }
                suffix.Insert(0, mixedName[ix]);
            }

            //
            // 'mixedName' has exactly one upper case, so 
            // we use the special case.
            //
            string shortSuffix = suffix.ToString();
            return mixedName.Substring(0, upperCaseEnd)
                + shortSuffix;
        }

        private static string CheckScpiName(string name, bool isUnit, string context)
        {
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (!Char.IsUpper(c))
                {
                    // The first character must be upper case. After it, digits and '_' are
                    // allowed, and units may also use '/', '.' and '-'.
                    if (i == 0
                        || (
                        !Char.IsDigit(c)
                        && c != '_'
                        && (!isUnit || (c != '/' && c != '.' && c != '-'))
                        )
                    )
                    {
                        throw new ArgumentException(
                            String.Format("Scpi name '{0}' on {1} is not valid.", name, context)
                            );
                    }
                }
            }
            return name;
        }
    }
}
