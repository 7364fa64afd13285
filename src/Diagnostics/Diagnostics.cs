/*
 * Formats trace records and provides TraceSource and SourceSwitch types whose members do nothing.
 * TraceData holds a thread name, indent depth, method and message, and its ToString lays them out
 * as one aligned line. The TraceSource methods accept their arguments and discard them, and its
 * Switch always reads null.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.Diagnostics
{
	/// <summary>
	/// This class contains tracing information
	/// </summary>
	class TraceData
	{

		// *************************************** FIELDS ******************************************
		string m_threadName ;
		/// <summary>
		/// Number of extra spaces added after the thread column to indent the method; zero or a
		/// negative value adds none.
		/// </summary>
		int m_stackLevel ;
		MethodBase m_method ;
		string m_message ;

		// *************************************** PROPERTIES **************************************
		public string ThreadName
		{
			get { return m_threadName;}
			set { m_threadName = value ; }
		}

		public int StackLevel
		{
			get { return m_stackLevel ; }
			set { m_stackLevel = value ; }
		}

		public MethodBase Method
		{
			get { return m_method ; }
			set { m_method = value ; }
		}

		public string Message
		{
			get { return m_message ; }
			set { m_message = value ; }
		}

		// *************************************** C'tor ********************************************
		public TraceData( string threadName,
							int stackLevel,
							MethodBase method,
							string message)
		{
			m_threadName = threadName ;
			m_stackLevel = stackLevel ;
			m_method = method ;
			m_message = message ;
		}

		// Helper method
		public override string ToString()
		{

			// For example, thread "Main" with stack level 2 gives "[Main]" (6 chars), padded with
			// spaces to 25, then 2 indent spaces, so the method bracket starts at column 27; a
			// thread name of 23 or more characters gets no padding.
			StringBuilder sb = new StringBuilder( 160 ) ;

			sb.Append( "[" ) ;
			sb.Append( m_threadName ) ;
			sb.Append( "]" ) ;

			// ljust to 25 spaces
			while( sb.Length < 25 )
			{
				sb.Append( " " );
			}

			for( int i = 0 ; i < m_stackLevel ; i++ )
				sb.Append( " " ) ;

			sb.Append( "[" ) ;
			// A null method still writes empty brackets, so the message keeps its position.
			if( m_method != null )
			{
				sb.Append( m_method.DeclaringType.Name ) ;
				sb.Append( "." ) ;
				sb.Append( m_method.Name ) ;
			}
			sb.Append( "]" ) ;
			sb.Append( " " ) ;
			sb.Append( m_message ) ;

			return sb.ToString() ;
		}
	}

	// ************** See MSDN for how to use this class
	public class SourceSwitch
	{
		public SourceSwitch( string name ) { }
	}


	public class TraceSource
	{
		public TraceSource( string name ) { }
		public TraceSource( string name,
							SourceLevels level ) { }


	// *********************************************************
		public virtual void TraceData( TraceEventType level,
										int id,
										object data )
			{ }

		public virtual void TraceInformation( string message,
											params object [] data ) { }

		public virtual void Flush() { }


		// *********************************************************
		public SourceSwitch Switch
		{
			get { return null ; }
			set { }
		}
	}
}
