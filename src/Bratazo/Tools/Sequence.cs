/*
 * Runs a list of steps in order on a background thread and exposes progress, the current step's
 * action text and the failing step's error text, which the UI reads by polling. Start sums each
 * step's time estimate and launches the thread. Execute stops at the first step that returns
 * false, records that step's error and throws. The thread handler swallows the exception and then
 * clears the thread reference, so IsActive turns false.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Bratazo.Tools
{
    class Sequence
    {
        private List<SequenceItem> items = new List<SequenceItem>();
        private Thread thread;
        private int totalTime;
        private int estimatedTime;
        private string currentAction = "";
        private string currentError;

        public void Add(SequenceItem item)
        {
            items.Add(item);
        }

        public void Execute()
        {
            currentError = null;
            currentAction = "";
            foreach (SequenceItem item in items)
            {
                currentAction = item.action;
                if (item.Execute() == false)
                {
                    currentError = item.error;
                    throw new System.Exception("CSequence - failed to execute sequence");
                }
            }
        }

        public void Start()
        {
            // A second Start while the thread is still running is ignored.
            if (thread != null)
            {
                return;
            }
            estimatedTime = 0;
            foreach (SequenceItem item in items)
            {
                item.ResetTime();
                estimatedTime += item.EstimatedTime();
            }
            totalTime = 0;
            thread = new Thread(new ThreadStart(Handler));
            thread.Start();
        }

        public double GetProgress()
        {
            int path = 0;
            foreach (SequenceItem item in items)
            {
                path += item.ElapsedTime();
            }
            // With six steps estimated at 1 each, three finished steps give 100.0 * 3 / 6 = 50.
            // Before Start, estimatedTime is 0 and the double division gives NaN.
            return (100.0 * path / estimatedTime);
        }

        public bool IsActive()
        {
            if(thread != null)
            {
                return true;
            }
            return false;
        }
        
        public string GetCurrentAction()
        {
            return currentAction;
        }

        public bool GetCurrentError(ref string error)
        {
            if (currentError == null)
            {
                return false;
            }
            error = currentError;
            return true;
        }

        private void Handler()
        {
            try
            {
                Execute();
            }
            catch
            {
            }
            // The reference is cleared only after Execute returns or throws, so IsActive stays
            // true until the run has ended, by completion or by failure.
            thread = null;
        }
    }
}
