/*
 * Base step for Sequence. Subclasses set the action and error texts and override Execute. The time
 * field holds the elapsed units that ElapsedTime reports, and EstimatedTime defaults to 1.
 */
namespace Bratazo.Tools
{
    class SequenceItem
    {
        protected int time;
        public string action = "t.b.d";
        public string error = "error";

        public virtual bool Execute()
        {
            return false;
        }
        public virtual int EstimatedTime()
        {
            return 1;
        }
        public virtual int ElapsedTime()
        {
            return time;
        }
        public virtual void ResetTime()
        {
            time = 0;
        }
    }
}
