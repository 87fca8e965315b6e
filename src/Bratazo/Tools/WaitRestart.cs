/*
 * Blocks the sequence thread for the context's WaitTime in milliseconds, then reports success
 * without checking the device.
 */
using System.Threading;

namespace Bratazo.Tools
{
    class WaitRestart : SequenceItem
    {
        IWaitRestartContext context;
        public WaitRestart(IWaitRestartContext context)
        {
            action = "wait for restart ...";
            error = "wait for restart failed";
            this.context = context;
        }
        public override bool Execute()
        {
            Thread.Sleep(context.WaitTime);
            time = EstimatedTime();
            return (true);
        }
    }
}
