/*
 * Records a start and an end time from DateTime.Now, with Duration as their difference.
 */
using System;

namespace Midaro.ServiceConnector.Diagnostics
{
    public class TimeInterval
    {
        private DateTime _started;
        private DateTime _finished;

        public DateTime Started
        {
            get { return _started; }
            private set { this._started = value; }
        }

        public DateTime Finished
        {
            get { return _finished; }
            private set { this._finished = value; }
        }

        public TimeSpan Duration
        {
            get { return this.Finished - this.Started; }
        }

        public void Begin()
        {
            this.Started = DateTime.Now;
            // Until End runs, Finished is the largest DateTime, so Duration is a huge span; an
            // interval never begun has both times at DateTime.MinValue and a zero Duration.
            this.Finished = DateTime.MaxValue;
        }

        public void End()
        {
            this.Finished = DateTime.Now;
        }
    }
}
