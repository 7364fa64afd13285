using System;
using System.IO;
using System.Threading;
using Agilent.Cdf.Api.Diagnostics;

namespace Agilent.Cdf.Api.UI.Scpi
{
#region ScpiStream
    /// <summary>
    /// Base class for all streams that belong to the SCPI command framework.  This class exposes all the public
    /// events and types besides the Ieee488Stream class.  That class hides useful events that are specific to
    /// the implementation as a GPIB device.
    /// </summary>
    public abstract class ScpiStream : Stream
    {
        private static object s_streamSourceLock = new object();
        private static Diagnostics.DebugSource s_streamSource;

        /// <summary>
        /// Creates the debug source for the Stream class subclasses.
        /// </summary>
        internal static DebugSource Debug
        {
            get
            {
                // The unlocked check avoids taking the lock on every call once the source exists;
                // the second check inside keeps two threads from both creating it.
                if (s_streamSource == null)
                {
                    object locked;
                    Monitor.Enter(locked = s_streamSourceLock);
                    try
                    {
                        // double-check
                        if (s_streamSource == null)
                        {
                            {
                                // The source and its switch share one name, so a single
                                // configuration entry controls this output.
                                s_streamSource = new DebugSource("CDF/ScpiStream");
                                s_streamSource.Switch = new SourceSwitch("CDF/ScpiStream");
                                s_streamSource.DisplayNewlines = true;
                            }
                        }
                    }
                    finally
                    {
                        Monitor.Exit(locked);
                    }
                }
                return s_streamSource;
            }
        }

        /// <summary>
        /// Gets the base stream at the bottom of any chain of decorators.
        /// </summary>
        public abstract ScpiStream BaseScpiStream
        {
            get;
        }

        /// <summary>
        /// Gets or sets the stream that this stream decorates.
        /// </summary>
        public abstract ScpiStream DecoratedStream
        {
            get;
            protected internal set;
        }

        /// <summary>
        /// Gets or sets the session id of this stream.
        /// </summary>
        public abstract SessionId SessionId
        {
            get;
            protected internal set;
        }

        /// <summary>
        /// Marks whether or not this is the final response to the user.
        /// </summary>
        public abstract bool FinalResponse
        {
            get;
            set;
        }

        /// <summary>
        /// Resets the position of the program message unit being parsed.
        /// </summary>
        public abstract void ResetProgramMessageUnitPosition();

        /// <summary>
        /// Terminates parsing of the current input.
        /// </summary>
        public abstract void TerminateParsing();

        /// <summary>
        /// Closes this stream.
        /// </summary>
        internal abstract void ActualClose();

        /// <summary>
        /// Gets the reasons for the current end of stream state.
        /// </summary>
        public abstract EosReasons WhyEos();

        /// <summary>
        /// Gets or sets the end of message parse position.
        /// </summary>
        public abstract long EomParsePosition
        {
            get;
            set;
        }

        /// <summary>
        /// Signals that a program message unit has been parsed.
        /// </summary>
        public abstract void ProgramMessageUnitParsed();

        /// <summary>
        /// Gets or sets the maximum size of a program message unit.
        /// </summary>
        public abstract int MaximumProgramMessageUnitSize
        {
            get;
            set;
        }

        /// <summary>
        /// Clears the specified end of stream reasons.
        /// </summary>
        /// <param name="reasons">The reasons to clear.</param>
        public abstract bool ResetEos(EosReasons reasons);

        /// <summary>
        /// Writes the new line that ends a response.
        /// </summary>
        public abstract void WriteNewLineEnd();

        /// <summary>
        /// Signals that the end of the message has been parsed.
        /// </summary>
        internal abstract ScpiStatusNumber EndOfMessageParsed();

        /// <summary>
        /// Signals that error processing for the current message is complete.
        /// </summary>
        public abstract void ErrorProcessingComplete();

        /// <summary>
        /// Occurs when this stream is deadlocked.
        /// </summary>
        public abstract event EventHandler<SessionIdEventArgs> Deadlocked;

        /// <summary>
        /// Raises the <see cref="Deadlocked"/> event.
        /// </summary>
        protected abstract void OnDeadlocked(SessionIdEventArgs e);

        /// <summary>
        /// Occurs when the driver reports an error.
        /// </summary>
        public abstract event EventHandler<DriverErrorEventArgs> DriverError;

        /// <summary>
        /// Raises the <see cref="DriverError"/> event.
        /// </summary>
        protected abstract void OnDriverError(DriverErrorEventArgs e);

        /// <summary>
        /// Occurs when a device clear is initiated.
        /// </summary>
        public abstract event EventHandler<SessionIdEventArgs> DeviceClearInitiated;

        /// <summary>
        /// Occurs when a device clear is completing.
        /// </summary>
        public abstract event EventHandler<SessionIdEventArgs> DeviceClearCompleting;

        /// <summary>
        /// Raises the <see cref="DeviceClearInitiated"/> event.
        /// </summary>
        protected internal abstract void OnDeviceClearInitiated(SessionIdEventArgs e);

        /// <summary>
        /// Raises the <see cref="DeviceClearCompleting"/> event.
        /// </summary>
        protected internal abstract void OnDeviceClearCompleting(SessionIdEventArgs e);

        /// <summary>
        /// Occurs when the address of this stream changes.
        /// </summary>
        public abstract event EventHandler<AddressStatusEventArgs> AddressChanged;

        /// <summary>
        /// Raises the <see cref="AddressChanged"/> event.
        /// </summary>
        protected abstract void OnMyAddressChanged(AddressStatusEventArgs e);

        /// <summary>
        /// Occurs when the remote/local state changes.
        /// </summary>
        public abstract event EventHandler<AddressStatusEventArgs> RemoteLocalChanged;

        /// <summary>
        /// Raises the <see cref="RemoteLocalChanged"/> event.
        /// </summary>
        protected abstract void OnRemoteLocalChanged(AddressStatusEventArgs e);

        /// <summary>
        /// Occurs when a trigger is initiated.
        /// </summary>
        public abstract event EventHandler<SessionIdEventArgs> Trigger;

        /// <summary>
        /// Raises the <see cref="Trigger"/> event.
        /// </summary>
        protected abstract void OnTrigger(SessionIdEventArgs e);

        /// <summary>
        /// Occurs when the service request state changes.
        /// </summary>
        public abstract event EventHandler<ServiceRequestEventArgs> ServiceRequestChanged;

        /// <summary>
        /// Raises the <see cref="ServiceRequestChanged"/> event.
        /// </summary>
        protected abstract void OnServiceRequest(ServiceRequestEventArgs e);

        /// <summary>
        /// Occurs when a query is interrupted.
        /// </summary>
        public abstract event EventHandler<SessionIdEventArgs> QueryInterrupted;

        /// <summary>
        /// Raises the <see cref="QueryInterrupted"/> event.
        /// </summary>
        protected abstract void OnQueryInterrupted(SessionIdEventArgs e);

        /// <summary>
        /// Occurs when a query is unterminated.
        /// </summary>
        public abstract event EventHandler<SessionIdEventArgs> QueryUnterminated;

        /// <summary>
        /// Raises the <see cref="QueryUnterminated"/> event.
        /// </summary>
        protected abstract void OnQueryUnterminated(SessionIdEventArgs e);

        /// <summary>
        /// Occurs when a device clear is initiated.
        /// </summary>
        [Obsolete("use DeviceClearInitiated and DeviceClearCompleting instead", false)]
        public event EventHandler<SessionIdEventArgs> DeviceClear
        {
            add
            {
                // The obsolete event maps only to the start of a device clear; handlers added here
                // never see DeviceClearCompleting.
                DeviceClearInitiated += value;
            }
            remove
            {
                DeviceClearInitiated -= value;
            }
        }

        /// <summary>
        /// Specifies the current overall eos state.
        /// </summary>
        /// <remarks>Typically, this is a multiple bit enumeration.  That is, all of the bits specify the byte being
        /// read is the last and all of the bits must be cleared to clear the state back to *None*.
        /// </remarks>
        [Flags]
        public enum EosReasons
        {
            /// <summary>
            /// All bits are zero.
            /// </summary>            
            None = 0,
            /// <summary>
            /// A query was interrupted.
            /// </summary>
            /// <remarks>
            /// Before the first process of a set of program messages, the instrument must expect to be interrupted 
            /// in a header by a data message from another talker (e.g. a query).  The instrument must be able to
            /// detect and recover from this condition.  Following an interrupted state, the instrument should not 
            /// interpret subsequent bytes from another device as an SCPI “inside” response.  This condition
            /// should not cause the instrument to require the awakening of the parser.  This condition is independent
            /// of the ParsingTerminated condition.
            /// </remarks>
            QueryInterrupted = 1,
	        /// <summary>
            /// If a terminator is read when the instrument expects an <caret> then the instrument ignores (does not process)
            ///  the input line, discards the input line, generates a "<b>-</b>400,<caret>Query Unterminated" event, and resets the
            ///  EOM_Position to zero.
            /// </summary>
            /// <remarks>This is equivalent to the <see cref="ScpiStatusSystem.QueryUnterminated"/> event.</remarks>
            QueryUnterminated = 2,
	        /// <summary>
            /// The query was terminated by a device clear.
            /// </summary>
            DeviceClear = 4,
	        /// <summary>
            /// As a result, of setting or getting the EomParsePosition to zero.
            /// </summary>
            ProgramMessageTerminator = 8,
	        /// <summary>
            /// An end of message was encountered getting the input stream from the device
            /// due to an event such as <see cref="ScpiStatusSystem.QueryInterrupted"/> or
            /// <see cref="ScpiStatusSystem.QueryUnterminated"/>.
            /// </summary>
	        ParsingTerminated = 16,
            /// <summary>
            /// A forced abort of the stream's parsing; ResetEos never clears it.
            /// </summary>
            Target = 32
        }

        /// <summary>
        /// This type is the base type for all stream decorators that add functionality to this object.
        /// </summary>
        internal class Decorator : ScpiStream
        {
            /// <summary>
            /// Stores the real stream that is called when this object receives a
            /// method call.
            /// </summary>
            private ScpiStream m_scpiStream;

            /// <summary>
            /// Stores a sessionId that is based upon the real stream's session id, 
            /// but that may be decarated with additional information.
            /// </summary>
            private SessionId m_sessionId;


            /// <summary>
            /// This type decorates a <see cref="Ieee488Stream"/> type so that it is capable of decorating a message
            /// sent to the instrument with additional GPIB specific information.  Decorating is a well known software
            /// engineering pattern that is useful to wrap a type without changing its intended functionality.
            /// </summary>
            /// <param name="stream">The stream to decorate.</param>
            internal Decorator(ScpiStream stream)
            {
                if (stream == null)
                {
                    throw new ArgumentNullException("stream");
                }

                m_scpiStream = stream;
                // The decorator's session id wraps the inner stream's id together with this
                // decorator, so code holding the id can reach the stream at this layer.
                m_sessionId = new ScpiStreamSessionId(this, stream.SessionId);
            }

            /// <summary>
            /// Gets the real stream being decorated.
            /// </summary>
            /// <remarks>
            /// This is a thread safe property.
            /// </remarks>
            public override ScpiStream DecoratedStream
            {
                get
                {
                    return m_scpiStream;
                }
                // The exchange only makes the reference swap atomic; a call already running keeps
                // using the stream it read before.
                protected internal set
                {
                    // thread safe
                    Interlocked.Exchange(ref m_scpiStream, value);
                }
            }


            /// <summary>
            /// Gets the base stream that is being decorated.
            /// </summary>
            public override ScpiStream BaseScpiStream
            {
                get
                {
                    // get the base stream of the stream that we are decorating
                    // in case the stream itself has decorated.
                    return m_scpiStream.BaseScpiStream;
                }
            }


            public override int ReadByte()
            {
                // Every stream member below is forwarded unchanged; a derived decorator overrides
                // only what its layer adds.
                return m_scpiStream.ReadByte();
            }

            public override void WriteByte(byte value)
            {
                m_scpiStream.WriteByte(value);
            }


            public override bool CanRead
            {
                get
                {
                    return m_scpiStream.CanRead;
                }
            }

            public override bool CanSeek
            {
                get
                {
                    return m_scpiStream.CanSeek;
                }
            }

            public override bool CanWrite
            {
                get
                {
                    return m_scpiStream.CanWrite;
                }
            }

            public override long Length
            {
                get
                {
                    return m_scpiStream.Length;
                }
            }

            public override void SetLength(long value)
            {
                m_scpiStream.SetLength(value);
            }

            public override long Position
            {
                get
                {
                    return m_scpiStream.Position;
                }
                set
                {
                    m_scpiStream.Position = value;
                }
            }


            public override void Flush()
            {
                m_scpiStream.Flush();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return m_scpiStream.Seek(offset, origin);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return m_scpiStream.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                m_scpiStream.Write(buffer, offset, count);
            }

            /// <summary>
            /// Allows the session id to be changed (by a decorator) when the GPIB specific information about this
            /// stream object is updated.
            /// </summary>
            /// <remarks>
            /// The session Id must be unique for each stream only disregarding the GPIB decoration.  That is, when
            /// the GPIB decorator zeros the SessionId then all ScpiStreams that have been decorated must also have a
            /// sessionId that is zero.
            /// This property must be thread safe.
            /// </remarks>
            public override SessionId SessionId
            {
                get
                {
                    return m_sessionId;
                }
                protected internal set
                {
                    // Replacing the id here does not change the inner stream's id; each layer
                    // keeps its own.
                    m_sessionId = value;
                }
            }


            /// <summary>
            /// Implements the sematics at the specified location.  See the class description for more info.
            /// </summary>
            public override void ResetProgramMessageUnitPosition()
            {
                m_scpiStream.ResetProgramMessageUnitPosition();
            }


            /// <summary>
            /// Marks whether or not this is the final response to the user.
            /// </summary>
            /// <remarks>
            /// If a final response stream encounters an error on this stream
            /// then the CDF discards all remaining streams.
            /// </remarks>
            public override bool FinalResponse
            {
                get
                {
                    return m_scpiStream.FinalResponse;
                }
                set
                {
                    m_scpiStream.FinalResponse = value;
                }
            }


            /// <summary>
            /// Implements the semantics of this method at the specified decorator layer.
            /// </summary>
            public override void TerminateParsing()
            {
                m_scpiStream.TerminateParsing();

            }


            /// <summary>
            /// This method should be used by all types that inherit from <see cref="Stream"/> to close this
            /// stream.  
            /// </summary>
            internal override void ActualClose()
            {
                m_scpiStream.ActualClose();
            }


            /// <summary>
            /// Implements the semantics of this method at the specified decorator layer.
            /// </summary>
            /// <returns></returns>
            public override EosReasons WhyEos()
            {
                return m_scpiStream.WhyEos();
            }


            /// <summary>
            /// Implements the semantics of this method at the specified decoration layer.
            /// </summary>
            public override void ProgramMessageUnitParsed()
            {
                m_scpiStream.ProgramMessageUnitParsed();
            }

            /// <summary>
            /// Implements the semantics of this method at the specified decorator layer.
            /// </summary>
            public override long EomParsePosition
            {
                get
                {
                    return m_scpiStream.EomParsePosition;
                }
                set
                {
                    m_scpiStream.EomParsePosition = value;
                }
            }


            /// <summary>
            /// This method is a proxy for the limit that all other implementations of this limit
            /// will call.  The layers then auto magically call this method without the programmer ever
            /// having to worry that eos and read behavior may differ.
            /// </summary>
            [Obsolete("This may become internal as it appears nobody is using it.  If you are using it please contact CDF support. June 3rd, 2007")]
            public override int MaximumProgramMessageUnitSize
            {
                get
                {
                    return m_scpiStream.MaximumProgramMessageUnitSize;
                }
                set
                {
                    m_scpiStream.MaximumProgramMessageUnitSize = value;
                }
            }


            /// <summary>
            /// This method implements the appropriate semantics of this method depending on this layer
            /// of the onion.
            /// </summary>
            /// <param name="reasons"></param>
            /// <returns></returns>
            /// <remarks>Typically, this is a multiple bit enumeration.  That is, all of the bits specify the byte being
            /// read is the last and all of the bits must be cleared to clear the state back
            /// to <see cref="F:EosReasons.None"/>.
            /// </remarks>
            public override bool ResetEos(EosReasons reasons)
            {
                return m_scpiStream.ResetEos(reasons);
            }

            /// <summary>
            /// Implements the semantics of this method for this layer of the onion.
            /// </summary>
            public override void WriteNewLineEnd()
            {
                m_scpiStream.WriteNewLineEnd();
            }

            /// <summary>
            /// Implements the semantics of this method for this layer of the onion.
            /// </summary>
            /// <returns></returns>
            internal override ScpiStatusNumber EndOfMessageParsed()
            {
                return m_scpiStream.EndOfMessageParsed();
            }


            /// <summary>
            /// Allows each decorator to know when the CDF driver mechanism has parsed to the end of the message and is ready
            /// to process the next message.
            /// <remarks>
            /// This method resets the CERR and SERR queues.
            /// </remarks>
            /// </summary>
            public override void ErrorProcessingComplete()
            {
                m_scpiStream.ErrorProcessingComplete();
            }

            /// <summary>
            /// This event occurs when the primary address of this object is changed.  This is only valid for some
            /// types (specifically for the Ieee488Stream).
            /// </summary>
            public override event EventHandler<AddressStatusEventArgs> AddressChanged
            {
                add
                {
                    // Handlers are stored on the inner stream, so subscribing at any layer
                    // subscribes at the bottom, and the event is raised with the inner stream's
                    // state.
                    m_scpiStream.AddressChanged += value;
                }
                remove
                {
                    m_scpiStream.AddressChanged -= value;
                }
            }


            /// <summary>
            /// This method allows derived classes to raise the <see cref="ScpiStream.AddressChanged"/> event.
            /// </summary>
            /// <param name="e">The event arguments to pass through the event system.</param>
            protected override void OnMyAddressChanged(AddressStatusEventArgs e)
            {
                // Raising through the inner stream keeps one set of handlers, so listeners see the
                // event once whichever layer raised it.
                m_scpiStream.OnMyAddressChanged(e);
            }


            public override event EventHandler<SessionIdEventArgs> Deadlocked
            {
                add
                {
                    m_scpiStream.Deadlocked += value;
                }
                remove
                {
                    m_scpiStream.Deadlocked -= value;
                }
            }

            protected override void OnDeadlocked(SessionIdEventArgs e)
            {
                m_scpiStream.OnDeadlocked(e);
            }

            /// <summary>
            /// A device clear is the stream.  The stream should clear everything before rolling the event back up
            /// the system.
            /// </summary>
            /// <remarks>
            /// Actually, this is a bit confused.  This is a callback that informs us that someone else is
            /// issuing a device clear, but can we actually clear it?  On GPIB the sender makes the decision
            /// to clear it, but that isn't true on TCP/IP, where a device can clear a caller and the user obviously
            /// couldn't stop that if they wanted to.  
            /// </remarks>
            public override event EventHandler<SessionIdEventArgs> DeviceClearInitiated
            {
                add
                {
                    // Subscriptions at this layer land on the inner stream, so handlers added
                    // through a decorator still fire when the base stream starts a device clear.
                    m_scpiStream.DeviceClearInitiated += value;
                }
                remove
                {
                    m_scpiStream.DeviceClearInitiated -= value;
                }
            }

            public override event EventHandler<SessionIdEventArgs> DeviceClearCompleting
            {
                add
                {
                    // The completing event is forwarded the same way, so both halves of a device
                    // clear reach the same handler list.
                    m_scpiStream.DeviceClearCompleting += value;
                }
                remove
                {
                    m_scpiStream.DeviceClearCompleting -= value;
                }
            }

            /// <summary>
            /// Implements the syntax and semantics of this method for this stream.
            /// </summary>
            /// <param name="e"></param>
            protected internal override void OnDeviceClearInitiated(SessionIdEventArgs e)
            {
                // A decorator does no clearing of its own here; the inner stream decides what the
                // clear does.
                m_scpiStream.OnDeviceClearInitiated(e);
            }

            /// <summary>
            /// Implements the decorator behavior required to implement this method.
            /// </summary>
            /// <param name="e"></param>
            protected internal override void OnDeviceClearCompleting(SessionIdEventArgs e)
            {
                m_scpiStream.OnDeviceClearCompleting(e);
            }


            public override event EventHandler<DriverErrorEventArgs> DriverError
            {
                add
                {
                    m_scpiStream.DriverError += value;
                }
                remove
                {
                    m_scpiStream.DriverError -= value;
                }
            }

            protected override void OnDriverError(DriverErrorEventArgs e)
            {
                m_scpiStream.OnDriverError(e);
            }


            public override event EventHandler<SessionIdEventArgs> QueryInterrupted
            {
                add
                {
                    m_scpiStream.QueryInterrupted += value;
                }
                remove
                {
                    m_scpiStream.QueryInterrupted -= value;
                }
            }

            protected override void OnQueryInterrupted(SessionIdEventArgs e)
            {
                m_scpiStream.OnQueryInterrupted(e);
            }


            public override event EventHandler<SessionIdEventArgs> QueryUnterminated
            {
                add
                {
                    m_scpiStream.QueryUnterminated += value;
                }
                remove
                {
                    m_scpiStream.QueryUnterminated -= value;
                }
            }

            protected override void OnQueryUnterminated(SessionIdEventArgs e)
            {
                m_scpiStream.OnQueryUnterminated(e);
            }



            public override event EventHandler<AddressStatusEventArgs> RemoteLocalChanged
            {
                add
                {
                    m_scpiStream.RemoteLocalChanged += value;
                }
                remove
                {
                    m_scpiStream.RemoteLocalChanged -= value;
                }
            }

            protected override void OnRemoteLocalChanged(AddressStatusEventArgs e)
            {
                m_scpiStream.OnRemoteLocalChanged(e);
            }


            public override event EventHandler<ServiceRequestEventArgs> ServiceRequestChanged
            {
                add
                {
                    m_scpiStream.ServiceRequestChanged += value;
                }
                remove
                {
                    m_scpiStream.ServiceRequestChanged -= value;
                }
            }

            protected override void OnServiceRequest(ServiceRequestEventArgs e)
            {
                m_scpiStream.OnServiceRequest(e);
            }


            /// <summary>
            /// This event occurs fr each stream when a trigger is initiated.
            /// </summary>
            /// <remarks>All streams receive this event, but it is ignored by streams that do not support
            /// the notion of a trigger itself.</remarks>
            public override event EventHandler<SessionIdEventArgs> Trigger
            {
                add
                {
                    // Trigger handlers land on the inner stream, so a stream beneath that ignores
                    // triggers also ignores handlers added here.
                    m_scpiStream.Trigger += value;
                }
                remove
                {
                    m_scpiStream.Trigger -= value;
                }
            }

            protected override void OnTrigger(SessionIdEventArgs e)
            {
                m_scpiStream.OnTrigger(e);
            }



            /// <summary>
            /// Stores information about the <see cref="SessionId" /> of the base scpi stream as well as the stream
            /// which it belongs.  The session id is decorated to provide access of the decorated session id to 
            /// code.
            /// </summary>
            /// <remarks>
            /// This is public because it is used by other code that needs access to the actual reader/writer that this
            /// session id corresponds to.  For instance, <see cref="SessionId.LastSerialPoll"/> has to operate by resetting
            /// state on the stream that corresponds to the session id of the decorated session id object.
            /// </remarks>
            internal class ScpiStreamSessionId : SessionId.Decorator, IScpiSessionId
            {
                /// <summary>
                /// Maintains an association between this session id and the scpi stream. This is necessary because there may be more than one ScpiStream that
                /// have the same session id.
                /// </summary>
                private ScpiStream m_scpiStream;

                /// <summary>
                /// Constructor
                /// </summary>
                public ScpiStreamSessionId(ScpiStream stream, SessionId sessionId)
                    : base(sessionId)
                {
                    // The stream is kept beside the id because several streams may share one
                    // session id and only this link says which one the id belongs to.
                    m_scpiStream = stream;
                }

                /// <summary>
                /// Gets the backing stream used to store state that correspond to this session id.
                /// </summary>
                public ScpiStream ScpiStream
                {
                    get
                    {
                        return m_scpiStream;
                    }
                }

            }
        }
    }
#endregion
}
