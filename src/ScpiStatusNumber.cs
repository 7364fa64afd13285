using System;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// The status and error numbers of SCPI-1999 (Volume 2, chapter 21) and IEEE 488.2. The hundreds digit of
	/// a negative number is its <see cref="InstrumentErrorCategory"/>; positive numbers are the instrument's own.
	/// Each member's standard message is in the resource Agilent.Cdf.Api.ScpiStandardStrings, keyed by its name.
	/// </summary>
	public enum ScpiStatusNumber
	{
		/// <summary>No error</summary>
		NoError = 0,
		/// <summary>Command error</summary>
		CommandError = -100,
		/// <summary>Invalid character</summary>
		InvalidCharacter = -101,
		/// <summary>Syntax error</summary>
		SyntaxError = -102,
		/// <summary>Invalid separator</summary>
		InvalidSeparator = -103,
		/// <summary>Data type error</summary>
		DataTypeError = -104,
		/// <summary>GET not allowed</summary>
		GetNotAllowed = -105,
		/// <summary>Parameter not allowed</summary>
		ParameterNotAllowed = -108,
		/// <summary>Missing parameter</summary>
		MissingParameter = -109,
		/// <summary>Command header error</summary>
		CommandHeaderError = -110,
		/// <summary>Header separator error</summary>
		HeaderSeparatorError = -111,
		/// <summary>Program mnemonic too long</summary>
		ProgramMnemonicTooLong = -112,
		/// <summary>Undefined header</summary>
		UndefinedHeader = -113,
		/// <summary>Header suffix out of range</summary>
		HeaderSuffixOutOfRange = -114,
		/// <summary>Unexpected number of parameters</summary>
		UnexpectedNumberOfParameters = -115,
		/// <summary>Numeric data error</summary>
		NumericDataError = -120,
		/// <summary>Invalid character in number</summary>
		InvalidCharacterInNumber = -121,
		/// <summary>Exponent too large</summary>
		ExponentTooLarge = -123,
		/// <summary>Too many digits</summary>
		TooManyDigits = -124,
		/// <summary>Numeric data not allowed</summary>
		NumericDataNotAllowed = -128,
		/// <summary>Suffix error</summary>
		SuffixError = -130,
		/// <summary>Invalid suffix</summary>
		InvalidSuffix = -131,
		/// <summary>Suffix too long</summary>
		SuffixTooLong = -134,
		/// <summary>Suffix not allowed</summary>
		SuffixNotAllowed = -138,
		/// <summary>Character data error</summary>
		CharacterDataError = -140,
		/// <summary>Invalid character data</summary>
		InvalidCharacterData = -141,
		/// <summary>Character data too long</summary>
		CharacterDataTooLong = -144,
		/// <summary>Character data not allowed</summary>
		CharacterDataNotAllowed = -148,
		/// <summary>String data error</summary>
		StringDataError = -150,
		/// <summary>Invalid string data</summary>
		InvalidStringData = -151,
		/// <summary>String data not allowed</summary>
		StringDataNotAllowed = -158,
		/// <summary>Block data error</summary>
		BlockDataError = -160,
		/// <summary>Invalid block data</summary>
		InvalidBlockData = -161,
		/// <summary>Block data not allowed</summary>
		BlockDataNotAllowed = -168,
		/// <summary>Expression error</summary>
		ExpressionParseError = -170,
		/// <summary>Invalid expression</summary>
		InvalidExpression = -171,
		/// <summary>Expression data not allowed</summary>
		ExpressionDataNotAllowed = -178,
		/// <summary>Macro error</summary>
		MacroParseError = -180,
		/// <summary>Invalid outside macro definition</summary>
		InvalidOutsideMacroDefinition = -181,
		/// <summary>Invalid inside macro definition</summary>
		InvalidInsideMacroDefinition = -183,
		/// <summary>Macro parameter error</summary>
		MacroCommandParameterError = -184,
		/// <summary>Execution error</summary>
		ExecutionError = -200,
		/// <summary>Invalid while in local</summary>
		InvalidWhileInLocal = -201,
		/// <summary>Settings lost due to rtl</summary>
		SettingsLostDueToRtl = -202,
		/// <summary>Command protected</summary>
		CommandProtected = -203,
		/// <summary>Trigger error</summary>
		TriggerError = -210,
		/// <summary>Trigger ignored</summary>
		TriggerIgnored = -211,
		/// <summary>Arm ignored</summary>
		ArmIgnored = -212,
		/// <summary>Init ignored</summary>
		InitIgnored = -213,
		/// <summary>Trigger deadlock</summary>
		TriggerDeadlock = -214,
		/// <summary>Arm deadlock</summary>
		ArmDeadlock = -215,
		/// <summary>Parameter error</summary>
		ParameterError = -220,
		/// <summary>Settings conflict</summary>
		SettingsConflict = -221,
		/// <summary>Data out of range</summary>
		DataOutOfRange = -222,
		/// <summary>Too much data</summary>
		TooMuchData = -223,
		/// <summary>Illegal parameter value</summary>
		IllegalParameterValue = -224,
		/// <summary>Out of memory</summary>
		OutOfMemory = -225,
		/// <summary>Lists not same length</summary>
		ListsNotSameLength = -226,
		/// <summary>Data corrupt or stale</summary>
		DataCorruptOrStale = -230,
		/// <summary>Data questionable</summary>
		DataQuestionable = -231,
		/// <summary>Invalid format</summary>
		InvalidFormat = -232,
		/// <summary>Invalid version</summary>
		InvalidVersion = -233,
		/// <summary>Hardware error</summary>
		HardwareError = -240,
		/// <summary>Hardware missing</summary>
		HardwareMissing = -241,
		/// <summary>Mass storage error</summary>
		MassStorageError = -250,
		/// <summary>Missing mass storage</summary>
		MissingMassStorage = -251,
		/// <summary>Missing media</summary>
		MissingMedia = -252,
		/// <summary>Corrupt media</summary>
		CorruptMedia = -253,
		/// <summary>Media full</summary>
		MediaFull = -254,
		/// <summary>Directory full</summary>
		DirectoryFull = -255,
		/// <summary>File name not found</summary>
		FileNameNotFound = -256,
		/// <summary>File name error</summary>
		FileNameError = -257,
		/// <summary>Media protected</summary>
		MediaProtected = -258,
		/// <summary>Expression error</summary>
		ExpressionExecutionError = -260,
		/// <summary>Math error in expression</summary>
		MathErrorInExpression = -261,
		/// <summary>Macro error</summary>
		MacroError = -270,
		/// <summary>Macro syntax error</summary>
		MacroSyntaxError = -271,
		/// <summary>Macro execution error</summary>
		MacroExecutionError = -272,
		/// <summary>Illegal macro label</summary>
		IllegalMacroLabel = -273,
		/// <summary>Macro parameter error</summary>
		MacroParameterError = -274,
		/// <summary>Macro definition too long</summary>
		MacroDefinitionTooLong = -275,
		/// <summary>Macro recursion error</summary>
		MacroRecursionError = -276,
		/// <summary>Macro redefinition not allowed</summary>
		MacroRedefinitionNotAllowed = -277,
		/// <summary>Macro header not found</summary>
		MacroHeaderNotFound = -278,
		/// <summary>Program error</summary>
		ProgramError = -280,
		/// <summary>Cannot create program</summary>
		CannotCreateProgram = -281,
		/// <summary>Illegal program name</summary>
		IllegalProgramName = -282,
		/// <summary>Illegal variable name</summary>
		IllegalVariableName = -283,
		/// <summary>Program currently running</summary>
		ProgramCurrentlyRunning = -284,
		/// <summary>Program syntax error</summary>
		ProgramSyntaxError = -285,
		/// <summary>Program runtime error</summary>
		ProgramRuntimeError = -286,
		/// <summary>Memory use error</summary>
		MemoryUseError = -290,
		/// <summary>Out of memory</summary>
		OutOfMemoryError = -291,
		/// <summary>Referenced name does not exist</summary>
		ReferencedNameDoesNotExist = -292,
		/// <summary>Referenced name already exists</summary>
		ReferencedNameAlreadyExists = -293,
		/// <summary>Incompatible type</summary>
		IncompatibleType = -294,
		/// <summary>Device-specific error</summary>
		DeviceSpecificError = -300,
		/// <summary>System error</summary>
		SystemError = -310,
		/// <summary>Memory error</summary>
		MemoryError = -311,
		/// <summary>PUD memory lost</summary>
		PudMemoryLost = -312,
		/// <summary>Calibration memory lost</summary>
		CalibrationMemoryLost = -313,
		/// <summary>Save/recall memory lost</summary>
		SaveRecallMemoryLost = -314,
		/// <summary>Configuration memory lost</summary>
		ConfigurationMemoryLost = -315,
		/// <summary>Storage fault</summary>
		StorageFault = -320,
		/// <summary>Out of memory</summary>
		InternalOperationOutOfMemory = -321,
		/// <summary>Self-test failed</summary>
		SelfTestFailed = -330,
		/// <summary>Calibration failed</summary>
		CalibrationFailed = -340,
		/// <summary>Queue overflow</summary>
		ErrorQueueOverflow = -350,
		/// <summary>Communication error</summary>
		CommunicationError = -360,
		/// <summary>Parity error in program message</summary>
		ParityErrorInProgramMessage = -361,
		/// <summary>Framing error in program message</summary>
		FramingErrorInProgramMessage = -362,
		/// <summary>Input buffer overrun</summary>
		InputBufferOverrun = -363,
		/// <summary>Time out error</summary>
		TimeOutError = -365,
		/// <summary>Query error</summary>
		QueryError = -400,
		/// <summary>Query INTERRUPTED</summary>
		QueryInterrupted = -410,
		/// <summary>Query UNTERMINATED</summary>
		QueryUnterminated = -420,
		/// <summary>Query DEADLOCKED</summary>
		QueryDeadlocked = -430,
		/// <summary>Query UNTERMINATED after indefinite response</summary>
		QueryUnterminatedAfterIndefiniteResponse = -440,
		/// <summary>Power on</summary>
		PowerOn = -500,
		/// <summary>User request</summary>
		UserRequest = -600,
		/// <summary>Request control</summary>
		RequestControl = -700,
		/// <summary>Operation complete</summary>
		OperationComplete = -800
	}
}
