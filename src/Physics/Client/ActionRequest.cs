using System;

namespace Agilent.Cdf.Api.Physics.Client
{
	public abstract class ActionRequest : DataRequest, IActionRequest
	{
		protected ActionRequest( RequestName name ) : base( name )
		{
			this.AddDataRequest( this );
		}

		/// <summary>
		/// This method has been marked as deprecated, please use ProcessAsync(), since
		/// this method is expicitly asynchronous.
		/// </summary>
		[Obsolete("Please use ProcessAsync() because this is an asynchronous process.", false)]
		public void Process()
		{
			ProcessAsync(null, true);
		}

		/// <summary>
		/// Submits the ActionRequest the Physics Manager to be processed.
		/// </summary>
		public void ProcessAsync()
		{
			ProcessAsync(null, true);
		}

		public void ProcessAsync(object submissionId)
		{
			ProcessAsync(submissionId, true);
		}

		public void ProcessAsync(object submissionId, bool deepParameterCopy)
		{
			bool modified = false;
			
			// The Ticket that is sent to the Physics Manager will have the requestId
			// from the original request, but will also be uniquely identitified with the submissionId.
			this.Id = new Ticket(this.Id.RequestId, submissionId);

			// This includes this request itself, which the constructor added, so its own changed
			// data is submitted too.
			foreach ( DataRequest dr in this.DataRequestCollection )
			{
				// submit all the changed parameters and collect whether anything was changed
				modified |= dr.SubmitIfDataChanged(deepParameterCopy);
			}

			if ( IsInvalidTicketReferenced() )
			{
				UpdateReferencingTicketList();
			}

			// A RequestId of 0 means the request has never been submitted, so a new one is created
			// and the returned ticket replaces Id.
			if ( Id.RequestId == 0 )
			{
				Id = ProxyManager.Instance.GetProxy().SubmitNewActionRequest(this);
				DataChanged = false;
			}
			else
			{
				// Unchanged data is only repeated. It is not sent again.
				if ( modified )
				{
					ProxyManager.Instance.GetProxy().ModifyExistingActionRequest(Id, this);
					DataChanged = false;
				}
				else
				{
					ProxyManager.Instance.GetProxy().RepeatExistingActionRequest(Id);
				}
			}	
		}

		/// <summary>
		/// Queries the capability of this request.
		/// </summary>
		/// <returns></returns>
		public Object QueryCapability()
		{
			return ProxyManager.Instance.GetProxy().QueryCapability(this);
		}

		/// <summary>
		/// Aborts the submission of this request identified by the given submission Id.
		/// </summary>
		/// <param name="submissionId"></param>
		public void Abort( Object submissionId )
		{
			// Abort targets one submission of this request, matched by the same
			// RequestId/SubmissionId pairing used by ProcessAsync.
			Ticket requestTicket = default(Ticket);

			requestTicket.RequestId = this.Id.RequestId;
			requestTicket.SubmissionId = submissionId;

			ProxyManager.Instance.GetProxy().Abort( this.Name, requestTicket );
		}

		public void Abort()
		{
			this.Abort(null);
		}

		public static void Suspend()
		{
			ProxyManager.Instance.GetProxy().Suspend();
		}

		public static void Resume()
		{
			ProxyManager.Instance.GetProxy().Resume();
		}

		public void Reserve()
		{
			ProxyManager.Instance.GetProxy().Reserve( this.Name );
		}

		public void Unreserve()
		{
			ProxyManager.Instance.GetProxy().Unreserve( this.Name );
		}

		// Events #####################################################################################

		public event EventHandler<PhysicsWorkerCompletedEventArgs> CompletedEvent
		{
			add
			{
				// Subscribing before the first submission registers the request, so the proxy has
				// a RequestId to attach the handler to.
				if ( this.Id.RequestId == 0 )
				{
					this.Id = ProxyManager.Instance.GetProxy().SubmitNewRequest( this );
				}

				ProxyManager.Instance.GetProxy().AddCompleteEvent( this, value );
			}
			remove { ProxyManager.Instance.GetProxy().RemoveCompleteEvent( this, value ); }
		}

		public event EventHandler<PhysicsIncrementalResultsChangedEventArgs> ProgressChangedEvent
		{
			add
			{
				if ( this.Id.RequestId == 0 )
				{
					this.Id = ProxyManager.Instance.GetProxy().SubmitNewRequest( this );
				}

				ProxyManager.Instance.GetProxy().AddProgressChangedEvent( this, value );
			}
			remove { ProxyManager.Instance.GetProxy().RemoveProgressChangedEvent( this, value ); }
		}

		public event EventHandler<PhysicsWorkerCompletedEventArgs> CapabilityChangedEvent
		{
			add
			{
				if ( this.Id.RequestId == 0 )
				{
					this.Id = ProxyManager.Instance.GetProxy().SubmitNewRequest( this );
				}

				ProxyManager.Instance.GetProxy().AddCapabilityChangedEvent( this, value );
			}
			remove { ProxyManager.Instance.GetProxy().RemoveCapabilityChangedEvent( this, value ); }
		}
	}
}
