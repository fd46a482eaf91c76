// Stand-in for the Dravinor backend: an error reply, sent as {"status":"error","detail":...} with its HTTP status.
using System;

namespace Dravinor.StandIn.Server
{
    public sealed class ApiError : Exception
    {
        public int Status { get; }

        public ApiError(int status, string detail) : base(detail) { Status = status; }
    }
}
