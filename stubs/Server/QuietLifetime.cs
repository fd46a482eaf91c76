// Stand-in for the Dravinor backend: a host lifetime that leaves the process's signals alone (Program handles Ctrl+C itself; tests run it in-process).
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace Dravinor.StandIn.Server
{
    public sealed class QuietLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
