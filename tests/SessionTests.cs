/*
 * Runs a TellerixSession end to end against a local server that StandIns starts with a
 * three-second session lifetime, over a fresh database. Every test logs on through LogOn, which
 * writes the user name, server URL and either a password or a refresh token with the configuration
 * setter and then logs on from the configuration read back. The tests cover configuration
 * download, record create, update, query and delete with the offline sync feed, contact and
 * account matching, and session renewal with fault mapping. Dispose stops the server after each
 * test, and the shared xUnit collection keeps these tests from running in parallel with others in
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellerix.Common.Configuration;
using Tellerix.Configuration;
using Tellerix.Configuration.Server;
using Tellerix.Server;
using Tellerix.Server.ClientSync;
using Tellerix.Util.Common;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// TellerixSession against the CRM server stand-in, logged on as the application does: from
    /// the stored log-on settings.
    /// </summary>
    [Collection("Process-wide state")]
    public sealed class SessionTests : IDisposable
    {
        private const string User = "user@example.test";
        private readonly StandIns standIns = new StandIns();
        private readonly ConfigurationProvider provider;

        public SessionTests()
        {
            // Three seconds is the session lifetime that the expiry test outlasts by sleeping four
            // seconds.
            standIns.StartCrmServer(sessionSeconds: 3);
            // The database is reset before the provider is built, so each test starts without
            // settings written by another.
            TestEnvironment.UseFreshDatabase();
            provider = new ConfigurationProvider();
        }

        public void Dispose()
        {
            standIns.Dispose();
        }

        private TellerixSession LogOn(string refreshToken = null)
        {
            // Settings are read back only after this setter has been disposed.
            using (var setter = provider.GetTellerixLogOnConfigurationSetter())
            {
                setter.UserName = User;
                // A null argument selects password log-on. Any other value is stored as the OAuth
                // refresh token, and no password is set.
                if (refreshToken == null)
                    setter.UserPassword = SecureStringHelper.ToSecureString("password");
                else
                    setter.UserOAuthRefreshToken = SecureStringHelper.ToSecureString(refreshToken);
                setter.ServerUrl = standIns.ServerUrl;
            }
            var session = new TellerixSession();
            // The configuration is cast to IDisposable so the using block releases it after LogOn,
            // and to ITellerixLogOnConfiguration for the call itself.
            using (var logOn = (IDisposable)provider.GetTellerixLogOnConfiguration(false))
                session.LogOn((ITellerixLogOnConfiguration)logOn);
            return session;
        }

        [Fact]
        public void RefreshTokenLogOnDownloadsTheConfiguration()
        {
            // The server issues a token for User, so this test takes the refresh-token branch of
            // LogOn.
            using (var session = LogOn(standIns.IssueRefreshToken(User)))
            {
                Assert.Equal(User, session.UserName);
                // The asserts below query the provider after the session is disposed, so the
                // downloaded configuration must have been stored, not just held by the session.
                EmailClientConfigHelper.GetAndPersistTellerixConfiguration(session, null);
            }
            Assert.True(provider.ContainsEntityType(TellerixOlEntityType.Contact));
            using (var admin = provider.GetTellerixAdminOptionsConfiguration())
                Assert.NotEmpty(admin.EmailToCaseRoutingAddresses);
            using (var contact = provider.GetTellerixSyncEntityConfiguration(TellerixOlEntityType.Contact))
                Assert.NotEmpty(contact.GetFieldMappings());
        }

        [Fact]
        public void RecordsAreCreatedQueriedUpdatedDeletedAndFedBack()
        {
            using (var session = LogOn())
            {
                // This first sync is acknowledged with its token under the state name "state".
                // Later feeds for that state name then report changes made after this point.
                var first = session.SyncOfflineData(false, "state", false, false);
                session.AckSyncOfflineData(first.Token, "state");
                var contact = (TellerixContact)TellerixRecordFactory.Create(TellerixEntityType.Contact);
                contact.SetString("LASTNAME", "Lovelace");
                contact.Email = "al@example.test";
                var created = session.Create(contact);
                Assert.True(created.Success);
                // Update needs the server-assigned Id to target the record just created.
                contact.Id = created.Id;
                contact.SetString("FIRSTNAME", "Augusta");
                Assert.True(session.Update(contact).Success);
                // Single throws unless exactly one contact has this email.
                var found = session.Query("select Id, FirstName from Contact where Email = 'al@example.test'").Single();
                Assert.Equal("Augusta", found.GetString("FIRSTNAME"));
                var feed = session.SyncOfflineData(false, "state", false, false, new[] { "Contact" });
                Assert.Contains(feed.CreatesUpdates, r => r.Id.Equals(created.Id));
                session.AckSyncOfflineData(feed.Token, "state");

                // The record was changed moments ago, so it is not older than one hour. This
                // guarded delete fails and leaves the record for the plain delete.
                var stale = session.Delete(new[] { created.Id }, new TellerixSessionUpdateOptions { ModifiedBefore = DateTime.UtcNow.AddHours(-1) })[0];
                Assert.False(stale.Success);
                Assert.True(session.Delete(created.Id).Success);
                var removed = session.SyncOfflineData(false, "state", false, false, new[] { "Contact" });
                // The earlier feed was acknowledged, so this one lists only the deletion: the id
                // under Deletes and no creates or updates.
                Assert.Contains(created.Id, removed.Deletes);
                Assert.Empty(removed.CreatesUpdates);
            }
        }

        [Fact]
        public void ContactsAndAccountsAreMatched()
        {
            using (var session = LogOn())
            {
                var known = (TellerixContact)TellerixRecordFactory.Create(TellerixEntityType.Contact);
                // The upper-case address with a trailing space is still expected to match.
                known.Email = "ADA@example.test ";
                var unknown = (TellerixContact)TellerixRecordFactory.Create(TellerixEntityType.Contact);
                unknown.Email = "nobody@example.test";
                var matches = session.Match<LandanorMatchResult>(new List<ITellerixRecord> { known, unknown });
                Assert.True(matches[0].success && matches[0].id != null);
                // Results come back in input order, and the unmatched contact gets a null id.
                Assert.Null(matches[1].id);

                string ada = matches[0].id;
                // The second array pairs each account with a contact id, here the matched contact
                // for both. The lower-case "example ltd" is expected to find an account. "Nobody
                // Inc" is expected to yield an association queue item id instead.
                var accounts = session.Match(new List<ITellerixRecord> { new TellerixAccount { AccountName = "example ltd" }, new TellerixAccount { AccountName = "Nobody Inc" } }, new[] { ada, ada });
                Assert.NotNull(accounts[0].id);
                Assert.NotNull(accounts[1].associationQueueItemId);
            }
        }

        [Fact]
        public void ExpiredSessionIsRenewedOnceAndFaultsBecomeExceptions()
        {
            using (var session = LogOn(standIns.IssueRefreshToken(User)))
            {
                string before = session.SessionId;
                // Four seconds outlasts the three-second session. The next call must renew it, and
                // the changed SessionId shows that a new session was obtained.
                System.Threading.Thread.Sleep(4000);
                session.GetServerTimestamp();
                Assert.NotEqual(before, session.SessionId);
                // Server faults surface as typed exceptions: one for unparseable syntax and
                // another for an unknown field.
                Assert.Throws<TellerixServerMalformedQueryException>(() => session.Query("select from where"));
                Assert.Throws<TellerixServerInvalidFieldException>(() => session.Query("select Nope from Contact"));
            }
            var wrongPassword = new TellerixLogOnConfigurationStruct { UserName = User, UserPassword = SecureStringHelper.ToSecureString("wrong"), ServerUrl = standIns.ServerUrl };
            // The struct is passed straight to LogOn without going through the provider, so the
            // rejected password surfaces as a log-on exception.
            Assert.Throws<TellerixServerLogOnException>(() => new TellerixSession().LogOn(wrongPassword));
        }
    }
}
