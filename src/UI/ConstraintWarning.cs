using System;

namespace Agilent.Cdf.Api.UI
{
	// This file contains obsolete classes that must be defined when you use
	// MessageExchange msgx program to generate devcomp_Api.def from
	// objects_Api.msg.
	// These classes were used in objects.msg until version 3.1.11303.9350
	// To allow for binary compatibility you must keep
	// objects.msg from version 3.1.11303.9350 or later (which will keep this class).

    /// <summary>
    /// Allows the creation of multiple obsolete warning exceptions before
    /// throwing.
    /// </summary>
    [Obsolete("All uses of ConstraintWarningCollection have been replaced by " +
		"SessionId.", true)]
	public class ConstraintWarningCollection
	{
		/// <summary>
		/// Creates a new <see cref="ConstraintWarningCollection"/>.
		/// </summary>
		public ConstraintWarningCollection()
		{
		}
	}

	/// <summary>
	/// A non-fatal error, such that the instrument can still be controlled.
	/// </summary>
	[Obsolete("You should now publish directly to your SessionId instead of " +
		"creating a ConstraintWarning.", true)]
	public class ConstraintWarning
	{
		/// <summary>
		/// Creates a new <see cref="ConstraintWarning"/> with default constructor.
		/// </summary>
		public ConstraintWarning()
		{
		}
	}


	/// <summary>
	/// A type of warning that when encountered does not require that a GUI
	/// error dialog be displayed by the user interface.
	/// </summary>
	[Obsolete("You should now publish directly to your SessionId instead of "+
		"creating a ConstraintWarning.", true)]
	public class RecoverableConstraintWarning
	{
		/// <summary>
		/// Creates a new <see cref="RecoverableConstraintWarning"/>.
		/// </summary>
		public RecoverableConstraintWarning()
		{
		}
	}


	/// <summary>
	/// An obsolete recoverable constraint exception.
	/// </summary>
	[Obsolete("Use ConstraintException instead.", true)]
	public class RecoverableConstraintException
	{
		/// <summary>
		/// Creates a new <see cref="RecoverableConstraintException"/>.
		/// </summary>
		public RecoverableConstraintException()
		{
		}
	}
}
