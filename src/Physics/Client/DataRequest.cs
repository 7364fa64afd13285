using System;

namespace Agilent.Cdf.Api.Physics.Client
{
    /// <summary>
    /// DataRequest Class
    /// <para>
    /// This class handles storing all the pertinant DataRequest Data as well as the subrequests.  Only one Subrequest can be stored
    /// for each RequestName, without checking if its a valid DataRequest this mechanism is maintained through using the ContainsDataRequest
    /// of the base Request class
    /// </para>
    /// </summary>
    public abstract class DataRequest : Request, IDataRequest
    {
        #region Data Members (2)

        private bool m_automaticParameterUpdateCheck = true;
        private ISettings m_oldSettings = null;

        #endregion

        #region Constructors and Destructors (1)

        /// <summary>
        /// DataRequest Constructor
        /// </summary>
        /// <param name="name">
        /// Name of the Request
        /// </param>
        protected DataRequest(RequestName name)
            : base(name)
        {
        }

        #endregion

        #region Properties (1)

        /// <summary>
        /// Indicates whether requests will check for deep changes in parameters when deciding whether to submit.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the settings object will be checked for changes when deciding whether to submit the request to the server; otherwise, <c>false</c>.
        /// </value>
        public bool AutomaticParameterUpdateCheck
        {
            get { return m_automaticParameterUpdateCheck; }

            set { m_automaticParameterUpdateCheck = value; }
        }
        #endregion
        #region Methods and Operators (3)

        /// <summary>
        /// Gets the Settings Collection that defines the parameter settings for the DataRequest
        /// </summary>
        /// <returns>
        /// Returns the parameter settings for this DataRequest
        /// </returns>
        public abstract ISettings Settings { get; }
        /// <summary>
        /// Sends the Request to the server if its data or settings changed.
        /// </summary>
        /// <param name="deepParameterCopy">
        /// <c>true</c> if all nested requests, parameters, and settings should be checked.
        /// <c>false</c> if only the primary request's settings should be checked.
        /// </param>
        internal bool SubmitIfDataChanged(bool deepParameterCopy)
        {
            bool anyChanged = false;

            // unless otherwise specified do the parameter change check automatically...
            if (this.AutomaticParameterUpdateCheck && this.Settings != null)
            {
                //if the old copy of the settings is different than the new one...
                if (m_oldSettings == null || (Settings.Equals(m_oldSettings) == false))
                {
                    DataChanged = true;
                    //...Update the old copy with the new data.
                    m_oldSettings = Settings;
                }
            }

            // If either the parameters or the data request changed, then resubmit this request
            if (this.DataChanged)
            {
                // The flag is cleared only after Submit returns, so a failing submit leaves the
                // request marked for retry.
                this.Submit();
                anyChanged = true;
                this.DataChanged = false;
            }

            if (deepParameterCopy)
            {
                // if DataRequest contains a subrequest, recursively submit it...
                foreach (DataRequest dataRequest in DataRequestCollection)
                {
                    //Subsets are a special domain, echo/echo is not allowed at this point.
                    if (dataRequest.Name != this.Name)
                    {
                        anyChanged |= dataRequest.SubmitIfDataChanged(deepParameterCopy);
                    }
                }
            }

            // Children submitted above now hold real ticket ids, so any zero entries are replaced.
            if (IsInvalidTicketReferenced())
            {
                this.UpdateReferencingTicketList();
            }

            return anyChanged;
        }

        /// <summary>
        /// Submits this instance request to the server.
        /// <para> Submit the new request and retrieve the returned ticket number, or update the existing request with any modifications. </para>
        /// </summary>
        private void Submit()
        {
            lock (this)
            {
                // Ticket 0 means never submitted: a new request gets a ticket, otherwise the
                // existing one is modified.
                if (this.Id.RequestId == 0)
                {
                    this.Id = ProxyManager.Instance.GetProxy().SubmitNewRequest(this);
                }
                else
                {
                    ProxyManager.Instance.GetProxy().ModifyExistingRequest(this.Id, this);
                }
            }
        }
        #endregion
        #region IDataRequest Members

        /// <summary>
        /// Creates a shallow copy of the <see cref="DataRequest"/> object
        /// </summary>
        /// <returns>The shallow copy.</returns>
        public virtual IDataRequest Clone()
        {
            // Shallow: the clone shares the child collection, ticket list and settings with the
            // original.
            return (IDataRequest)MemberwiseClone();
        }

        #endregion
    }
}
