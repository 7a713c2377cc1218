/*
 * Times a request with two intervals. Method begins on construction, while RealRequest is created
 * unstarted for the caller to Begin and End around the inner request.
 */
namespace Midaro.ServiceConnector.Diagnostics
{
    public class RequestTimer
    {
        private TimeInterval _method;
        private TimeInterval _realRequest;

        public RequestTimer()
        {
            this.Method = new TimeInterval();
            this.Method.Begin();
            this.RealRequest = new TimeInterval();
        }

        public TimeInterval Method
        {
            get { return _method; }
            private set { this._method = value; }
        }

        public TimeInterval RealRequest
        {
            get { return _realRequest; }
            private set { this._realRequest = value; }
        }

        public double Ratio
        {
            // Share of Method's time not spent in RealRequest: 100 ms in total with 40 ms real
            // gives 1 - 40/100 = 0.6.
            get { return 1d - (this.RealRequest.Duration.TotalMilliseconds / this.Method.Duration.TotalMilliseconds); }
        }
    }
}
