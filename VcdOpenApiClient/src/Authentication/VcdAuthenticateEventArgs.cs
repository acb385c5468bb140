/*
 * Event payload that carries a freshly issued JWT authenticator to subscribers of a token update.
 */
using System;
using RestSharp.Authenticators;

namespace VcdOpenApiClient.Authentication
{
    public class VcdAuthenticateEventArgs : EventArgs
    {
        public VcdAuthenticateEventArgs(JwtAuthenticator authToken)
        {
            Token = authToken;
        }

        public JwtAuthenticator Token { get; }
    }
}
