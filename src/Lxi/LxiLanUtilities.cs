using System;
using System.Globalization;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// Navigation bar of the web interface, holding its buttons.
    /// </summary>
    public sealed class NavigationBar
    {
        private System.Collections.ArrayList m_buttons;
        private bool m_firstButton;
        private bool m_helpAdded;
        /// <summary>Creates a NavigationBar object.</summary>
        public NavigationBar()
        {
            System.Collections.ArrayList localButtonsArr = new System.Collections.ArrayList();
            // The synchronized wrapper gives the SyncRoot that AddButton and GetButtons lock on,
            // so their checks and the add happen as one step.
            m_buttons = System.Collections.ArrayList.Synchronized(localButtonsArr);
            m_buttons.Add(new NavigationBarButton("home.asp", "navbar/welcome", "Welcome to the Web Interface", NavigationBarButtonType.Welcome, NavigationBarButtonFunction.MainWindow));
            // The Welcome button is already in the list, so the first AddButton call supplies the
            // second button.
            m_firstButton = true;
        }
        /// <summary>Adds a button to this toolbar.</summary>
        /// <param name="button">The button to add to this navigation bar.</param>
        public void AddButton(NavigationBarButton button)
        {
            if (button == null)
            {
                return;
            }

            lock (m_buttons.SyncRoot)
            {
                // Only the first call may add a WebControl button; every later WebControl is
                // rejected, so it can only sit right after Welcome.
                if (m_firstButton)
                {
                    m_firstButton = false;
                }
                else if (button.Type == NavigationBarButtonType.WebControl)
                {
                    throw new System.InvalidOperationException("A Web Control navigation bar button can only appear as the second button in the navigation bar.");
                }
                // After a Help button is added, any further button of any type throws, which keeps
                // Help last and unique.
                if (button.Type == NavigationBarButtonType.Help)
                {
                    if (m_helpAdded)
                    {
                        throw new System.InvalidOperationException("A help button has already been added.");
                    }
                    m_helpAdded = true;
                }
                else
                {
                    if (m_helpAdded)
                    {
                        throw new System.InvalidOperationException("The help button must be the last button in the navigation bar.");
                    }
                }
                m_buttons.Add(button);
            }
        }
        /// <summary>Returns buttons that have been added to this toolbar.</summary>
        /// <returns>An array of the buttons of this navigation bar.</returns>
        public NavigationBarButton[] GetButtons()
        {
            lock (m_buttons.SyncRoot)
            {
                // A bar is only returned complete; calling this before a Help button is added
                // always throws.
                if (!m_helpAdded)
                {
                    throw new System.InvalidOperationException("The navigation bar must contain a help button.");
                }
                // Copies under the lock so the array is a snapshot that later additions do not
                // change.
                NavigationBarButton[] buttons = new NavigationBarButton[m_buttons.Count];
                int count = 0;
                foreach (NavigationBarButton button in m_buttons)
                {
                    buttons[count++] = button;
                }
                return buttons;
            }
        }
    }

    /// <summary>
    /// Util class to support LAN Configuration functionality.
    /// </summary>
    public sealed class LxiLanUtilities
    {
        #region constructor
        internal LxiLanUtilities()
        {
        }
        #endregion

        #region private
        #region Helper Methods
        /// <summary>
        /// Get the ILxiRequired Interface
        /// </summary>
        /// <returns>The requested interface.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", 
            Justification="This would do not damage and besides they could call COM directly without this hassle")]
        static private Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired GetILxiRequired()
        {
            // Create the LxiRequired COM object.
            Type LxiRequiredType = System.Type.GetTypeFromProgID("AgilentLxiWebComServer.LxiRequired");
            Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired lxiRequiredObject 
                = (Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired)Activator.CreateInstance(LxiRequiredType);

            return lxiRequiredObject;
        }
        #endregion
        #endregion

        #region public
        #region Static methods
        /// <summary>
        /// Configure the host for LAN Configuration (LXI Settings).
        /// </summary>
        static public void LanConfigurationInitialize()
        {
            // Get the ILxiRequired interface.
            Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired ILxiRequiredImplement = GetILxiRequired();

            // Call the ILxiRequired interface to restore the factory defaults on the host.
            ILxiRequiredImplement.DoFactoryDefaults();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the password for the LAN Configuration pages.
        /// </summary>
        static public string Password
        {
            get
            {
                // Accesses the ILxiRequired Interface which accesses the middleware's COM server interface for LxiRequired.
                Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired ILxiRequiredImplement = GetILxiRequired();

                return ILxiRequiredImplement.Password;
            }
            set
            {
                // Accesses the ILxiRequired Interface which accesses the middleware's COM server interface for LxiRequired.
                Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired ILxiRequiredImplement = GetILxiRequired();

                ILxiRequiredImplement.Password = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the password is active on the LAN Configuration pages.
        /// </summary>
        static public bool PasswordCheck
        {
            get
            {
                // Accesses the ILxiRequired Interface which accesses the middleware's COM server interface for LxiRequired.
                Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired ILxiRequiredImplement = GetILxiRequired();

                return ILxiRequiredImplement.PasswordCheck;
            }
            set
            {
                // Accesses the ILxiRequired Interface which accesses the middleware's COM server interface for LxiRequired.
                Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired ILxiRequiredImplement = GetILxiRequired();

                ILxiRequiredImplement.PasswordCheck = value;
            }
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// Accepts a value to be trimmed of extra characters. 
        /// These extra characters, if present, would be quote signs. But you 
        /// could give it a sentence and it would trim the quote characters only.
        /// </summary>
        /// <param name="withQuotes">String to trim of an extra character at it's front and end, if present.</param>
        /// <returns>String without quote signs at its front and end</returns>
        internal static string TrimQuotesFromBothEnds(String withQuotes)
        {
            char[] charToTrim = { '\u0022' };
            // Trims every leading and trailing quote, not just one, for example """a"" becomes a.
            string withoutStartQuote = withQuotes.TrimStart(charToTrim);
            string withoutEndQuote = withoutStartQuote.TrimEnd(charToTrim);

            return withoutEndQuote;
        }

        /// <summary>
        /// Trims the ';' characters used as entry delimiters in the returned string from 
        /// the middleware off the end of a line.
        /// </summary>
        /// <param name="withBackSlashN">String to trim off a character from the end of string</param>
        /// <returns>String without character at the end</returns>
        internal static string TrimEntryDelimiterFromEnd(String withBackSlashN)
        {
            char[] sequenceOfCharsToTrim = { '\u003B' };
            string withoutTrailingCharacter = withBackSlashN.TrimEnd(sequenceOfCharsToTrim);

            return withoutTrailingCharacter;
        }
        /// <summary>
        /// Accepts a value to be trimmed of extra quote signs at its front and end.
        /// You could give it any input and it would trim the quote characters only from input.
        /// </summary>
        /// <param name="input">Input to remove '"' character from</param>
        /// <returns>String without quotes</returns>
        internal static string TrimSlashQuoteFromBothEnds(String input)
        {
            char[] charToTrim = { '\u0022' };
            string withoutStartQuote = input.TrimStart(charToTrim);
            string withoutEndQuote = withoutStartQuote.TrimEnd(charToTrim);

            return withoutEndQuote;
        }

        /// <summary>
        /// Takes a comma and returns a space, does not add or subtract a character.
        /// </summary>
        /// <param name="input">Value potentially containing commas</param>
        /// <returns>The input with each comma replaced by a space</returns>
        static internal string ReplaceCommaWithSpace(string input)
        {
            return input.Replace(',', ' ');
        }
        
        /// <summary>
        /// Counts the number of occurances of a particular character in a string.
        /// </summary>
        /// <param name="c">A particular character.  Like ':'</param>
        /// <param name="s">The input string to check for the count of occurances.</param>
        /// <returns>Count of occurances of a particular character in a string.</returns>
        static internal int CountCharInString(Char c, string s)
        {
            int index = 0;
            int count = 0;
            // IndexOf restarts one past each match so every occurrence is counted; an empty string
            // gives 0.
            while ((index = s.IndexOf(c, index)) != -1)
            {
                ++count;
                ++index;
            }
            return count;
        }

        /// <summary>
        /// Finds the position of the nth occurance of a particular character in a string.
        /// </summary>
        /// <param name="c">A particular character.  Like ':'</param>
        /// <param name="s">The input string to check for the position of a particular occurance.</param>
        /// <param name="index">The number of the occurance to find.</param>
        /// <returns>The index/position of the occurance, or -1 if there is none.</returns>
        static internal int PositionOfNthChar(Char c, string s, int index)
        {
            int loc = 0;
            int count = 0;
            while ((loc = s.IndexOf(c, loc)) != -1)
            {
                ++count;
                if (count == index)
                {
                    return loc;
                }
                ++loc;
            }
            // Reached only when fewer than index occurrences exist, where loc is -1.
            return loc;
        }

        /// <summary>
        /// Removes everything from the second colon on when the string holds exactly two colons.
        /// </summary>
        /// <param name="input">The input string from which to remove a trailing ':00'</param>
        /// <returns>A string without the tailing ':00'</returns>
        static internal string RemoveSecondColon2Zeroes(string input)
        {
            int occurances = CountCharInString(':', input);
            // Only exactly two colons are handled, for example "19:53:21" becomes "19:53"; any
            // other count is returned unchanged.
            if (occurances != 2)
            {
                return input;
            }
            int position = PositionOfNthChar(':', input, 2);
            input = input.Remove(position, (input.Length - position));
            return input;
        }
        /// <summary>
        /// Engineering formatting is not implemented on Windows CE.
        /// </summary>
        /// <param name="temp">The number to convert.</param>
        /// <returns>A message that the formatter is not implemented on Windows CE.</returns>
        static internal string SmartEngineeringFormatter(object temp)
        {
            return "Not implemented on Windows CE";
        }

        /// <summary>
        /// Format a time and date in a middleware expected value.
        /// </summary>
        /// <param name="input">A DateTime object with a local date and time of day</param>
        /// <returns>Middleware compatible string of the date/time input</returns>
        static internal string DateTimeToMiddlewareTime(DateTime input)
        {
            // The invariant culture keeps "/" and ":" literal; a culture-specific separator would
            // break the middleware parsing, for example 2005/11/02,19:53:21.351426.
            return input.ToString("yyyy/MM/dd,HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Returns the difference between two times in a human readible format.
        /// </summary>
        /// <param name="ptpTimeInput">Input from the middleware of the IEEE 1588 clock</param>
        /// <param name="otherTimeInput">Input from any other clock source</param>
        /// <returns>A string in the format of 3 weeks, 4 days, 2 hours, 45 minutes, 17.101 seconds or 
        /// None when there is no difference.</returns>
        static internal string DifferenceBetweenPtpAndOtherTime(string ptpTimeInput, string otherTimeInput)
        {
            string returnValue;
            try
            {
                DateTime ptpTime = MiddlewareTimeToDateTime(TrimQuotesFromBothEnds(ptpTimeInput));
                DateTime otherTime = MiddlewareTimeToDateTime(TrimQuotesFromBothEnds(otherTimeInput));
                TimeSpan difference = ptpTime.Subtract(otherTime);
                // Days is the whole-day part of the span, so 25 days gives 3 weeks and 4 days.
                int weeks = difference.Days/7;
                int days = difference.Days % 7;
                // Only milliseconds are kept, for example 17 s and 101 ms give 17.101.
                double seconds = difference.Seconds + (double)difference.Milliseconds/1000.0;
                returnValue = String.Format("{0}{1}{2}{3}{4}", PluralFormatter(weeks, "week"), PluralFormatter(days, "day"), PluralFormatter(difference.Hours, "hour"), 
                    PluralFormatter(difference.Minutes, "minute"), PluralFormatter(seconds, "second"));
                // Every unit was zero, so PluralFormatter returned only empty strings.
                if (returnValue.Length == 0)
                {
                    returnValue = "None";
                }
                // TrimEnd(null) removes the trailing whitespace left by the ", " after the last
                // unit, so the comma trim below can reach the comma.
                returnValue = returnValue.TrimEnd(null);
                char[] c = {','};
                // PluralFormatter uses absolute values, so the sign of a negative difference is
                // added here once.
                if (difference.TotalMilliseconds < 0)
                {
                    returnValue = "-" + returnValue;
                }
                returnValue = returnValue.TrimEnd(c);
            }
            catch
            {
                string str = String.Format("Unable to calculate the offset. The ptpTime is {0}. The other time is {1}.", ptpTimeInput, otherTimeInput);
                EventLogHelper.WriteEntry(str, EventLogEntryType.Error, 4);
                returnValue = "Unable to calculate the offset.";
            }


            return returnValue;
        }
        /// <summary>
        /// Converts a middleware date and time into a .NET DateTime object with a local date and time of day.
        /// </summary>
        /// <param name="input">Middleware format of a date and time, such as "2005/11/02,19:53:21.351426".</param>
        /// <returns>.NET DateTime object with a local date and time of day.</returns>
        static internal DateTime MiddlewareTimeToDateTime(string input)
        {
            //Example from middleware: 2005/11/02,19:53:21.351426

            //First split the value on ','
            string[] splitDate_Time = input.Split(new char[] { ',' });
            string tempString;
            if (splitDate_Time.Length != 2)
            {
                tempString = String.Format("The DateTime string of {0} is invalid.", splitDate_Time);
                EventLogHelper.WriteEntry(tempString, EventLogEntryType.Error, 4);
                // Malformed input yields the current local time rather than throwing, so callers
                // cannot tell a failure from a real value by the result.
                return DateTime.Now;
            }

            //Then split the value on '/'
            string[] numDateArr = splitDate_Time[0].ToString().Split(new char[] { '/' });
            if (numDateArr.Length != 3)
            {
                tempString = String.Format("The Date string of {0} is invalid.", numDateArr);
                EventLogHelper.WriteEntry(tempString, EventLogEntryType.Error, 4);
                return DateTime.Now;
            }

            //Then split the value on ':'
            string[] timeArr = splitDate_Time[1].Split(new char[] { ':' });
            if (timeArr.Length != 3)
            {
                tempString = String.Format("The Time string of {0} is invalid.", timeArr);
                EventLogHelper.WriteEntry(tempString, EventLogEntryType.Error, 4);
                return DateTime.Now;
            }

            //Then split the value on '.'
            string[] secondsMilliseconds = timeArr[2].Split(new char[] { '.' });
            if (secondsMilliseconds.Length != 2)
            {
                tempString = String.Format("The Seconds string of {0} is invalid.", secondsMilliseconds);
                EventLogHelper.WriteEntry(tempString, EventLogEntryType.Error, 4);
                return DateTime.Now;
            }

            //The middleware may send more digits after the decimal than fit into milliseconds.
            //Only the first 3 digits are kept; fewer digits are a fraction too (".5" is 500 ms).
            secondsMilliseconds[1] = secondsMilliseconds[1].PadRight(3, '0');
            if (secondsMilliseconds[1].Length > 3)
            {
                secondsMilliseconds[1] = secondsMilliseconds[1].Substring(0, 3);
            }

            // Out-of-range fields make the DateTime constructor throw ArgumentOutOfRangeException,
            // and non-numeric text makes Convert throw FormatException.
            DateTime returnValue = new DateTime(Convert.ToInt32(numDateArr[0]), Convert.ToInt32(numDateArr[1]),
                            Convert.ToInt32(numDateArr[2]), Convert.ToInt32(timeArr[0]), Convert.ToInt32(timeArr[1]),
                            Convert.ToInt32(secondsMilliseconds[0]), Convert.ToInt32(secondsMilliseconds[1]));

            return returnValue;
        }

        /// <summary>
        /// Converts a time in the format of hh:mm:ss.ppppppp to a TimeSpan.
        /// </summary>
        /// <param name="input">The time in the format of hh:mm:ss.ppppppp</param>
        /// <returns>The input converted to a TimeSpan.</returns>
        static internal TimeSpan TimeZoneToTimeSpan(string input)
        {
            string[] parts = input.Split(new char[] { ':' }); // 00:00:00.0000000
            string tempString;
            if (parts.Length != 3)
            {
                tempString = String.Format("The timezone string of {0} is invalid.", input);
                EventLogHelper.WriteEntry(tempString, EventLogEntryType.Error, 4);
                // A malformed zone returns a zero span, which cannot be told apart from a real
                // zero offset.
                return new TimeSpan();
            }

            //Hours and minutes do not have decimal values.  Seconds may.  The sign of the hours
            //applies to the minutes and seconds too.
            int sign = parts[0].Trim().StartsWith("-") ? -1 : 1;
            TimeSpan returnValue = new TimeSpan(Convert.ToInt32(parts[0]), sign * Convert.ToInt32(parts[1]),
                            sign * Convert.ToInt32(parts[2].Split(new char[] { '.' })[0]));

            return returnValue;
        }
        #endregion
        #region Helper Methods
        private static string PluralFormatter(double value, string unit)
        {
            // Zero is omitted so only nonzero units appear in the output.
            if (value == 0)
            {
                return String.Empty;
            }
            else if (Math.Abs(value) >= 2)
            {
                return String.Format("{0} {1}s, ", Math.Abs(value), unit);
            }
            return String.Format("{0} {1}, ", Math.Abs(value), unit);
        }
        #endregion
        #endregion
    }

    #region Local exception Class
    /// <summary>
    /// LXI LAN utilities specific exception class
    /// </summary>
    class LxiLanUtilitiesNotImplementedException : System.Exception
    {
        internal LxiLanUtilitiesNotImplementedException(string result, Exception e)
            : base(result, e)
        {
        }
        internal LxiLanUtilitiesNotImplementedException(string result)
            : base(result)
        { }
    }
    #endregion Local exception Class
}
