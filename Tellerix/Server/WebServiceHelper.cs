/*
 * Keeps a static registry of sessions, each entry holding copies of the logon credentials and the
 * service instances the session owns. It wraps web service calls so that an INVALID_SESSION_ID
 * SoapException triggers a fresh logon and one repeat of the call. SetSessionRetryData adds or
 * refreshes an entry and prunes disposed sessions, RemoveSessionRetryData drops one, and
 * InvokeCommon finds the entry whose ServiceInstances holds the failing instance. Every read and
 * write of the sessions list happens under webServiceHelperLock.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Tellerix.Server.Partner;
using Tellerix.Server.SyncApi;
using log4net;
using Tellerix.Common.Factories;

namespace Tellerix.Server
{
    internal static class WebServiceHelper
    {
        /// <summary>
        /// The callback InvokeCommon runs to perform the call by method name; it may run twice, the
        /// second time after a relogon.
        /// </summary>
        internal delegate object[] INVOKE_METHOD(string methodName, object[] parameters);
        private const int MaxLoginRetries = 3;
        /// <summary>
        /// Because this counter is static, failed relogons on different sessions all count toward
        /// the same MaxLoginRetries limit.
        /// </summary>
        private static int numLoginRetries;
        private static readonly ILog logger = LoggerFactory.GetLogger(LoggerType.TellerixSession);

		static readonly Object webServiceHelperLock = new Object();

		/// <summary>
		/// Matches by reference and disposes only the tuple's SecureString copies, not the session
		/// itself. It stops after the first match, so removing an item while iterating does no
		/// harm.
		/// </summary>
		internal static void RemoveSessionRetryData(TellerixSession session)
			{
			lock (webServiceHelperLock)
				{
				for (int i = 0; i < sessions.Count; i++)
					{
					SessionTuple sessionTuple = sessions[i];
					if (sessionTuple.Session == session)
						{
						sessionTuple.Dispose();
						sessionTuple = null;
						sessions.RemoveAt(i);
						break;
						}
					}
				}
			}

        /// <summary>
        /// Stores copies of the SecureStrings, so the caller may dispose its own password and token
        /// afterwards. Passing a null password or token leaves the stored value null.
        /// </summary>
        internal static void SetSessionRetryData(TellerixSession session, object [] serviceInstances, string userName, SecureString userPassword, SecureString userOAuthRefreshToken, string clientId, Uri serverUrl)
            {
			lock (webServiceHelperLock)
				{
				for (int i = 0; i < sessions.Count; i++)
					{
					SessionTuple sessionTuple = sessions[i];
					if (sessionTuple.Session.IsDisposed)
						{
						sessionTuple.Dispose();
						sessionTuple = null;
						sessions.RemoveAt(i);
						// Stepping i back after RemoveAt re-examines the slot the next entry
						// shifted into. For example, with [A disposed, B], A is removed at i=0 and
						// B moves to 0; i becomes -1, and the loop's i++ brings it back to 0 for
						// B.
						i--;
						continue;
						}

					if (sessionTuple.Session == session)
						{
					// Update with the latest username, password, client id and server url only.
						sessionTuple.UserName = userName;

						if (sessionTuple.UserPassword != null)
							{
							sessionTuple.UserPassword.Dispose();
							sessionTuple.UserPassword = null;
							}
						if (userPassword != null)
							{
							sessionTuple.UserPassword = userPassword.Copy();
							}

						if (sessionTuple.UserOAuthRefreshToken != null)
							{
							sessionTuple.UserOAuthRefreshToken.Dispose();
							sessionTuple.UserOAuthRefreshToken = null;
							}
						if (userOAuthRefreshToken != null)
							{
							sessionTuple.UserOAuthRefreshToken = userOAuthRefreshToken.Copy();
							}

						sessionTuple.ClientId = clientId;
						sessionTuple.ServerUrl = serverUrl;
						// Returning here leaves any disposed entries later in the list for a later
						// call to prune.
						return;
						}
					}

            SessionTuple tuple = new SessionTuple();
            tuple.Session = session;
            tuple.ServiceInstances = serviceInstances;
            tuple.UserName = userName;
				if (userPassword != null)
					{
            tuple.UserPassword = userPassword.Copy();
					}

				if (userOAuthRefreshToken != null)
					{
				tuple.UserOAuthRefreshToken = userOAuthRefreshToken.Copy();
					}

            tuple.ClientId = clientId;
            tuple.ServerUrl = serverUrl;
            sessions.Add(tuple);
				}
				}

        /// <summary>
        /// Only SoapException is handled; any other exception reaches the caller unchanged.
        /// </summary>
        internal static object[] InvokeCommon(object serviceInstance, INVOKE_METHOD invoke, string methodName, object[] parameters)
            {
			try
				{
				return invoke(methodName, parameters);
				}
				catch(System.Web.Services.Protocols.SoapException e)
				{
					// Can't be one of these login/logoff as we've done this beforehand
					if(methodName.Equals("login") || methodName.Equals("logout"))
					{
						throw;
					}

					if(e.Code.Name.Equals(@"INVALID_SESSION_ID"))
					{
					lock(webServiceHelperLock)
						{
						foreach (SessionTuple st in sessions)
							{
							foreach (object stServiceInstance in st.ServiceInstances)
								{
								// Service instances are matched by reference, so a retry happens
								// only for instances registered through SetSessionRetryData.
								if (stServiceInstance == serviceInstance)
									{
									logger.WarnFormat("The web service call - {0} - failed with error code - {1}, retrying login...", methodName, e.Code.Name);
									RetryLogOn(st);
									// The repeat runs outside the try and while the lock is held.
									// A second SoapException goes straight to the caller, and
									// other registrations or retries wait until this one finishes.
									// If RetryLogOn itself throws, that exception replaces the
									// original one.
									return invoke(methodName, parameters);
									}
								}
							}
						}
					}				
					
					throw;
				}
			}

        /// <summary>
        /// Gives up after MaxLoginRetries attempts in a row. The counter is reset when LogOn and
        /// GetUserInfo both complete, or when giving up, so later calls may log on again. After
        /// giving up, the caller still repeats the call.
        /// </summary>
        private static void RetryLogOn(SessionTuple tuple)
            {
            // Traced from 0: each failing relogon leaves the counter at 1, then 2, then 3, because
            // the reset below is skipped when LogOn or GetUserInfo throws. The fourth attempt
            // finds 3, logs the error, resets to 0 and returns without logging on.
            if (numLoginRetries >= MaxLoginRetries)
                {
                logger.ErrorFormat("Number of login attempts exceeded max retries ({0})", MaxLoginRetries);
                numLoginRetries = 0;
                return;
                }
            ++numLoginRetries;

        // Uses the tuple's own credential copies, which stay valid after the caller disposes its
        // originals.
        tuple.Session.LogOn(tuple.UserName, tuple.UserPassword, tuple.UserOAuthRefreshToken, tuple.ClientId, tuple.ServerUrl, true);
            tuple.Session.GetUserInfo();

		//set back numLoginRetries to 0 incase of successfull login
		numLoginRetries = 0;
		}

		static System.Collections.Generic.List<SessionTuple> sessions = new System.Collections.Generic.List<SessionTuple>();

        /// <summary>
        /// Owns its SecureString copies and disposes them; Session and ServiceInstances are only
        /// referenced and are never disposed here.
        /// </summary>
        private class SessionTuple : IDisposable
            {
            #region properties

            internal TellerixSession Session { get; set;}
            internal object[] ServiceInstances { get; set; }
            internal string UserName { get; set; }
            internal SecureString UserPassword { get; set; }
            internal SecureString UserOAuthRefreshToken { get; set; }
            internal string ClientId { get; set; }
            internal Uri ServerUrl { get; set; }

            #endregion

            #region methods

            public void Dispose()
                {
                Dispose(true);
                GC.SuppressFinalize(this);
                }

            #endregion

            #region protected methods

            protected virtual void Dispose(bool bothTypes)
                {
                // The disposed flag turns a second Dispose into a no-op, so the SecureStrings are
                // disposed at most once.
                if (disposed == false)
                    {
							if (UserPassword != null)
							{
								UserPassword.Dispose();
							}
					if (UserOAuthRefreshToken != null)
						{
						UserOAuthRefreshToken.Dispose();
						}
                    }
                disposed = true;
                }

            #endregion

            #region private fields

            private bool disposed;

            #endregion
            }
    }
}
