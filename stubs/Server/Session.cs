// Stand-in for the Dravinor backend: an access token given at login, valid until its expiry.
using System;

namespace Dravinor.StandIn.Server
{
    public sealed class Session
    {
        public string UserId, RefreshToken;
        public DateTime ExpiresAt;
    }
}
