/*
 * Carries an OAuthResult as event data; the result is set once in the constructor and is only
 * readable afterwards.
 */
using System;
using Tellerix.Server;

namespace Tellerix.Application {
    public class OAuthEventArgs: EventArgs {
        private OAuthResult oauthResult;

        public OAuthEventArgs(OAuthResult oauthResult) {
            this.oauthResult = oauthResult;
        }

        public OAuthResult OAuthResult {
            get {
                return oauthResult;
            }
        }
    }
}
