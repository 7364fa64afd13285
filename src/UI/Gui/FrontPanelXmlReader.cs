#region Using Directives
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
#endregion

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Reads values on demand from a DOM loaded once in the constructor; every property getter
	/// re-queries the document, so repeated reads cost a tree search each time.
	/// </summary>
	public class FrontPanelXmlReader
	{
		private bool SuccessValidatingXmlFile;
		private string m_errorString;
		private int m_LoggingLevel;
		private string m_xmlConfigFile;
		private string m_xmlSchemaFile;
		XmlDocument m_xmlDoc;

		#region Constructor
		/// <summary>
		///     Fill the fields and load the Dom document.  Validation is done separately.
		/// </summary>
		public FrontPanelXmlReader(string xmlConfigFile, string xmlSchemaFile)
		{
			this.m_xmlConfigFile = xmlConfigFile;
			this.m_xmlSchemaFile = xmlSchemaFile;
			m_xmlDoc = new XmlDocument();
			// With no resolver, external entities and DTD references are not fetched while loading
			// the configuration file.
			m_xmlDoc.XmlResolver = null;
			// Loading throws on malformed XML here, before ValidateXmlFile can report it;
			// validation against the schema is a separate step the caller must run.
			m_xmlDoc.Load(xmlConfigFile);
		}
		#endregion

		#region Properties
		/// <summary>
		///     LoggingLevel = 0 --> no logging
		///     LoggingLevel = 1 --> errors and warnings
		///     LoggingLevel = 2 --> information, errors and warnings
		/// </summary>
		public int XmlReaderLoggingLevel
		{
			get { return this.m_LoggingLevel; }
			set { this.m_LoggingLevel = value; }
		}
		#endregion

		#region Logging
		/// <summary>
		/// Only log a message if the logging level is greater than or equal to the level of the message.  
		/// </summary>
		private void Log(int level, string message)
		{
			// A message is written only when the configured level is at least its level, so level
			// 0 suppresses everything and level 2 writes both calls in this class.
			if(m_LoggingLevel >= level)
				EventLogHelper.WriteEntry(message, EventLogEntryType.Information, 4);
		}

		/// <summary>
		///     The event logging works differently in the .NETCF environment and so the format of the source document location
		///     is not compatible with the .NET environment.  
		///     Having the ability to log the XML information may allow us not to spend
		///     as much time with a soft debug port, since we will get the complete XML information in a log.  Then maybe
		///     we can more easily find our way around xmlspy with a xml file with errors so we can fix it.
		/// </summary>
		private void ValidationEventHandle(object sender, ValidationEventArgs args)
		{
			// Any warning or error, not only errors, marks the whole validation as failed.
			SuccessValidatingXmlFile = false;
			// Messages accumulate across events, so each log entry repeats every earlier message
			// from the same validation run.
			m_errorString = m_errorString + "Validation error: " + args.Message + "\n";

			//  Warning, no schema was found to enforce validation
			if(args.Severity == XmlSeverityType.Warning)
			{
				m_errorString += "No schema found to enforce validation.\n";
			}
			//  A Validation error has happened, but no specific exception is available
			else if(args.Severity == XmlSeverityType.Error)
			{
				m_errorString += "Validation error occurred when validating the instance document\n";
			}

			if(null != args.Exception)
			{
				m_errorString += args.Exception.SourceUri + "," + args.Exception.LinePosition + "," + args.Exception.LineNumber + "\n";
			}
			Log(1, m_errorString);
		}
		#endregion

		#region XMLSpecifiedPropertiesAndMethods
		public int NumberOfRows
		{
			get
			{
				return GetIntegerValueForTagName("Rows");
			}
		}
	
		public int NumberOfColumns
		{
			get
			{
				return GetIntegerValueForTagName("Columns");
			}
		}

		/// <summary>
		/// Strips the "mstns:" prefix so child elements match by local name whether or not the file
		/// uses that prefix; other prefixes are returned unchanged.
		/// </summary>
		private string GetNodeName(string s)
		{
			string xmlDocument = "mstns:";
			int i = xmlDocument.Length;

			// Matches the prefix anywhere in the name, not only at the start, yet always cuts the
			// first six characters.
			if (s.IndexOf(xmlDocument) >= 0)
				return s.Substring(i);
			else
				return s;
		}

		// Helper Method to perform the XmlNodeList outline and calculation and return the value
		private int GetIntegerValueForTagName(string tagName)
		{
			XmlNodeList nodes = null;
			nodes = m_xmlDoc.GetElementsByTagName(tagName);
			if (nodes.Count == 0)	// does not exist with just tag name so attempt to find name with namespace attached.
			{
				nodes = m_xmlDoc.GetElementsByTagName("mstns:" + tagName);
				if (nodes.Count == 0)
				{
					// A missing element throws rather than yielding a default, so every
					// optional-looking property is in fact required in the file.
					throw new ArgumentException("No element matches:" + tagName);
				}
			}
			// Convert.ToInt32 throws FormatException on non-numeric text and OverflowException
			// outside the int range.
			return Convert.ToInt32(nodes.Item(0).InnerText);
		}
	
		// Helper Method to perform the XmlNodeList outline and calculation and return the value
		private double GetDoubleValueForTagName(string tagName)
		{
			XmlNodeList nodes = null;
			nodes = m_xmlDoc.GetElementsByTagName(tagName);
			if (nodes.Count == 0)	// does not exist with just tag name so attempt to find name with namespace attached.
			{
				nodes = m_xmlDoc.GetElementsByTagName("mstns:" + tagName);
				if (nodes.Count == 0)
				{
					throw new ArgumentException("No element matches:" + tagName);
				}
			}
			return Convert.ToDouble(nodes.Item(0).InnerText);
		}
	
		private bool GetBooleanValueForTagName(string tagName)
		{
			XmlNodeList nodes = null;
			nodes = m_xmlDoc.GetElementsByTagName(tagName);
			if (nodes.Count == 0)	// does not exist with just tag name so attempt to find name with namespace attached.
			{
				nodes = m_xmlDoc.GetElementsByTagName("mstns:" + tagName);
				if (nodes.Count == 0)
				{
					throw new ArgumentException("No element matches:" + tagName);
				}
			}
			return Convert.ToBoolean(nodes.Item(0).InnerText);
		}
	
		private byte GetByteValueForTagName(string tagName)
		{
			XmlNodeList nodes = null;
			nodes = m_xmlDoc.GetElementsByTagName(tagName);
			if (nodes.Count == 0)	// does not exist with just tag name so attempt to find name with namespace attached.
			{
				nodes = m_xmlDoc.GetElementsByTagName("mstns:" + tagName);
				if (nodes.Count == 0)
				{
					throw new ArgumentException("No element matches:" + tagName);
				}
			}
			// Throws OverflowException for values outside 0 to 255.
			return Convert.ToByte(nodes.Item(0).InnerText);
		}

		// Helper Method for retrieving list of nodes
		private XmlNodeList GetXmlNodeList(string tagName)
		{
			XmlNodeList nodes = null;
			nodes = m_xmlDoc.GetElementsByTagName(tagName);
			if (nodes.Count == 0)	// does not exist with just tag name so attempt to find name with namespace attached.
			{
				nodes = m_xmlDoc.GetElementsByTagName("mstns:" + tagName);
				if (nodes.Count == 0)
				{
					throw new ArgumentException("No element matches:" + tagName);
				}
			}
			return (nodes);
		}

		/// <summary>
		/// Parse the document and extract the HubSpecs from it.
		/// </summary>
		public ArrayList GetHubSpecs()
		{
			int i;
			// One HubSpec variable is filled on every pass; it is a value type, so each list entry
			// is a copy holding its own node's values.
			HubSpec spec = new HubSpec();
			string tagName;
			ArrayList specs = new ArrayList();
			XmlNodeList hubSpecNodes = GetXmlNodeList("hubSpec");
			for (i = 0; i < hubSpecNodes.Count; i++)
			{
				XmlNode hubSpecNode = hubSpecNodes[i];
				foreach (XmlNode childNode in hubSpecNode.ChildNodes)
				{
					tagName = GetNodeName(childNode.Name);
					if (tagName == "idVendor")
						spec.idVendor = Convert.ToInt32(childNode.InnerText);
			    
					else if (tagName == "idProduct")
					  spec.idProduct = Convert.ToInt32(childNode.InnerText);
			    
					else if (tagName == "portNumberAttachedToFrontPanelProcessor")
						spec.portNumberAttachedToFrontPanelProcessor = Convert.ToInt32(childNode.InnerText);
				}
				specs.Add(spec);
			}
			return (specs);
		}

		/// <summary>
		/// Parse the document and extract the AgilentFrontPanelKeys from it.
		/// </summary>
		public AgilentFrontPanelKey[] GetKeys()
		{
			int i;
			int row = 0;
			int column = 0;
			int index = 0;

			// The array is sized Rows times Columns, so a rowColSpec whose row or column falls
			// outside that grid causes an IndexOutOfRangeException when assigned.
			int numRows = this.NumberOfRows;
			int numCols = this.NumberOfColumns;
			AgilentFrontPanelKey[] keys = new AgilentFrontPanelKey[numRows * numCols];

			XmlNodeList rowColSpecNodes = GetXmlNodeList("rowColSpec");
			for (i = 0; i < rowColSpecNodes.Count; i++)
			{
				XmlNode nodeRowCol = rowColSpecNodes[i];
				// These values start again for each rowColSpec node; a node that omits an element
				// gets no label, no form and no boot key.
				bool emitBootKeyIfBooting = false;
				string buttonLabel=null;
				string buttonForm=null;
				foreach (XmlNode childNode in nodeRowCol.ChildNodes)
				{
					string tagName = GetNodeName(childNode.Name);
					if (tagName == "row")
					{
						row = Convert.ToInt32(childNode.InnerText);
					}
					else if (tagName == "column")
					{
						column = Convert.ToInt32(childNode.InnerText);
						// Row-major index: with 8 columns, row 2 column 3 gives 3 + 2 * 8 = 19.
						// The row element must appear before column, or the previous row is used.
						index = column + (row * numCols);			
					}
					else if (tagName == "buttonLabel")
					{
						buttonLabel = childNode.InnerText;
					}
					else if (tagName == "EmitBootKeyIfBooting")
					{
						emitBootKeyIfBooting = Convert.ToBoolean(childNode.InnerText);
					}
					else if (tagName == "qwertyKey")
					{
						// EmitBootKeyIfBooting and row must precede the key element in the node,
						// because they are copied into the key at creation.
						QwertyKey key = new QwertyKey();
						keys[index] = key;
						key.Row = row;
						key.Column = column;
						key.EmitBootKeyIfBooting = emitBootKeyIfBooting;
						foreach (XmlNode keyNode in childNode.ChildNodes)
						{
							string keyTag = GetNodeName(keyNode.Name);
							if (keyTag == "hidModifier")
							{
								key.HidModifier = Convert.ToInt32(keyNode.InnerText);
							}
							else if (keyTag == "hidKeycode")
							{
								key.HidKeyCode = Convert.ToInt32(keyNode.InnerText);
							}
						}
					}
					else if (tagName == "rowColumnKey")
					{
						RowColumnKey key = new RowColumnKey();
						keys[index] = key;
						key.Row = row;
						key.Column = column;
						key.EmitBootKeyIfBooting = emitBootKeyIfBooting;

						foreach (XmlNode keyNode in childNode.ChildNodes)
						{
							string keyTag = GetNodeName(keyNode.Name);
							if (keyTag == "isMapped")
							{
								key.IsMapped = Convert.ToBoolean(keyNode.InnerText);
							}
							else if (keyTag == "mapSpec")
							{
								// Each mapSpec starts from zeros and a null application set, so
								// omitted fields map to 0 rather than to the previous mapping.
								int virtualModifier = 0;
								byte virtualKeycode = 0;
								byte scanCode = 0;
								string applicationSet = null;

								foreach (XmlNode mapSpec in keyNode.ChildNodes)
								{
									string specTag = GetNodeName(mapSpec.Name);
									if (specTag == "VirtualModifier")
										virtualModifier = Convert.ToInt32(mapSpec.InnerText);
									else if (specTag == "VirtualKeycode")
										virtualKeycode = Convert.ToByte(mapSpec.InnerText);
									else if (specTag == "scanCode")
										scanCode = Convert.ToByte(mapSpec.InnerText);
									else if (specTag == "applicationSet")
										applicationSet = mapSpec.InnerText;
								
								}
								key.AddMapping(virtualModifier, virtualKeycode, scanCode, applicationSet);
							}
						}
					}
					else if (tagName == "volumeKey")
					{
						VolumeKey key = new VolumeKey();
						keys[index] = key;
						key.Row = row;
						key.Column = column;
						key.EmitBootKeyIfBooting = emitBootKeyIfBooting;

						foreach (XmlNode keyNode in childNode.ChildNodes)
						{
							string keyTag = GetNodeName(keyNode.Name);
							if (keyTag == "LSB")
							{
								key.LeastSignificantByte = Convert.ToByte(keyNode.InnerText);
							}
							else if (keyTag == "MSB")
							{
								key.MostSignificantByte = Convert.ToByte(keyNode.InnerText);
							}
						}
					}
					else if (tagName == "uniqueKey")
					{
						UniqueKey key = new UniqueKey();
						keys[index] = key;
						key.Row = row;
						key.Column = column;
						key.EmitBootKeyIfBooting = emitBootKeyIfBooting;
						
						foreach (XmlNode keyNode in childNode.ChildNodes)
						{
							string keyTag = GetNodeName(keyNode.Name);
							if (keyTag == "LSB")
							{
								key.LeastSignificantByte = Convert.ToByte(keyNode.InnerText);
							}
							else if (keyTag == "MSB")
							{
								key.MostSignificantByte = Convert.ToByte(keyNode.InnerText);
							}
						}
					}
					else if (tagName == "buttonForm")
					{
						buttonForm = childNode.InnerText;
					}
				}
				
				// A rowColSpec with no key element leaves keys[index] null here, which throws
				// NullReferenceException.
				keys[index].ButtonLabel = buttonLabel;
				// The label and form are set after the loop, so they may appear anywhere in the
				// node.
				keys[index].ButtonForm = buttonForm;
			}

			return (keys);
		}

		/// <summary>
		/// Parse the document and extract the RowColumnKey ApplicationSets from it.
		/// </summary>
		public ArrayList RowColumnKeyApplicationSets()
		{
			ArrayList sets = new ArrayList();
			string name;
			ApplicationSet set=null;
			int i;
			string tagName;

			XmlNodeList appSetNodes = GetXmlNodeList("ApplicationSet");
			for (i = 0; i < appSetNodes.Count; i++)
			{
				// Reset per set so applications are only added after a matching name, and only
				// names that contain the marker text produce a set.
				set = null;
				XmlNode appSetNode = appSetNodes[i];
				foreach (XmlNode appSetElement in appSetNode.ChildNodes)
				{
					tagName = GetNodeName(appSetElement.Name);
					if (tagName == "applicationSetName")
					{
						name = appSetElement.InnerText;					
						if (name.IndexOf("RowColumnKey") >= 0)
						{
							set = new ApplicationSet(name);
						}
					}
					else if (tagName == "applicationName")
					{
						if (set != null)
						{
							set.AddApplication(appSetElement.InnerText);
						}
					}
				}
				if (set != null)
				{
					sets.Add(set);
				}
			}

			return (sets);
		}

		/// <summary>
		/// Parse the document and extract the RPG (when it's simulating a UIO key) ApplicationSets from it.
		/// </summary>
		public ArrayList RpgAsKeyApplicationSets()
		{
			ArrayList sets = new ArrayList();
			string name;
			ApplicationSet set=null;
			int i;
			string tagName;

			XmlNodeList appSetNodes = GetXmlNodeList("ApplicationSet");

			for (i = 0; i < appSetNodes.Count; i++)
			{
				set = null;
				XmlNode appSetNode = appSetNodes[i];
				foreach (XmlNode appSetElement in appSetNode.ChildNodes)
				{
					tagName = GetNodeName(appSetElement.Name);
					if (tagName == "applicationSetName")
					{
						name = appSetElement.InnerText;					
						if (name.IndexOf("RPG Equals Key Applications") >= 0)
						{
							set = new ApplicationSet(name);
						}
					}
					else if (tagName == "applicationName")
					{
						if (set != null)
						{
							set.AddApplication(appSetElement.InnerText);
						}
					}
				}
				if (set != null)
				{
					sets.Add(set);
				}
			}

			return (sets);
		}

		/// <summary>
		/// Parse the document and extract the RPG (when it's simulating a mouse wheel) ApplicationSets from it.
		/// </summary>
		public ArrayList RpgAsMouseWheelApplicationSets()
		{
			ArrayList sets = new ArrayList();
			string name;
			ApplicationSet set=null;
			int i;
			string tagName;

			XmlNodeList appSetNodes = GetXmlNodeList("ApplicationSet");

			for (i = 0; i < appSetNodes.Count; i++)
			{
				set = null;
				XmlNode appSetNode = appSetNodes[i];
				foreach (XmlNode appSetElement in appSetNode.ChildNodes)
				{
					tagName = GetNodeName(appSetElement.Name);
					if (tagName == "applicationSetName")
					{
						name = appSetElement.InnerText;					
						if (name.IndexOf("RPG Equals MouseWheel Applications") >= 0)
						{
							set = new ApplicationSet(name);
						}
					}
					else if (tagName == "applicationName")
					{
						if (set != null)
						{
							set.AddApplication(appSetElement.InnerText);
						}
					}
				}
				if (set != null)
				{
					sets.Add(set);
				}
			}

			return (sets);
		}

		/// <summary>
		/// Parse the document and extract the RPG (when it's a no-operation) ApplicationSets from it.
		/// </summary>
		public ArrayList RpgAsNoOperationApplicationSets()
		{
			ArrayList sets = new ArrayList();
			string name;
			ApplicationSet set=null;
			int i;
			string tagName;

			XmlNodeList appSetNodes = GetXmlNodeList("ApplicationSet");

			for (i = 0; i < appSetNodes.Count; i++)
			{
				set = null;
				XmlNode appSetNode = appSetNodes[i];
				foreach (XmlNode appSetElement in appSetNode.ChildNodes)
				{
					tagName = GetNodeName(appSetElement.Name);
					if (tagName == "applicationSetName")
					{
						name = appSetElement.InnerText;					
						if (name.IndexOf("RPG Equals NoOperation Applications") >= 0)
						{
							set = new ApplicationSet(name);
						}
					}
					else if (tagName == "applicationName")
					{
						if (set != null)
						{
							set.AddApplication(appSetElement.InnerText);
						}
					}
				}
				if (set != null)
				{
					sets.Add(set);
				}
			}

			return (sets);
		}
		
		/// <summary>
		/// Parse the document for the logging level.
		/// </summary>
		public int LoggingLevel
		{
			get
			{
				return GetIntegerValueForTagName("LoggingLevel");

			}
		}

		/// <summary>
		/// Parse the document for the RPG multiplier
		/// </summary>
		public double RpgMultiplier
		{
			get
			{
				return GetDoubleValueForTagName("rpgMultiplier");

			}
		}

		/// <summary>
		/// Parse the document for the RPG clockwise HID keystroke
		/// </summary>
		public byte RpgClockwiseKeyCode
		{
			get
			{
				return GetByteValueForTagName("rpgClockwiseKeyCode");

			}
		}

		/// <summary>
		/// Parse the document for the RPG clockwise HID keystroke modifier
		/// </summary>
		public int RpgClockwiseModifier
		{
			get
			{
				return GetIntegerValueForTagName("rpgClockwiseModifier");

			}
		}

		/// <summary>
		/// Parse the document for the RPG clockwise Scancode
		/// </summary>
		public byte RpgClockwiseScanCode
		{
			get
			{
				return GetByteValueForTagName("rpgClockwiseScanCode");

			}
		}

		/// <summary>
		/// Parse the document for the RPG counter-clockwise HID keystroke
		/// </summary>
		public byte RpgCounterclockwiseKeyCode
		{
			get
			{
				return GetByteValueForTagName("rpgCounterclockwiseKeyCode");

			}
		}

		/// <summary>
		/// Parse the document for the RPG counter-clockwise HID keystroke modifier
		/// </summary>
		public int RpgCounterclockwiseModifier
		{
			get
			{
				return GetIntegerValueForTagName("rpgCounterclockwiseModifier");

			}
		}

		/// <summary>
		/// Parse the document for the RPG counter-clockwise Scancode
		/// </summary>
		public byte RpgCounterclockwiseScanCode
		{
			get
			{
				return GetByteValueForTagName("rpgCounterclockwiseScanCode");

			}
		}


		/// <summary>
		/// Parse the document for the RPG filtering
		/// </summary>
		public bool RpgDigitallyFilter
		{
			get
			{
				return GetBooleanValueForTagName("rpgDigitallyFilter");

			}
		}

		/// <summary>
		/// Parse the document for the BootHidModifier
		/// </summary>
		public byte BootHidModifier
		{
			get
			{
				return GetByteValueForTagName("BootHidModifier");

			}
		}

		/// <summary>
		/// Parse the document for the BootHidKeycode
		/// </summary>
		public byte BootHidKeycode
		{
			get
			{
				return GetByteValueForTagName("BootHidKeycode");

			}
		}

		/// <summary>
		/// Parse the document for whether the host processor should be minimized at start.
		/// </summary>
		public bool MinimizePowerAtStart
		{
			get
			{
				return GetBooleanValueForTagName("MinimizePowerAtStart");

			}
		}

		/// <summary>
		/// Parse the document for whether the front panel RPG is a virtual RPG_DATAIO
		/// </summary>
		public bool SendRpgViaDataIO
		{
			get
			{
				return GetBooleanValueForTagName("SendRpgViaDataIo");

			}
		}

		/// <summary>
		/// Parse the document for whether the front panel RPG is a virtual RPG_KEYBOARD
		/// </summary>
		public bool SendRpgViaKeyboard
		{
			get
			{
				return GetBooleanValueForTagName("SendRpgViaKeyboard");

			}
		}

		/// <summary>
		/// Parse the document for whether the front panel RPG is a virtual RPG_MOUSE
		/// </summary>
		public bool SendRpgViaMouse
		{
			get
			{
				return GetBooleanValueForTagName("SendRpgViaMouse");

			}
		}

		/// <summary>
		/// Parse the document for whether the front panel RPG_INT only triggers on the INT0 pin
		/// </summary>
		public bool RpgInterruptsOnlyOnINT0
		{
			get
			{
				return GetBooleanValueForTagName("RpgInterruptsOnlyOnINT0");

			}
		}

		/// <summary>
		/// Parse the document for whether the front pane RPG should use the last button index for the rpg increment
		/// button index.
		/// </summary>
		public byte RpgViaMouseRightShift
		{
			get
			{
				return GetByteValueForTagName("RpgViaMouseRightShift");

			}
		}
	
	
		/// <summary>
		/// Parse the document for whether the front pane RPG_KEYBOARD should use this ascii character as it's clockwise key.
		/// </summary>
		public byte RpgViaKeyboardClockwiseKey
		{
			get
			{
				return GetByteValueForTagName("RpgViaKeyboardClockwiseKey");

			}
		}
	

		/// <summary>
		/// Parse the document for whether the front pane RPG_KEYBOARD should use this ascii character as it's 
		/// counterclockwise key.
		/// </summary>
		public byte RpgViaKeyboardCounterclockwiseKey
		{
			get
			{
				return GetByteValueForTagName("RpgViaKeyboardCounterclockwiseKey");

			}
		}
	
		/// <summary>
		///     This function takes an array of AgilentFrontPanelKeys and returns a key-map.
		///     This key-map is compatible with the front panel microcontroller.
		/// </summary>
		public byte[] ConstructDesiredKeyMap(AgilentFrontPanelKey[] keys)
		{
			int i;
			byte keymapRow;
			byte keymapColumn;
			int index;
			AgilentFrontPanelKey key;
			// Layout is 3 header bytes plus 10 rows by 8 columns of 3-byte entries: 3 + 80 * 3 =
			// 243.
			byte[] desiredKeyMap = new byte[243];

			i = 0;
			// Byte 0 holds flag bits; bytes 1 and 2 carry RPG parameters depending on which flags
			// are set.
			desiredKeyMap[i++] = (byte)0x00;	//Hi-byte
			desiredKeyMap[i++] = (byte)0x00;	//Lo-byte
			desiredKeyMap[i++] = (byte)0x00;	//Size
	
			// Each property read below re-queries the document and throws if its element is
			// absent, even when its flag would be false.
			if (this.MinimizePowerAtStart)
				desiredKeyMap[0] |= 0x01;
			if (this.SendRpgViaDataIO)
				desiredKeyMap[0] |= 0x02;
			if (this.SendRpgViaMouse)
			{
				desiredKeyMap[0] |= 0x04;
				desiredKeyMap[1] = this.RpgViaMouseRightShift;
			}
			// Keyboard mode is applied after mouse mode, so if both are enabled byte 1 holds the
			// keyboard clockwise key.
			if (this.SendRpgViaKeyboard)
			{
				desiredKeyMap[0] |= 0x08;
				desiredKeyMap[1] = this.RpgViaKeyboardClockwiseKey;
				desiredKeyMap[2] = this.RpgViaKeyboardCounterclockwiseKey;
			}
			if (this.RpgInterruptsOnlyOnINT0)
				desiredKeyMap[0] |= 0x10;
			for (keymapRow = 0; keymapRow < 10; keymapRow++) 
			{
				for (keymapColumn = 0; keymapColumn < 8; keymapColumn++) 
				{
					// The fixed 10 by 8 grid is mapped onto the configured column count; columns
					// past that count have no key.
					index = (int) (keymapColumn + (keymapRow * this.NumberOfColumns));
					if (keymapColumn >= this.NumberOfColumns || index >= keys.Length)
					{
						// Positions beyond the configured keys are emitted as type 0 with their
						// row and column so every slot is always filled.
						desiredKeyMap[i++] = (byte)0x00;	//Button type {0=none, 1=qwerty, 2=RowColumnKey, 3=unique, 4=Volume}
						desiredKeyMap[i++] = keymapRow;
						desiredKeyMap[i++] = keymapColumn;
						continue;
					}

					key = keys[index];
					if (key == null)
					{
						desiredKeyMap[i++] = (byte)0x00;	//Button type {0=none, 1=qwerty, 2=RowColumnKey, 3=unique, 4=Volume}
						desiredKeyMap[i++] = keymapRow;
						desiredKeyMap[i++] = keymapColumn;
						continue;
					}

					if (key.IsQwertyKey)
					{
						QwertyKey keyToUse = (QwertyKey) key;
						desiredKeyMap[i++] = (byte)0x01;	//Button type {0=none, 1=qwerty, 2=RowColumnKey, 3=unique, 4=Volume}
						// Modifier and keycode are truncated to their low byte.
						desiredKeyMap[i++] = (byte)keyToUse.HidModifier;
						desiredKeyMap[i++] = (byte)keyToUse.HidKeyCode;

					}
					else if (key.IsRowColumnKey)
					{
						desiredKeyMap[i++] = (byte)0x02;	//Button type {0=none, 1=qwerty, 2=RowColumnKey, 3=unique, 4=Volume}
						desiredKeyMap[i++] = keymapRow;
						desiredKeyMap[i++] = keymapColumn;
					}
					else if (key.IsVolumeKey)
					{
						VolumeKey keyToUse = (VolumeKey) key;
						desiredKeyMap[i++] = (byte)0x04;	//Button type {0=none, 1=qwerty, 2=RowColumnKey, 3=unique, 4=Volume}
						desiredKeyMap[i++] = keyToUse.LeastSignificantByte;
						desiredKeyMap[i++] = keyToUse.MostSignificantByte;
					}    
					else if (key.IsUniqueKey)
					{
						UniqueKey keyToUse = (UniqueKey) key;
						desiredKeyMap[i++] = (byte)0x03;	//Button type {0=none, 1=qwerty, 2=RowColumnKey, 3=unique, 4=Volume}
						desiredKeyMap[i++] = keyToUse.LeastSignificantByte;
						desiredKeyMap[i++] = keyToUse.MostSignificantByte;
					}
					else	// key is not recognized, treat it as none.
					{
						desiredKeyMap[i++] = (byte)0x00;	//Button type {0=none, 1=qwerty, 2=RowColumnKey, 3=unique, 4=Volume}
						desiredKeyMap[i++] = keymapRow;
						desiredKeyMap[i++] = keymapColumn;
					}

					if (key.EmitBootKeyIfBooting) 
					{
						// The high bit is set on the type byte of the entry just written, three
						// bytes back.
						desiredKeyMap[i-3] |= 0x80;
					}	
				}
			}
			return desiredKeyMap;
		}

		#endregion

		#region ValidationMethod
		/// <summary>
		///     Ensures that the current xml configuration file matches with its xsd schema file, and also that it makes 
		///     a valid xml instance doc.
		///     This function calls other "private" functions within this class to perform the actual tests.
		/// 
		///     The tests this class can perform are as follows:
		///         Validate Xml File against the Xsd Schema defined within the file (SchemaLocation attribute)
		///         Validate Xml File against a specified XML Schema file.
		///         Validate Xml File for legal xml within the file itself (this is for file encoding like UTF-8 type verification)
		///         Validate Xml File for a well-formed xml document.
		/// 
		///     This Method returns a boolean value that lets the user know if all xml validations performed were successful or not.
		/// </summary>
		public bool ValidateXmlFile()
		{	
			SuccessValidatingXmlFile = true;
			XmlSchemaSet schemas = new XmlSchemaSet();
			XmlTextReader textReader;
			XmlReader reader;
			
			// Creating a schema set that will validate against a specified XML Schema file rather than check the documents
			// schemaLocation attribute.  This will also accomodate .Net Compact Framework (CF), which also checks schemaLocation.
			schemas.Add(null, new XmlTextReader(this.m_xmlSchemaFile));
			// The resolver is cleared so the document's schemaLocation and external references are
			// not fetched; only the schema file given to the constructor is used.
			textReader = new XmlTextReader(this.m_xmlConfigFile);
			textReader.XmlResolver = null;

			// The first thing that we want to verify is that the document is well-formed.  If IgnoreWhitespace is set
			// to true (default) we will get a false positive for many illegal characters and not throw an exception since
			// the reader just assumes we had a lot of white space.  This is sufficient to validate the xml file.
			textReader.WhitespaceHandling = WhitespaceHandling.None;
			
			// Create the Settings that will be used to create the actual XML reader.  We need to set the type of validation to
			// perform as well as add our schema and then add a validation event handler so that we can listen for these problems.
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.Schemas = schemas;
			// Schema validates against the supplied schema set.
			settings.ValidationType = ValidationType.Schema;
			settings.ValidationEventHandler +=new ValidationEventHandler(ValidationEventHandle);

			// To verify that the document is valid we just loop through all the elements and not do anything in particular with
			// them.  The fact that if the document fails then our validation handling method will be called for us is the key.
			reader = XmlReader.Create(textReader, settings);
			try
			{
				while (reader.Read())
				{
				}
				Log(2, "Validation finished");
			}
			catch (XmlException xe)
			{
				//  This means that the XmlReader could not validate the file against well-formed xml.
				Log(1, xe.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (textReader != null)
					textReader.Close();
			}
			return SuccessValidatingXmlFile;
		}
		#endregion
	}

}
