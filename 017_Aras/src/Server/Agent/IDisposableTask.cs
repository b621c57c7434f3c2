/*
 * Lets the hosting service stop a task when the service shuts down.
 */
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Agent
{
    public interface IDisposableTask
    {
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Stop")]
        void Stop();
    }
}
