/*
 * Reads a SCPI expression parameter, a block that starts with '(' and ends at its matching ')',
 * and keeps the text between the outer parentheses as a string. ParseParameter walks the input one
 * character at a time and tracks nesting depth. It copies quoted strings and '#' blocks as whole
 * units, so parentheses inside them do not count toward depth. It constrains the result and adds
 * it to the transaction. FormatResponse puts back the outer parentheses that parsing dropped.
 */
using System;
using System.Text;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary> A block of data used to express that an expression follows. Typically used with calculate commands. </summary>
    public class ExpressionParameter : ScpiParameter
    {
        /// <summary>
        /// Counts the outer parenthesis as level 1, so with the default of 6 an expression may hold
        /// six opening parentheses in total, and a seventh raises the too-many-nests error.
        /// </summary>
        int m_maxDepth = 6;

        /// <summary> Constructor.</summary>
        public ExpressionParameter(StringDataElement dataElement)
            : base(dataElement)
        {
        }

        /// <summary> The maximum depth that will be tolerated. The index starts at one, and the last level must also be closed with a parentheses.</summary>
        public virtual int MaxDepth
        {
            get { return m_maxDepth; }
            set { m_maxDepth = value; }
        }

        /// <summary> Downcasts and returns </summary>
        public StringDataElement DataElement
        {
            get { return (StringDataElement)base.DataElement; }
        }

        /// <summary> Called to see if the first character is the right one to propcess. </summary>
        internal override bool IsValidFirstChar(char firstCharacter)
        {
            return firstCharacter == '(';
        }

        /// <summary> Called to read the parameter. </summary>
        internal override void ParseParameter(ScpiReader reader, UITransaction transaction)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            string value;

            StringBuilder sb = new StringBuilder("");

            bool atEnd = false;
            int depth = 0;

            // Nesting:
            // '(' -> expression
            // '"' -> string
            // '\'' -> character data
            // '#' -> id block

            int c = reader.PeekChar();

            // The leading '(' is only peeked, not consumed. An optional parameter that does not
            // start with '(' reads nothing and uses the current default; a required one fails
            // here.
            if (c != '(')
            {
                if (IsOptional)
                {
                    value = DataElement.CurrentDefaultValue;
                    transaction.AddValue(DataElement, value);
                    return;
                }

                throw new InstrumentException(
                    ScpiStatusNumber.InvalidExpression, 
                    ScpiCustomStrings.ExpressionNoLeadingParenthesis);
            }

            // The outer '(' is consumed but not appended, so the stored value excludes it.
            reader.ReadChar();
            depth = 1;

            while (!atEnd)
            {
                c = reader.PeekChar();

                switch (c)
                {
                    case '(':
                        reader.ReadChar();
                        depth++;
                        // Depth is checked after the increment, so the limit is reached when depth
                        // equals MaxDepth and exceeded only above it.
                        if (depth > this.MaxDepth)
                            throw new InstrumentException(
                                ScpiStatusNumber.InvalidExpression, 
                                ScpiCustomStrings.ExpressionHasTooManyNests);
                        sb.Append((char)c);
                        break;
                    case ')':
                        reader.ReadChar();
                        depth--;
                        // The ')' that brings depth back to zero ends the loop without being
                        // appended, and nothing after it is read.
                        if (depth <= 0)
                        {
                            atEnd = true;
                        }
                        else
                        {
                            sb.Append((char)c);
                        }
                        break;
                    case 34: // "
                    case 39: // '
                        // Copies the opening quote and every character up to the matching quote of
                        // the same kind, then appends the closing quote. The other quote kind,
                        // parentheses and '#' inside are plain text. Reaching end of input or a
                        // newline first raises the not-terminated error.
                        int closer = c;
                        do
                        {
                            reader.ReadChar();
                            sb.Append((char)c);
                            c = reader.PeekChar();
                            if (c == -1 || c == '\n')
                                throw new InstrumentException(
                                    ScpiStatusNumber.InvalidExpression, 
                                    ScpiCustomStrings.ExpressionNotTerminated);
                        } while (c != closer);
                        reader.ReadChar();
                        sb.Append((char)c);
                        break;
                    case '#':
                        reader.ReadChar();
                        sb.Append((char)c);
                        c = reader.PeekChar();

                        // A digit after '#' starts a definite-length block. For "#213" followed by
                        // 13 characters, the digit 2 means two length digits follow, "13" gives
                        // 13, and those 13 characters are then copied whatever they are.
                        if (Char.IsDigit((char)c))
                        {
                            // '0' would mean an indefinite-length block, which is rejected.
                            if (c == '0')
                                throw new InstrumentException(ScpiStatusNumber.InvalidExpression, ScpiCustomStrings.ExpressionNoIndefiniteBlock);

                            reader.ReadChar();
                            sb.Append((char)c);

                            int numberOfD = int.Parse(((char)c).ToString(), Scpi.CultureInfo);
                            int numberOfB = 0;

                            for (int x = 0; x < numberOfD; x++)
                            {
                                c = reader.PeekChar();

                                if (!char.IsDigit((char)c))
                                    throw new InstrumentException(ScpiStatusNumber.InvalidExpression, ScpiCustomStrings.ExpressionInvalidBlock);

                                reader.ReadChar();
                                sb.Append((char)c);

                                // Builds the byte count one decimal digit at a time, for example 1
                                // then 13.
                                numberOfB = 10 * numberOfB + int.Parse(((char)c).ToString(), Scpi.CultureInfo);
                            }

                            for (int x = 0; x < numberOfB; x++)
                            {
                                c = reader.PeekChar();
                                // Only end of input stops a block early; newlines and parentheses
                                // inside the counted characters are copied.
                                if (c == -1)
                                    throw new InstrumentException(
                                        ScpiStatusNumber.InvalidExpression,
                                        ScpiCustomStrings.ExpressionBlockNotTerminated);

                                reader.ReadChar();
                                sb.Append((char)c);
                            }
                        }
                        else
                        {
                            char nr = Char.ToUpper((char)c, Scpi.CultureInfo);
                            // Only the base letter after '#' is consumed here. The digits that
                            // follow are read by the default case as ordinary characters.
                            if (nr == 'H' || nr == 'Q' || nr == 'B')
                            {
                                reader.ReadChar();
                                sb.Append((char)c);
                                break;
                            }
                            else
                            {
                                throw new InstrumentException(ScpiStatusNumber.InvalidExpression, ScpiCustomStrings.ExpressionNondecimalMissingBQH);
                            }
                        }
                        break;
                    default:
                        // Only printable ASCII from 32 to 126 is accepted. End of input (-1) and
                        // newline also land here, so an expression that never closes fails with
                        // the illegal-character error.
                        if (c < 32 || c > 126)
                            throw new InstrumentException(ScpiStatusNumber.InvalidExpression, ScpiCustomStrings.ExpressionIllegalCharacter);

                        reader.ReadChar();
                        sb.Append((char)c);
                        break;
                }
            }

            // The data element may adjust the collected text for this session before it is stored.
            value = DataElement.Constrain(sb.ToString(), transaction.SessionId);
            transaction.AddValue(DataElement, value);
        }

        /// <summary> Called to show the parameter in a query response. </summary>
        internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            object valueObj = transaction.GetValue(DataElement);
            // For a stored value "A+(B)" the response is "(A+(B))".
            writer.Write("(" + valueObj.ToString() + ")");
        }
    }
}
