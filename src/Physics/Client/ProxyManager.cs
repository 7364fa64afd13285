using System;
using System.Collections.Generic;


namespace Agilent.Cdf.Api.Physics.Client
{
	/// <summary>
	/// This class is used to manage the list of possible proxies for a client.
	/// </summary>
	public class ProxyManager
	{
		List<IProxy> m_proxyList;
		static ProxyManager m_proxyManager = new ProxyManager();

		/// <summary>
		/// Singleton pattern designed to make an instance available to any class.
		/// </summary>
		public static ProxyManager Instance
		{
			get {return m_proxyManager;}
		}

        /// <summary>
        /// This method returns a handle to the proxy class for a given
        /// server id. "0" is reserved as a local server. Any other proxies 
        /// would be created when you discover a server. The GetProxy method here just pulls them.
        /// </summary>
        /// <returns>An implmentation of the IProxy class.  Either LocalProxy or RemoteProxy.</returns>
        internal IProxy GetProxy()
        {
            // the default to get the local proxy
            return GetProxy(0);
        }

        /// <summary>
        /// This method returns a handle to the proxy class for a given
        /// server id. "0" is reserved as a local server. Any other proxies 
        /// would be created when you discover a server. The GetProxy method here just pulls them.
        /// </summary>
        /// <param name="serverID">Index of the server, 0 for the local server</param>
        /// <returns>The proxy of the given server</returns>
        internal IProxy GetProxy(int serverID)
        {
            // Index 0 is always the LocalProxy added by the constructor, so GetProxy() never
            // throws.
            if ((0 <= serverID) && (serverID < m_proxyList.Count))
                return m_proxyList[serverID];
            
            throw new System.ArgumentException("serverID out of range");
		}

		/// <summary>
		/// Constructor
		/// </summary>
		private ProxyManager()
		{
			// The static field initializer runs this once, so the single instance already holds
			// the local proxy before Instance is first read.
			m_proxyList = new List<IProxy>();
			m_proxyList.Add(new LocalProxy());
		}
	}
}
