/*
 * Wraps one ScpiStatusNumber in a struct and repeats each standard status as a constant of that
 * enum type, so a status can be named through InstrumentErrorNumber and still yields the plain
 * ScpiStatusNumber value. Values move in and out through four conversion operators: implicit both
 * ways with ScpiStatusNumber and explicit both ways with int. Each operator only copies or casts
 * the single field. Nothing checks the number, so any value passed in is kept as given. The
 * Obsolete attribute makes the compiler warn at each use of the type, including every constant
 * read through it.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// An InstrumentErrorNumber represents a SCPI-defined standard error number (<see cref="ScpiStatusNumber"/>) or, 
	/// in the case of multi-channel instruments, as an OR'ed value indicating the library name/channel number along with 
	/// the standard error number. <para/>
	/// <para/>For example, if a multi-channel instrument has three channels and the DC source library channel reports a SCPI 
	/// standard error number of -222 which the other two channels are reporting a -100, the reported InstrumentErrorNumber values 
	/// would be -32218 and -32202, respectively.<para/>
	/// <para/>A driver library name is a five character mapping of the library (channel) to the corresponding channel number:<para/>
	/// <para/>rfgen1 - RF Generator/Source 1
	/// <para/>rfsa1 - RF Analyzer/Power Meter 1
	/// <para/>togen1 - TO Generator/Source 1
	/// <para/>tosa1 - TO Analyzer/Power Meter 1
	/// <para/>dcsrc1 - DC Source 1
	/// <para/>dcmtr1 - DC Meter 1
	/// <para/>bbgen1 - BB Generator/Source 1
	/// <para/>bbsa1 - BB Analyzer/Power Meter
	/// <para/>smua - Keithley 4200 SMU A
	/// <para/>smub - Keithley 4200 SMU B
	/// <para/>smuc - Keithley 4200 SMU C
	/// <para/>smud - Keithley 4200 SMU D
	/// <para/>cmu1 - Keithley 4200 CMU 1
	/// <para/>cmu2 - Keithley 4200 CMU 2
	/// </summary>
	[Obsolete("Obsoleted March 16th, 2007.  Please use ScpiStatusNumber instead.")]
	[StructLayout(LayoutKind.Sequential)]
	public struct InstrumentErrorNumber
	{
		/// <summary>
		/// A user struct cannot be const, so each constant is declared with the enum type instead.
		/// Reading one gives a ScpiStatusNumber, and storing it in an InstrumentErrorNumber
		/// variable goes through the implicit conversion further down. As with any const, the value
		/// is copied into calling assemblies when they compile, so a change to ScpiStatusNumber
		/// reaches them only after they are rebuilt.
		/// </summary>
		public const ScpiStatusNumber NoError = ScpiStatusNumber.NoError; // = 0,

		// COMMAND ERRORS
		public const ScpiStatusNumber CommandError = ScpiStatusNumber.CommandError; // = -100,
		/// <summary>
		/// Every alias carries the same name as the ScpiStatusNumber member it copies. So
		/// InstrumentErrorNumber.X and ScpiStatusNumber.X always compare equal, and either spelling
		/// can replace the other in calling code.
		/// </summary>
		public const ScpiStatusNumber InvalidCharacter = ScpiStatusNumber.InvalidCharacter; // = -101,
		public const ScpiStatusNumber SyntaxError = ScpiStatusNumber.SyntaxError; // = -102,
		public const ScpiStatusNumber InvalidSeparator = ScpiStatusNumber.InvalidSeparator; // = -103,
		public const ScpiStatusNumber DataTypeError = ScpiStatusNumber.DataTypeError; //	= -104,
		public const ScpiStatusNumber GetNotAllowed = ScpiStatusNumber.GetNotAllowed; // = -105,
		/// <summary>
		/// These aliases are compile-time constants of an enum type, so they can serve as case
		/// labels in a switch over a ScpiStatusNumber. An InstrumentErrorNumber can be switched on
		/// the same way once it is converted to the enum.
		/// </summary>
		public const ScpiStatusNumber ParameterNotAllowed = ScpiStatusNumber.ParameterNotAllowed; // = -108,
		public const ScpiStatusNumber MissingParameter = ScpiStatusNumber.MissingParameter; // = -109,
		public const ScpiStatusNumber CommandHeaderError = ScpiStatusNumber.CommandHeaderError; // = -110,
		public const ScpiStatusNumber HeaderSeparatorError = ScpiStatusNumber.HeaderSeparatorError; // = -111,
		public const ScpiStatusNumber ProgramMnemonicTooLong = ScpiStatusNumber.ProgramMnemonicTooLong; // = -112,
		public const ScpiStatusNumber UndefinedHeader = ScpiStatusNumber.UndefinedHeader; // = -113,
		public const ScpiStatusNumber HeaderSuffixOutOfRange = ScpiStatusNumber.HeaderSuffixOutOfRange; // = -114,
		public const ScpiStatusNumber UnexpectedNumberOfParameters = ScpiStatusNumber.UnexpectedNumberOfParameters; // = -115,

		// NUMERIC DATA ERRORS
		public const ScpiStatusNumber NumericDataError = ScpiStatusNumber.NumericDataError; // = -120,
		public const ScpiStatusNumber InvalidCharacterInNumber = ScpiStatusNumber.InvalidCharacterInNumber; // = -121,
		public const ScpiStatusNumber ExponentTooLarge = ScpiStatusNumber.ExponentTooLarge; // = -123,
		public const ScpiStatusNumber TooManyDigits = ScpiStatusNumber.TooManyDigits; // = -124,
		public const ScpiStatusNumber NumericDataNotAllowed = ScpiStatusNumber.NumericDataNotAllowed; // = -128,
		/// <summary>
		/// The trailing numbers in these comments are not checked by the compiler. The value a
		/// caller receives is the one ScpiStatusNumber gives the member of the same name.
		/// </summary>
		public const ScpiStatusNumber SuffixError = ScpiStatusNumber.SuffixError; // = -130,
		public const ScpiStatusNumber InvalidSuffix = ScpiStatusNumber.InvalidSuffix; // = -131,
		public const ScpiStatusNumber SuffixTooLong = ScpiStatusNumber.SuffixTooLong; // = -134,
		public const ScpiStatusNumber SuffixNotAllowed = ScpiStatusNumber.SuffixNotAllowed; // = -138,

		// CHARACTER DATA ERRORS
		public const ScpiStatusNumber CharacterDataError = ScpiStatusNumber.CharacterDataError; // = -140,
		/// <summary>
		/// The group headings only sort the list. The struct offers no category or range test, so
		/// asking whether a value is, say, a character-data error has to be done by comparing
		/// numbers outside this type.
		/// </summary>
		public const ScpiStatusNumber InvalidCharacterData = ScpiStatusNumber.InvalidCharacterData; // = -141,
		public const ScpiStatusNumber CharacterDataTooLong = ScpiStatusNumber.CharacterDataTooLong; // = -144,
		public const ScpiStatusNumber CharacterDataNotAllowed = ScpiStatusNumber.CharacterDataNotAllowed; // = -148,

		// STRING DATA ERRORS
		public const ScpiStatusNumber StringDataError = ScpiStatusNumber.StringDataError; // = -150,
		public const ScpiStatusNumber InvalidStringData = ScpiStatusNumber.InvalidStringData; // = -151,
		public const ScpiStatusNumber StringDataNotAllowed = ScpiStatusNumber.StringDataNotAllowed; // = -158,

		// BLOCK DATA ERRORS
		public const ScpiStatusNumber BlockDataError = ScpiStatusNumber.BlockDataError; // = -160,
		public const ScpiStatusNumber InvalidBlockData = ScpiStatusNumber.InvalidBlockData; // = -161,
		public const ScpiStatusNumber BlockDataNotAllowed = ScpiStatusNumber.BlockDataNotAllowed; // = -168,

		// EXPRESSION DATA ERROR
		public const ScpiStatusNumber ExpressionParseError = ScpiStatusNumber.ExpressionParseError; // = -170,
		public const ScpiStatusNumber InvalidExpression = ScpiStatusNumber.InvalidExpression; // = -171,
		public const ScpiStatusNumber ExpressionDataNotAllowed = ScpiStatusNumber.ExpressionDataNotAllowed; // = -178,

		// MACRO ERROR
		public const ScpiStatusNumber MacroParseError = ScpiStatusNumber.MacroParseError; // = -180,
		public const ScpiStatusNumber InvalidOutsideMacroDefinition = ScpiStatusNumber.InvalidOutsideMacroDefinition; // = -181,
		public const ScpiStatusNumber InvalidInsideMacroDefinition = ScpiStatusNumber.InvalidInsideMacroDefinition; // = -183,
		public const ScpiStatusNumber MacroCommandParameterError = ScpiStatusNumber.MacroCommandParameterError; // = -184,

		// EXECUTION ERROR
		public const ScpiStatusNumber ExecutionError = ScpiStatusNumber.ExecutionError; // = -200,
		public const ScpiStatusNumber InvalidWhileInLocal = ScpiStatusNumber.InvalidWhileInLocal; // = -201,
		public const ScpiStatusNumber SettingsLostDueToRtl = ScpiStatusNumber.SettingsLostDueToRtl; // = -202,
		public const ScpiStatusNumber CommandProtected = ScpiStatusNumber.CommandProtected; // = -203,
		public const ScpiStatusNumber TriggerError = ScpiStatusNumber.TriggerError; // = -210,
		public const ScpiStatusNumber TriggerIgnored = ScpiStatusNumber.TriggerIgnored; // = -211,
		public const ScpiStatusNumber ArmIgnored = ScpiStatusNumber.ArmIgnored; // = -212,
		public const ScpiStatusNumber InitIgnored = ScpiStatusNumber.InitIgnored; // = -213,
		public const ScpiStatusNumber TriggerDeadlock = ScpiStatusNumber.TriggerDeadlock; // = -214,
		public const ScpiStatusNumber ArmDeadlock = ScpiStatusNumber.ArmDeadlock; // = -215,
		public const ScpiStatusNumber ParameterError = ScpiStatusNumber.ParameterError; // = -220,
		public const ScpiStatusNumber SettingsConflict = ScpiStatusNumber.SettingsConflict; // = -221,
		/// <summary>
		/// The summary's multi-channel example starts from this standard number. The struct stores
		/// a channel-combined number exactly as received, and nothing here separates the channel
		/// part from the standard part.
		/// </summary>
		public const ScpiStatusNumber DataOutOfRange = ScpiStatusNumber.DataOutOfRange; // = -222,
		public const ScpiStatusNumber TooMuchData = ScpiStatusNumber.TooMuchData; // = -223,
		public const ScpiStatusNumber IllegalParameterValue = ScpiStatusNumber.IllegalParameterValue; // = -224,
		/// <summary>
		/// OutOfMemory, OutOfMemoryError and InternalOperationOutOfMemory are aliases for three
		/// separate enum members. A check against one does not match the others unless
		/// ScpiStatusNumber gives them equal values.
		/// </summary>
		public const ScpiStatusNumber OutOfMemory = ScpiStatusNumber.OutOfMemory; // = -225,
		public const ScpiStatusNumber ListsNotSameLength = ScpiStatusNumber.ListsNotSameLength; // = -226,
		public const ScpiStatusNumber DataCorruptOrStale = ScpiStatusNumber.DataCorruptOrStale; // = -230,
		public const ScpiStatusNumber DataQuestionable = ScpiStatusNumber.DataQuestionable; // = -231,
		public const ScpiStatusNumber InvalidFormat = ScpiStatusNumber.InvalidFormat; // = -232,
		public const ScpiStatusNumber InvalidVersion = ScpiStatusNumber.InvalidVersion; // = -233,
		public const ScpiStatusNumber HardwareError = ScpiStatusNumber.HardwareError; // = -240,
		public const ScpiStatusNumber HardwareMissing = ScpiStatusNumber.HardwareMissing; // = -241,
		public const ScpiStatusNumber MassStorageError = ScpiStatusNumber.MassStorageError; // = -250,
		public const ScpiStatusNumber MissingMassStorage = ScpiStatusNumber.MissingMassStorage; // = -251,
		public const ScpiStatusNumber MissingMedia = ScpiStatusNumber.MissingMedia; // = -252,
		public const ScpiStatusNumber CorruptMedia = ScpiStatusNumber.CorruptMedia; // = -253,
		public const ScpiStatusNumber MediaFull = ScpiStatusNumber.MediaFull; // = -254,
		public const ScpiStatusNumber DirectoryFull = ScpiStatusNumber.DirectoryFull; // = -255,
		public const ScpiStatusNumber FileNameNotFound = ScpiStatusNumber.FileNameNotFound; // = -256,
		public const ScpiStatusNumber FileNameError = ScpiStatusNumber.FileNameError; // = -257,
		public const ScpiStatusNumber MediaProtected = ScpiStatusNumber.MediaProtected; // = -258,
		public const ScpiStatusNumber ExpressionExecutionError = ScpiStatusNumber.ExpressionExecutionError; // = -260,
		public const ScpiStatusNumber MathErrorInExpression = ScpiStatusNumber.MathErrorInExpression; // = -261,
		public const ScpiStatusNumber MacroError = ScpiStatusNumber.MacroError; // = -270,
		public const ScpiStatusNumber MacroSyntaxError = ScpiStatusNumber.MacroSyntaxError; // = -271,
		public const ScpiStatusNumber MacroExecutionError = ScpiStatusNumber.MacroExecutionError; // = -272,
		public const ScpiStatusNumber IllegalMacroLabel = ScpiStatusNumber.IllegalMacroLabel; // = -273,
		public const ScpiStatusNumber MacroParameterError = ScpiStatusNumber.MacroParameterError; // = -274,
		public const ScpiStatusNumber MacroDefinitionTooLong = ScpiStatusNumber.MacroDefinitionTooLong; // = -275,
		public const ScpiStatusNumber MacroRecursionError = ScpiStatusNumber.MacroRecursionError; // = -276,
		public const ScpiStatusNumber MacroRedefinitionNotAllowed = ScpiStatusNumber.MacroRedefinitionNotAllowed; // = -277,
		public const ScpiStatusNumber MacroHeaderNotFound = ScpiStatusNumber.MacroHeaderNotFound; // = -278,
		public const ScpiStatusNumber ProgramError = ScpiStatusNumber.ProgramError; // = -280,
		public const ScpiStatusNumber CannotCreateProgram = ScpiStatusNumber.CannotCreateProgram; // = -281,
		public const ScpiStatusNumber IllegalProgramName = ScpiStatusNumber.IllegalProgramName; // = -282,
		public const ScpiStatusNumber IllegalVariableName = ScpiStatusNumber.IllegalVariableName; // = -283,
		public const ScpiStatusNumber ProgramCurrentlyRunning = ScpiStatusNumber.ProgramCurrentlyRunning; // = -284,
		public const ScpiStatusNumber ProgramSyntaxError = ScpiStatusNumber.ProgramSyntaxError; // = -285,
		public const ScpiStatusNumber ProgramRuntimeError = ScpiStatusNumber.ProgramRuntimeError; // = -286,
		/// <summary>
		/// MemoryUseError here and MemoryError in the device-specific group are different members
		/// as well. Choose by the exact name rather than by the shared word.
		/// </summary>
		public const ScpiStatusNumber MemoryUseError = ScpiStatusNumber.MemoryUseError; // = -290,
		public const ScpiStatusNumber OutOfMemoryError = ScpiStatusNumber.OutOfMemoryError; // = -291,
		public const ScpiStatusNumber ReferencedNameDoesNotExist = ScpiStatusNumber.ReferencedNameDoesNotExist; // = -292,
		public const ScpiStatusNumber ReferencedNameAlreadyExists = ScpiStatusNumber.ReferencedNameAlreadyExists; // = -293,
		public const ScpiStatusNumber IncompatibleType = ScpiStatusNumber.IncompatibleType; // = -294,

		// DEVICE-SPECIFIC ERROR
		public const ScpiStatusNumber DeviceSpecificError = ScpiStatusNumber.DeviceSpecificError; // = -300,
		public const ScpiStatusNumber SystemError = ScpiStatusNumber.SystemError; // = -310,
		public const ScpiStatusNumber MemoryError = ScpiStatusNumber.MemoryError; // = -311,
		public const ScpiStatusNumber PudMemoryLost = ScpiStatusNumber.PudMemoryLost; // = -312,
		public const ScpiStatusNumber CalibrationMemoryLost = ScpiStatusNumber.CalibrationMemoryLost; // = -313,
		public const ScpiStatusNumber SaveRecallMemoryLost = ScpiStatusNumber.SaveRecallMemoryLost; // = -314,
		public const ScpiStatusNumber ConfigurationMemoryLost = ScpiStatusNumber.ConfigurationMemoryLost; // = -315,
		public const ScpiStatusNumber StorageFault = ScpiStatusNumber.StorageFault; // = -320,
		public const ScpiStatusNumber InternalOperationOutOfMemory = ScpiStatusNumber.InternalOperationOutOfMemory; // = -321,
		public const ScpiStatusNumber SelfTestFailed = ScpiStatusNumber.SelfTestFailed; // = -330,
		public const ScpiStatusNumber CalibrationFailed = ScpiStatusNumber.CalibrationFailed; // = -340,

		// QUERY ERROR
		public const ScpiStatusNumber ErrorQueueOverflow = ScpiStatusNumber.ErrorQueueOverflow; // = -350,
		public const ScpiStatusNumber CommunicationError = ScpiStatusNumber.CommunicationError; // = -360,
		public const ScpiStatusNumber ParityErrorInProgramMessage = ScpiStatusNumber.ParityErrorInProgramMessage; // = -361,
		public const ScpiStatusNumber FramingErrorInProgramMessage = ScpiStatusNumber.FramingErrorInProgramMessage; // = -362,
		public const ScpiStatusNumber InputBufferOverrun = ScpiStatusNumber.InputBufferOverrun; // = -363,
		public const ScpiStatusNumber TimeOutError = ScpiStatusNumber.TimeOutError; // = -365,
		public const ScpiStatusNumber QueryError = ScpiStatusNumber.QueryError; // = -400,
		public const ScpiStatusNumber QueryInterrupted = ScpiStatusNumber.QueryInterrupted; // = -410,
		public const ScpiStatusNumber QueryUnterminated = ScpiStatusNumber.QueryUnterminated; // = -420,
		public const ScpiStatusNumber QueryDeadlocked = ScpiStatusNumber.QueryDeadlocked; // = -430,
		public const ScpiStatusNumber QueryUnterminatedAfterIndefiniteResponse = ScpiStatusNumber.QueryUnterminatedAfterIndefiniteResponse; // = -440,

		// POWER ON
		public const ScpiStatusNumber PowerOn = ScpiStatusNumber.PowerOn; // = -500,

		// USER REQUEST
		public const ScpiStatusNumber UserRequest = ScpiStatusNumber.UserRequest; // = -600,

		// REQUEST CONTROL
		public const ScpiStatusNumber RequestControl = ScpiStatusNumber.RequestControl; // = -700,

		// OPERATION COMPLETE
		public const ScpiStatusNumber OperationComplete = ScpiStatusNumber.OperationComplete; // = -800,

		/// <summary>
		/// This field is the only instance state; the constants are static and take no room in it.
		/// A default or zero-initialized struct holds the enum's zero value. The inherited
		/// ValueType.Equals and GetHashCode work from this field, so two instances holding the same
		/// number are Equal.
		/// </summary>
		private ScpiStatusNumber m_scpiStatusNumber;

		/// <summary>
		/// Stores the argument with no range or definedness check. An undefined enum value, or a
		/// number combined with a channel as the summary describes, is therefore kept intact.
		/// </summary>
		public InstrumentErrorNumber(ScpiStatusNumber scpiStatusNumber)
		{
			m_scpiStatusNumber = scpiStatusNumber;
		}

		/// <summary>
		/// Lets a ScpiStatusNumber, including any constant above, be assigned or passed where an
		/// InstrumentErrorNumber is expected without a cast. For example, InstrumentErrorNumber e =
		/// InstrumentErrorNumber.DataOutOfRange; compiles through this operator.
		/// </summary>
		public static implicit operator InstrumentErrorNumber(ScpiStatusNumber scpiStatusNumber)
		{
			return new InstrumentErrorNumber(scpiStatusNumber);
		}

		/// <summary>
		/// The reverse direction is also implicit, and the field is the struct's whole state. So
		/// converting an enum value to the struct and back yields the same enum value.
		/// </summary>
		public static implicit operator ScpiStatusNumber(InstrumentErrorNumber instrumentStatusNumber)
		{
			return instrumentStatusNumber.m_scpiStatusNumber;
		}

		/// <summary>
		/// This conversion is explicit, so turning an error into a bare number takes a visible
		/// cast. The result is the stored enum's numeric value:
		/// (int)(InstrumentErrorNumber)ScpiStatusNumber.X equals (int)ScpiStatusNumber.X.
		/// </summary>
		public static explicit operator int(InstrumentErrorNumber instrumentStatusNumber)
		{
			return (int)instrumentStatusNumber.m_scpiStatusNumber;
		}

		/// <summary>
		/// Accepts any int. The enum cast does not check whether the number names a defined member,
		/// so a value that matches none of the constants above is still stored, and it compares
		/// equal to none of them.
		/// </summary>
		public static explicit operator InstrumentErrorNumber(int scpiStatusNumber)
		{
			// Goes through the same constructor as the implicit enum conversion, so both paths
			// build the struct identically.
			return new InstrumentErrorNumber((ScpiStatusNumber)scpiStatusNumber);
		}
	}
}
