// Stand-in for the worker-service host's contract assembly (outside): the interface by which the host
// finds its plug-ins through MEF and starts and stops them.
using System;

namespace Dorrinex.WorkerService.Contract
{
    public interface IWindowsServicePlugin
    {
        event EventHandler<EventArgs> Stop;

        void OnStart(string[] args);

        void OnStop();
    }
}
