using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Agilent.Cdf.Api.Physics.Client
{
    /// <summary>
    /// Request Classs
    /// <para>
    /// This class handles basic DataRequests and is the basis for ExportRequest class
    /// </para>
    /// </summary>
    public abstract class Request
    {
        private readonly RequestName m_name;
        private Collection<DataRequest> m_dataRequestCollection;
        private Ticket m_id;                               // Default ID, signifies a new Request 
        private Collection<int> m_referencingTicketList;
        private bool m_requestingRepeat;
        /// <summary>
        /// Starts true so a new request is submitted on its first check.
        /// </summary>
        private bool m_dataChanged = true;                  // Default True : Request on construction gets Data Changed Flagged.

        /// <summary>
        /// Request Constructor
        /// </summary>
        /// <param name="name">
        /// Request Name
        /// </param>
        protected Request(RequestName name)
        {
            m_referencingTicketList = new Collection<int>();
            m_name = name;
            // A new ticket marks a request not yet submitted; Submit sends a new request while
            // RequestId is 0.
            m_id = new Ticket();
            m_dataRequestCollection = new Collection<DataRequest>();
        }
        /// <summary>
        /// Gets the Name of the Request
        /// </summary>
        public RequestName Name
        {
            get { return m_name; }
        }
        /// <summary>
        /// DataRequest Collection
        /// </summary>
        public Collection<DataRequest> DataRequestCollection
        {
            get { return m_dataRequestCollection; }
        }

        /// <summary>
        /// Gets or sets whether the Data has Changed.
        /// </summary>
        public bool DataChanged
        {
            get { return m_dataChanged; }
            protected set { m_dataChanged = value; }
        }

        /// <summary>
        /// Gets or Sets the Request Ticket
        /// </summary>
        public Ticket Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        /// <summary>
        /// Reference to the overall data request
        /// </summary>
        public Collection<int> ReferencingTickets
        {
            get { return m_referencingTicketList; }
        }
        /// <summary>
        /// Inserts a new <c>DataRequest</c> into the collection
        /// </summary>
        /// <param name="dataRequest">The newly subscribed <see cref="DataRequest"/></param>
        /// <exception cref="InvalidOperationException">If a collection already contains a part, first remove it and then add it</exception>
        public void AddDataRequest(DataRequest dataRequest)
        {
            // Null and duplicates, checked through nested requests too, are rejected before
            // anything changes.
            if (dataRequest == null)
            {
                throw new ArgumentNullException("Trying to add null dataRequest");
            }
            else if (ContainsDataRequest(dataRequest))
            {
                throw new InvalidOperationException("Trying to add a DataRequest instance that already exists");
            }
            else
            {
                //anything we could possibly add means the data needs to change
                DataChanged = true;
                m_dataRequestCollection.Add(dataRequest);
                UpdateReferencingTicketList();
            }
        }
        /// <summary>
        /// Removes a defined <see cref="DataRequest"/> object from the collection
        /// </summary>
        /// <param name="dataRequest">the desired <see cref="DataRequest"/></param>
        /// <exception cref="InvalidOperationException">If the collection doesn't contain the DataRequest</exception>
        public void RemoveDataRequest(DataRequest dataRequest)
        {
            // Returns right after removing, since changing the collection would break further
            // enumeration.
            foreach (DataRequest tempRequest in m_dataRequestCollection)
            {
                // Utilize equals method for the derived class
                if (tempRequest.Equals(dataRequest))
                {
                    DataChanged = true;
                    m_dataRequestCollection.Remove(tempRequest);
                    UpdateReferencingTicketList();
                    return;
                }
            }
            //this will get thrown if nothing was successfully removed
            throw new InvalidOperationException("Trying to remove a DataRequest instance that doesn't exist");
        }
        /// <summary>
        /// this Overload allows users to remove a <c>DataRequest</c> by specifying the request Id
        /// </summary>
        /// <param name="ticket">The request id of the <c>DataRequest</c></param>
        /// <exception cref="InvalidOperationException">If the collection doesn't contain the DataRequest</exception>
        public void RemoveDataRequest(int ticket)
        {
            foreach (DataRequest tempRequest in m_dataRequestCollection)
            {
                if (tempRequest.Id.RequestId == ticket)
                {
                    DataChanged = true;
                    m_dataRequestCollection.Remove(tempRequest);
                    UpdateReferencingTicketList();
                    return;
                }
            }
            //this will get thrown if nothing was successfully removed
            throw new InvalidOperationException("Trying to remove a DataRequest with ticket that doesn't exist");
        }

        /// <summary>
        /// Used to see if the <c>DataRequest</c> already exists within the collection, this function is 
        /// recursive, which means we search subrequests as well.
        /// </summary>
        /// <param name="dataRequest">The request to look for.</param>
        /// <returns><c>true</c> if the request was found; otherwise, <c>false</c>.</returns>
        public bool ContainsDataRequest(DataRequest dataRequest)
        {
            bool containsRequest = false;
            foreach (DataRequest tRequest in m_dataRequestCollection)
            {
                //we found the desired request :)
                if (tRequest.Equals(dataRequest))
                {
                    containsRequest = true;
                    break;
                }
                //we've reached the end of the master, this short circuits
                //the search if we have multiple masters
                else if (tRequest.Equals(this))
                {
                    break;
                }
                //try the next level down
                if (tRequest.ContainsDataRequest(dataRequest))
                {
                    containsRequest = true;
                    break;
                }
            }
            return containsRequest;
        }
        /// <summary>
        /// Updates the referencing ticket list with the appropriate request ids
        /// </summary>
        protected void UpdateReferencingTicketList()
        {
            // Rebuilt from scratch in collection order, so tickets match the current children one
            // for one.
            ReferencingTickets.Clear();
            DataChanged = true;

            foreach (DataRequest tRequest in m_dataRequestCollection)
            {
                // Add Ticket Number
                ReferencingTickets.Add(tRequest.Id.RequestId);
            }
        }
        /// <summary>
        /// Checks to see if tickets are still valid
        /// </summary>
        /// <returns>True if there are invalid tickets in the Request</returns>
        protected bool IsInvalidTicketReferenced()
        {
            foreach (int reference in ReferencingTickets)
            {
                // Ticket id 0 marks a child that has not been submitted yet.
                if (reference == 0)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Indicates whether the request is currently being repeated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if repeating requests; otherwise, <c>false</c> to only request once.
        /// </value>
        public bool RepeatingRequest
        {
            get { return m_requestingRepeat; }
            set { m_requestingRepeat = value; }
        }
    }

}
