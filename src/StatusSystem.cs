using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api {
	/// <summary>
	/// StatusSystem collects information on the status of an instrument. It manages a priority
	/// queue of StatusQueueItems which can be read by the caller. StatusSystem is used internally by
	/// the InstrumentSystem and Session objects so typically there is no need for the caller to
	/// directly use this class.
	/// </summary>
	public abstract class StatusSystem {
		private readonly WeakReference m_selfRef;

		internal StatusSystem() {
			// Registered in a synchronized table so PublishEverywhere can reach every live
			// instance; a weak reference to the instance is both key and value.
			m_selfRef = new WeakReference(this);
			s_allInstances.Add(m_selfRef, m_selfRef);
		}

		static StatusSystem() {
			// Lets tests reset the static registries and the instance table between runs.
			TestUtil.OnCleanGlobalState += Test.CleanGlobalState;
		}

		~StatusSystem() {
			// The table holds only a weak reference, so this finalizer removes the entry once
			// the instance is no longer used.
			s_allInstances.Remove(m_selfRef);
		}

		#region Inner Types

		/// <summary>
		/// Encapsulates a localizable message which can be converted to a string. The
		/// localizable message can be specified verbatim, or as a resource ID which is
		/// to be looked up in a resource file, or from enum registered by RegisterMessageCatalog.
		/// If it's from a resource file, it's export by a specific ResourceManager.
		/// </summary>
		[Serializable]
		internal struct ResourceId {
            /// <summary>
            /// Set by LoadScpiStandardStrings, so the standard catalog is registered on first use
            /// of an enum ResourceId rather than in a static constructor.
            /// </summary>
            private static bool s_resourcesLoaded = false;

			public ResourceId(ResourceManager resourceManager, string resourceId) {
				m_resourceManager = resourceManager;
				m_id = resourceId;
				m_enum = null;
				m_type = typeof(string);
			}

			public ResourceId(Enum e) {
				m_enum = e;
				m_resourceManager = null;
				if (e == null) {
					m_id = null;
					m_type = typeof(object);
				} else {
					m_id = e.ToString();
					m_type = e.GetType();

					// the ScpiStandard strings are registered only when the first ResourceId is created.  This is slightly more
					// efficient than doing it in the static constructor and bloating every process with it.
					if (!s_resourcesLoaded) {
						// Must run before the registered-type lookup below so ScpiStatusNumber
						// values find their catalog.
						LoadScpiStandardStrings();
					}

					// is the enum registered?
					if (!s_enumResourceManagers.TryGetValue(m_type, out m_resourceManager)) {
						// not registered, look for a legacy message catalog
						if (!FindLegacyMessageCatalog()) {
							// no message catalog at all - look for the integer value
							int intValue = Convert.ToInt32(e);
							// Falls back to the integer as the key, e.g. a value of -100 becomes
							// the key "-100"; if no legacy catalog has that either,
							// m_resourceManager stays null.
							m_id = intValue.ToString();
							FindLegacyMessageCatalog();
						}
					}
				}
			}

			/// <summary>
			/// Lets an enum value be passed wherever a ResourceId is expected.
			/// </summary>
			public static implicit operator ResourceId(Enum e) {
				return new ResourceId(e);
			}

            /// <summary>
            /// Loads the ScpiStandardStrings resource file into memory and registers it.
            /// </summary>
            internal static void LoadScpiStandardStrings() {
               s_resourcesLoaded = true;
               // The manager is created once and reused; registration itself runs again each time,
               // which adds to s_enumResourceManagers and throws if ScpiStatusNumber is already
               // there.
               if (s_scpiStandardStringsResourceManager == null) {
                  Assembly thisAssembly = typeof(StatusSystem).Assembly;
                  s_scpiStandardStringsResourceManager = new ResourceManager("Agilent.Cdf.Api.ScpiStandardStrings", thisAssembly);
               }
               RegisterMessageCatalog(typeof(ScpiStatusNumber), s_scpiStandardStringsResourceManager);
            }

			/// <summary>
			/// Compiled out of release builds; in debug it throws if the message cannot be resolved
			/// in the invariant culture.
			/// </summary>
			[Conditional("DEBUG")]
			public void Validate() {
				GetString(CultureInfo.InvariantCulture, true);
			}

			/// <summary>
			/// Looks up the provided ID on the provided ResourceManager and returns the string, or null if the resource
			/// is not found or is empty.
			/// </summary>
			/// <param name="resourceManager"></param>
			/// <param name="resourceId"></param>
			/// <returns></returns>
			private static string LookupMessage(ResourceManager resourceManager, string resourceId) {
				// Null or empty results count as "not found" so the legacy search moves on to the
				// next catalog.
				try {
					string localizedMessage = resourceManager.GetString(resourceId);
					if (!string.IsNullOrEmpty(localizedMessage)) {
						return localizedMessage;
					}
				}
				catch (MissingManifestResourceException) {
					// Getting this exception implies that there simply isn't a resource stored for this culture.
				}
				return null;
			}

			/// <summary>
			/// Loops through the legacy Message Catalogs that are registered (see RegisterMessageCatalog) looking for one that contains the key.
			/// </summary>
			/// <returns></returns>
			private bool FindLegacyMessageCatalog() {
				// Legacy catalogs are inserted at the front on registration, so the most recently
				// registered one wins.
				foreach (ResourceManager resourceManager in s_legacyResourceManagers) {
					if (LookupMessage(resourceManager, m_id) != null) {
						this.m_resourceManager = resourceManager;
						return true;
					}
				}
				return false;
			}

			public bool IsNull {
				get {
					// Only a null enum gives this state; a ResourceId with a key but no catalog is
					// not null.
					return m_id == null && m_resourceManager == null;
				}
			}

			/// <summary>
			/// True if this instance is suitable for inclusion in an error queue: it isn't empty, and the
			/// id can be converted to a string using the hard-coded InvariantCulture.  (Exceptions are unacceptable
			/// in an error queue because they'd trigger a recursive situation.)
			/// </summary>
			public bool IsQueueable {
				get {
					// No catalog means GetString would throw, and an exception here would recurse
					// into the error queue.
					if (m_resourceManager == null) {
						return false;
					}
					if (this.GetString(CultureInfo.InvariantCulture, false) == null) {
						// we couldn't find the entry even in the hard-coded invariant language.
						return false;
					}
					return true;
				}
			}

			/// <summary>
			/// Extracts the resource from the ResourceManager specified in the constructor.
			/// </summary>
			/// <param name="cultureInfo">specifies which culture should be used for looking up the message.</param>
			/// <param name="failIfMissing">if true, will throw if the resource is missing rather than return null.</param>
			public string GetString(CultureInfo cultureInfo, bool failIfMissing) {
				// A null ResourceId yields null even when failIfMissing is true.
				if (this.IsNull) {
					return null;
				}
				if (m_resourceManager == null) {
					throw new MissingManifestResourceException(
						string.Format("Message catalog not found for type {0}.", m_type));
				}

				// Unlike LookupMessage, this call is not guarded against
				// MissingManifestResourceException.
				string localizedMessage = m_resourceManager.GetString(m_id, cultureInfo);
				if (localizedMessage == null) {
					// If the resource manager didn't return a message, then retry the lookup on the legacy resource managers
					if (FindLegacyMessageCatalog()) {
						return m_resourceManager.GetString(m_id, cultureInfo);
					}
				}
				// Reached with null only when no legacy catalog had the key either.
				if (localizedMessage == null) {
					if (failIfMissing) {
						throw new MissingManifestResourceException(
							string.Format("Message catalog entry not found for value {0} of type {1}.",
							m_id, m_type));
					}
				}
				return localizedMessage;
			}

			static ResourceId() {
				// After test cleanup wipes the registries, the standard catalog is registered
				// again.
				TestUtil.OnRestoreInitialState += Test.RestoreInitialState;
			}

			static class Test {
				public static void RestoreInitialState(object sender, EventArgs e) {
					LoadScpiStandardStrings();	// load after a wipe
				}
			}

			ResourceManager m_resourceManager;
			string m_id;
			Enum m_enum;

			Type m_type;
            static ResourceManager s_scpiStandardStringsResourceManager;
		}

		private static class Test {
			/// <summary>
			/// Replaces the static registries with empty ones and drops all tracked instances; test
			/// use only.
			/// </summary>
			public static void CleanGlobalState(object sender, EventArgs e) {
				s_enumResourceManagers = new Dictionary<Type, ResourceManager>();
				s_legacyResourceManagers = new List<ResourceManager>();
				s_standardErrorIntMessageTable = new Dictionary<int, ResourceId>();
				s_allInstances.Clear();
			}
		}

		#endregion

        /// <summary>
        /// Holds all the instances of this class (including all derived classes).
        /// Each instance is stored through a weak reference that is both the key and the value.
        /// </summary>
        private static Hashtable/*<WeakReference,WeakReference>*/ s_allInstances = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Keyed by enum type; Add throws if the same type is registered twice.
		/// </summary>
		private static Dictionary<Type, ResourceManager> s_enumResourceManagers = new Dictionary<Type, ResourceManager>();
		/// <summary>
		/// Ordered newest first; searched linearly on every fallback lookup.
		/// </summary>
		private static List<ResourceManager/*!*/>/*!*/ s_legacyResourceManagers = new List<ResourceManager/*!*/>();
		/// <summary>
		/// Integer error numbers 1..32767 mapped to messages by the RegisterError overloads.
		/// </summary>
		private static Dictionary<int, ResourceId> s_standardErrorIntMessageTable = new Dictionary<int, ResourceId>();

		#region Methods

		#region Internal

		internal virtual void OverlappedOperationStarted(SessionId sessionId) { }

		internal virtual void OverlappedOperationCompleted(SessionId sessionId) { }

		abstract internal void InternalAddSessionId(SessionId sessionId);
		abstract internal void InternalRemoveSessionId(SessionId sessionId);
		abstract internal void Enqueue(StatusQueueItem item, SessionId sessionId);

		/// <summary>
		/// Pushes the supplied status/error output onto the queue, which is maintained independently for each session.
		/// Warning: this should be used only if it's necessary to publish to a SPECIFIC QUEUE, i.e. if it's associated with a query.
		/// The event is a status item that is independent of any query should be published with DoPublish(StatusQueueInfo info, null)
		/// or DoPublish(StatusQueueInfo info) instead.
		/// </summary>
		internal void Publish(StatusQueueItem info, SessionId sessionId) {
			// Session publishes require a session; a null here would be treated as a global
			// publish by DoPublish.
			if (sessionId == null) {
				throw new ArgumentNullException("sessionId");
			}
			DoPublish(info, sessionId);
		}

		/// <summary>
		/// Pushes the supplied status/error output onto EVERY session/global status/error queue.  Should be used if the function being called is associated with 
		/// no particular session.  (Examples: when a user presses the Local button, ERROR_BUSY is logged to EVERY session because the operator could be directly 
		/// interfering with a operation on any of the queues.  Commands received via the command server - a global entity containing no particular session - would 
		/// use this function as well.)  No error flag is encountered in this function for session-specific errors because session-specific error numbers are used 
		/// to publish to the individual session instances of StatusSystem.
		/// </summary>
		internal static void PublishEverywhere(StatusQueueItem info) {
			// Holding the table's lock keeps instances from being added or removed
			// mid-enumeration; each DoPublish runs under this lock.
			lock (s_allInstances.SyncRoot) {
				foreach (WeakReference reference in s_allInstances.Keys) {
					StatusSystem statusSystem = reference.Target as StatusSystem;
					if (statusSystem == null) {
						continue;
					}
					// A null session makes each instance validate the item as global, so a
					// session-specific status throws from the first instance reached.
					statusSystem.DoPublish(info, null);
				}
			}
		}

		/// <summary>
		/// Validates the item against the kind of queue it goes to (session-specific if a session is given, global otherwise) and enqueues it.
		/// </summary>
		private void DoPublish(StatusQueueItem item, SessionId sessionId) {
			// A non-null session selects session rules, null selects global rules; validation runs
			// before Enqueue so a rejected item is never queued.
			if (sessionId != null) {
				ValidateSessionSpecificStatusId(item.StatusId);
			} else {
				ValidateGlobalStatusId(item.StatusId);
			}
			Enqueue(item, sessionId);
		}

		/// <summary>
		/// Checks whether the code being included in a global queue is valid to be included there.
		/// </summary>
		[Obsolete("Obsoleted 5/29/2007.  Please use ValidateGlobalStatusId(Enum) instead.")]
		private static void ValidateGlobalError(int errorNumber) {
			throw new NotSupportedException("Obsoleted 5/29/2007.  Please use ValidateGlobalStatusId(Enum) instead.");
		}

        /// <summary>
        /// Checks whether the code being included in a global queue is valid to be included there.
        /// </summary>
        private static void ValidateGlobalStatusId(Enum statusId)
        {
           // Only categories listed in IsSessionSpecificStatusId are refused; anything else,
           // including PowerOn, may be published globally.
           if (IsSessionSpecificStatusId(statusId))
           {
              throw Utilities.CreateArgumentOutOfRangeException("statusId", statusId, "Tried to do a global publish of a session-specific status/error.");
           }
        }

		/// <summary>
		/// Checks whether the code being included in a session-specific queue is valid to be included there.
		/// </summary>
		[Obsolete("Obsoleted 5/29/2007.  Please use ValidateSessionSpecificStatusId(Enum) instead.")]
		private static void ValidateLocalError(int errorNumber) {
			throw new NotSupportedException("Obsoleted 5/29/2007.  Please use ValidateSessionSpecificStatusId(Enum) instead.");
		}

        /// <summary>
        /// Checks whether the code being included in a session-specific queue is valid to be included there.
        /// </summary>
        private static void ValidateSessionSpecificStatusId(Enum statusId)
        {
           // Only PowerOn is refused here; other categories, including ones in neither list, are
           // allowed per session.
           if (IsGlobalStatusId(statusId))
           {
              throw Utilities.CreateArgumentOutOfRangeException("statusId", statusId, "Tried to do a session-specific publish of a global status/error.");
           }
		}
		#endregion

		#region Publics

        /// <summary>
        /// Registers the specified ResourceManager as a catalog containing ResourceIds describing status items.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use RegisterMessageCatalog(Enum, ...) instead, this legacy method results in poor performance.  Obsoleted 4/18/07.")]
        public static void RegisterMessageCatalog(ResourceManager resourceManager) {
            // Inserted at the front so newer legacy catalogs take priority in
            // FindLegacyMessageCatalog.
            s_legacyResourceManagers.Insert(0, resourceManager);
        }

		/// <summary>
		/// Registers the specified ResourceManager as a catalog which contains information about values of the specified enum type.
		/// The ResourceManager should be set up to use string keys which are the names of the enumerated values.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void RegisterMessageCatalog(ResourceManager resourceManager, Type enumType) {
			if (!enumType.IsEnum) {
				throw new ArgumentException("Must be an enum type.", "enumType");
			}
			// Dictionary.Add throws ArgumentException if the type is already registered.
			s_enumResourceManagers.Add(enumType, resourceManager);
		}

		/// <summary>
		/// Registers the specified ResourceManager as a catalog which contains information about values of the specified enum type.
		/// The ResourceManager should be set up to use string keys which are the names of the enumerated values.
		/// </summary>
		public static void RegisterMessageCatalog(Type enumType, ResourceManager resourceManager) {
			if (!enumType.IsEnum) {
				throw new ArgumentException("Must be an enum type.", "enumType");
			}
			s_enumResourceManagers.Add(enumType, resourceManager);
		}

        /// <summary>
        /// Registers the specified ResourceManager as a catalog which contains information about values of the specified enum type.
        /// The ResourceManager should be set up to use string keys which are the names of the enumerated values.
        /// </summary>
        public static void RegisterMessageCatalog(Type enumType)
        {
           if (!enumType.IsEnum)
           {
              throw new ArgumentException("Must be an enum type.", "enumType");
           }
           // Uses the enum type itself to locate the resources, so they must be embedded under
           // that type's full name.
           s_enumResourceManagers.Add(enumType, new ResourceManager(enumType));
        }

        /// <summary>
        /// Registers an error *number* with an associated ResourceManager.
        /// </summary>
        [Obsolete("Use RegisterMessageCatalog() instead.  Obsoleted 4/12/07.")]
        public static void RegisterError(int errorNumber, ResourceManager resourceManager, string resourceId) {
            // Only positive numbers are accepted; negative numbers belong to ScpiStatusNumber.
            ValidateUserErrorNumberIsInRange(errorNumber);
            if (!s_standardErrorIntMessageTable.ContainsKey(errorNumber)) {
                s_standardErrorIntMessageTable.Add(errorNumber, new ResourceId(resourceManager, resourceId));
            }
            else {
                // Re-registering a number overwrites the earlier message.
                s_standardErrorIntMessageTable[errorNumber] = new ResourceId(resourceManager, resourceId);
            }
        }

        /// <summary>
        /// Registers an error *number* with an associated STRING. The message associated can have parameters in the form "{0}".
        /// </summary>
        [Obsolete("Use RegisterMessageCatalog() instead.  Obsoleted 4/12/07.")]
        public static void RegisterError(int errorNumber, string standardMessage) {
            ValidateUserErrorNumberIsInRange(errorNumber);
            if (!s_standardErrorIntMessageTable.ContainsKey(errorNumber)) {
                // The message text is stored as the id against FakeResourceManager, so the string
                // itself is the lookup key.
                s_standardErrorIntMessageTable.Add(errorNumber, new ResourceId(FakeResourceManager.ResourceManager, standardMessage));
            }
            else {
                s_standardErrorIntMessageTable[errorNumber] = new ResourceId(FakeResourceManager.ResourceManager, standardMessage);
            }
        }

        /// <summary>
        /// Removes the specified error's record in the Standard Error Message Table, if there is one, disabling the capability to post the error via the RegisterError() framework. In order to re-enable this for the specified errorNumber, call RegisterError() again.
        /// </summary>
        [Obsolete("Obsoleted 4/12/07.")]
        public static void UnregisterError(int errorNumber) {
            ValidateUserErrorNumberIsInRange(errorNumber);
            s_standardErrorIntMessageTable.Remove(errorNumber);
        }

        /// <summary>
        /// Given a message catalog that was previously registered with RegisterMessageCatalog, completely removes that catalog.
        /// </summary>
        [Obsolete("It shouldn't be necessary to unregister a ResourceManager.  Obsoleted 4/16/2007.")]
        public static void UnregisterError(ResourceManager resourceManager)
        {
           int unregisteredResourceManagersFound = 0;
           Dictionary<Type, ResourceManager> oldValue = s_enumResourceManagers;
           // Builds a new dictionary so no entries are removed from the one being enumerated.
           s_enumResourceManagers = new Dictionary<Type, ResourceManager>();
           foreach (KeyValuePair<Type, ResourceManager> pair in oldValue)
           {
              if (pair.Value == resourceManager)
              {
                 ++unregisteredResourceManagersFound;
              }
              else
              {
                 s_enumResourceManagers.Add(pair.Key, pair.Value);
              }
           }

           Predicate<ResourceManager> match = delegate(ResourceManager rm) { return resourceManager == rm; };
           // Removes every occurrence of the manager from the legacy list as well.
           s_legacyResourceManagers.RemoveAll(match);
        }

		/// <summary>
		/// Determines whether the specified error is registered by any InstrumentSystem
		/// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("It is not possible to reliably implement this method with the new message catalog design.  Obsoleted 4/17/07.")]
		public static bool IsErrorRegistered(int errorNumber) {
			ValidateUserErrorNumberIsInRange(errorNumber);

			// Checks the integer table first, then whether the value resolves as a standard SCPI
			// status in the current UI culture.
			if (s_standardErrorIntMessageTable.ContainsKey(errorNumber)) {
				return true;
			}
			// Positive numbers pass range validation but are usually not ScpiStatusNumber members,
			// so this can return false even for numbers with legacy catalog entries.
			ResourceId resourceId = new ResourceId((ScpiStatusNumber) errorNumber);
			return (resourceId.GetString(CultureInfo.CurrentUICulture, false) != null);
		}

		/// <summary>
		/// Used to determine what kind of error the associated number is (ie, for mapping to a certain bit in the status byte).
		/// </summary>
        [Obsolete("Obsoleted 5/29/2007. Please use CategorizeStatus(Enum) instead.")]
		internal static InstrumentErrorCategory CategorizeError(Enum statusId) {
			int errorNumber = Convert.ToInt32(statusId);
			ValidateStatusNumber(errorNumber);
			int categoryNumber;
			if (errorNumber > 0) {
				ValidateStatusNumber(errorNumber);
				categoryNumber = 3;
			} else {
				if (!Enum.IsDefined(typeof(ScpiStatusNumber), errorNumber)) {
					throw new ArgumentOutOfRangeException("errorNumber");
				}
				// Integer division happens before the cast, so Floor has no effect; -113 gives 1
				// and -350 gives 3.
				categoryNumber = (int) Math.Floor((double) (-errorNumber / 100));
			}
			if (Enum.IsDefined(typeof(InstrumentErrorCategory), categoryNumber)) {
				InstrumentErrorCategory category = (InstrumentErrorCategory) categoryNumber;
				return category;
			}
			throw new ArgumentOutOfRangeException("errorNumber");
		}

		/// <summary>
		/// Used to determine what kind of error the associated number is (ie, for mapping to a certain bit in the status byte).
		/// </summary>
		internal static InstrumentErrorCategory CategorizeStatus(Enum statusId) {
			int errorNumber = Convert.ToInt32(statusId);
			// Positive values must be 1..32767 and non-positive ones must be ScpiStatusNumber
			// members, otherwise this throws.
			ValidateStatusNumber(errorNumber);
			int categoryNumber;
			// Every positive user number lands in category 3.
			if (errorNumber > 0) {
				ValidateStatusNumber(errorNumber);
				categoryNumber = 3;
			} else {
				if (!Enum.IsDefined(typeof(ScpiStatusNumber), errorNumber)) {
					throw new ArgumentOutOfRangeException("errorNumber");
				}
				// Hundreds digit of the negated code: -222 gives 2 and -410 gives 4; integer
				// division already truncates, so Floor changes nothing.
				categoryNumber = (int) Math.Floor((double) (-errorNumber / 100));
			}
			// A computed number with no matching InstrumentErrorCategory member throws rather than
			// returning a category.
			if (Enum.IsDefined(typeof(InstrumentErrorCategory), categoryNumber)) {
				InstrumentErrorCategory category = (InstrumentErrorCategory) categoryNumber;
				return category;
			}
			throw new ArgumentOutOfRangeException("errorNumber");
		}

		/// <summary>
		/// Returns whether the error or status is suitable for inclusion in a session-specific queue
		/// </summary>
		[Obsolete("Obsoleted 5/29/2007. Please use IsGlobalStatusId(Enum) instead.")]
		public static bool IsSessionSpecificError(int statusId) {
			throw new NotSupportedException("Obsoleted 5/29/2007. Please use IsGlobalStatusId(Enum) instead.");
		}
		/// <summary>
		/// Returns whether the error or status is suitable for inclusion in a session-specific queue
		/// </summary>
        public static bool IsSessionSpecificStatusId(Enum statusId)
        {
            // Throws for status numbers that fail validation or map to no category.
            InstrumentErrorCategory category = CategorizeStatus(statusId);
			switch (category) {
			case InstrumentErrorCategory.CommandError:
			case InstrumentErrorCategory.ExecutionError:
			case InstrumentErrorCategory.QueryError:
			case InstrumentErrorCategory.RequestControl:
			case InstrumentErrorCategory.OperationComplete:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Returns whether the error or status is suitable for inclusion in the global error/status queue.
		/// </summary>
		[Obsolete("Obsoleted 5/29/2007. Please use IsGlobalStatusId() instead.")]
		public static bool IsGlobalError(int errorNumber) {
			throw new NotSupportedException("Obsoleted 5/29/2007. Please use IsGlobalStatusId() instead.");
		}
		/// <summary>
		/// Returns whether the error or status is suitable for inclusion in the global error/status queue.
		/// </summary>
        public static bool IsGlobalStatusId(Enum statusId)
        {
            // Only PowerOn is global; categories outside both this and the session-specific list
            // pass both validations.
            InstrumentErrorCategory category = CategorizeStatus(statusId);
			switch (category) {
			case InstrumentErrorCategory.PowerOn:
				return true;
			default:
				return false;
			}
		}

		private static void ValidateUserErrorNumberIsInRange(int errorNumber) {
			// 32767 is the largest value of a signed 16-bit integer.
			if (errorNumber < 1 || errorNumber > 32767) {
				throw new ArgumentOutOfRangeException("errorNumber", "Error number must be in range 1..32767");
			}
		}

        internal static void ValidateStatusNumber(int statusNumber)
        {
            if (statusNumber > 0)
            {
                ValidateUserErrorNumberIsInRange(statusNumber);
            }
            else
            {
                // Zero and negatives are valid only when they are defined ScpiStatusNumber
                // members.
                if (!Enum.IsDefined(typeof(ScpiStatusNumber), statusNumber))
                {
                    throw new ArgumentOutOfRangeException("statusNumber");
                }
            }
        }
        #endregion
        #endregion

	}
}
