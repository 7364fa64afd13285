using System;
using System.Collections.Generic;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A data element holding one value of an enum type, the type of its default value; used for
	/// SCPI character data and choice lists on the screen. Each value can be disabled on its own
	/// through its disable group member.
	/// </summary>
	public class EnumDataElement : DataElement
	{
		// One member per value, created when first asked for.
		private Dictionary<Enum, AsynchronousDisableGroupMember> m_valueMembers;

		/// <summary>
		/// Creates an element whose value is <paramref name="defaultValue"/>; its type is the
		/// type of every value this element takes.
		/// </summary>
		public EnumDataElement(Enum defaultValue)
			: base(defaultValue)
		{
		}

		/// <summary>
		/// The element's value.
		/// </summary>
		internal new Enum Value
		{
			get { return (Enum)base.Value; }
			set { base.Value = value; }
		}

		/// <summary>
		/// The value taken after *RST.
		/// </summary>
		internal new Enum CurrentDefaultValue
		{
			get { return (Enum)base.CurrentDefaultValue; }
		}

		/// <summary>
		/// Refuses (throws) a value of another type, a value that the enum does not define and a
		/// value whose disable group member is disabled.
		/// </summary>
		internal override object Constrain(object valueToConstrain, SessionId sessionId)
		{
			Enum value = (Enum)base.Constrain(valueToConstrain, sessionId);
			if (!Enum.IsDefined(value.GetType(), value))
			{
				throw new ConstraintException(ScpiStatusNumber.IllegalParameterValue,
					DataAccessCustomStrings.NotAValidChoice, value.ToString());
			}
			AsynchronousDisableGroupMember member = GetDisableGroupMember(value);
			if (!member.IsEnabled())
			{
				throw new ConstraintException(ScpiStatusNumber.SettingsConflict);
			}
			return value;
		}

		/// <summary>
		/// Constrains an enum value; see <see cref="Constrain(object, SessionId)"/>.
		/// </summary>
		public Enum Constrain(Enum valueToConstrain, SessionId sessionId)
		{
			return (Enum)Constrain((object)valueToConstrain, sessionId);
		}

		/// <summary>
		/// The member that disables <paramref name="value"/>; null for a value that the enum does
		/// not define.
		/// </summary>
		public AsynchronousDisableGroupMember GetDisableGroupMember(Enum value)
		{
			if (value == null || !Enum.IsDefined(value.GetType(), value))
			{
				return null;
			}
			lock (this)
			{
				if (m_valueMembers == null)
				{
					m_valueMembers = new Dictionary<Enum, AsynchronousDisableGroupMember>();
				}
				AsynchronousDisableGroupMember member;
				if (!m_valueMembers.TryGetValue(value, out member))
				{
					member = new AsynchronousDisableGroupMember();
					m_valueMembers.Add(value, member);
				}
				return member;
			}
		}

		/// <summary>
		/// Character data starts with a letter.
		/// </summary>
		internal override bool IsValidFirstChar(char ch)
		{
			return char.IsLetter(ch);
		}

		internal override object Downcast(object value)
		{
			return (Enum)value;
		}

		internal override object Upcast(object value)
		{
			return (Enum)value;
		}
	}
}
