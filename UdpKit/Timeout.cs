namespace UdpKit
{
    /// <summary>
    /// A class encapsulating a timeout period, with no ability to reset the period 
    /// other than by constructing a new Timeout
    /// </summary>
    class Timeout
    {
        /// <summary>
        /// Constructs a timeout that expires the specified period after the specified now
        /// </summary>
        /// <param name="periodMilliseconds">The period before the timeout will expire, from now</param>
        /// <param name="nowMilliseconds">Now</param>
        public Timeout(ulong periodMilliseconds, ulong nowMilliseconds)
        {
            UpdateExpiryOffsetFromNow(periodMilliseconds, nowMilliseconds);
        }

        /// <summary>
        /// The absolute time at which the timeout will expire
        /// </summary>
        protected ulong ExpiryTimeMilliseconds { get; private set; }

        /// <summary>
        /// Forcibly expires the timeout immediately
        /// </summary>
        /// <param name="nowMilliseconds">Now</param>
        public void ForceExpired(ulong nowMilliseconds)
        {
            // IsExpired uses a strict comparison, so this reports expired only for a time later
            // than nowMilliseconds.
            ExpiryTimeMilliseconds = nowMilliseconds;
        }

        /// <summary>
        /// Returns a bool indicating whether the timeout has expired
        /// </summary>
        /// <param name="nowMilliseconds">Now</param>
        /// <returns>Whether the timeout has expired</returns>
        public virtual bool IsExpired(ulong nowMilliseconds)
        {
            // Not expired at exactly the expiry time. For example, a period of 100 from now 1000
            // expires at 1001 or later.
            return ExpiryTimeMilliseconds < nowMilliseconds;
        }

        /// <summary>
        /// Sets the expiry time of the timeout to the specified period beyond now
        /// </summary>
        /// <param name="periodMilliseconds">The period before the timeout will expire, from now</param>
        /// <param name="nowMilliseconds">Now</param>
        protected void UpdateExpiryOffsetFromNow(ulong periodMilliseconds, ulong nowMilliseconds)
        {
            ExpiryTimeMilliseconds = nowMilliseconds + periodMilliseconds;
        }
    }

    /// <summary>
    /// Keeps the original period so Reset restarts the same length from a new now.
    /// </summary>
    class ResettableTimeout : Timeout
    {
        private readonly ulong periodMilliseconds;

        public ResettableTimeout(ulong periodMilliseconds, ulong nowMilliseconds) : base(periodMilliseconds, nowMilliseconds)
        {
            this.periodMilliseconds = periodMilliseconds;
        }

        public void Reset(ulong nowMilliseconds)
        {
            UpdateExpiryOffsetFromNow(periodMilliseconds, nowMilliseconds);
        }
    }

    /// <summary>
    /// Reports expiry only while running. When paused it never expires, however much time has
    /// passed.
    /// </summary>
    class PausableTimeout : ResettableTimeout
    {
        private bool running;

        /// <summary>
        /// Not running by default. The expiry is computed now, but Run recomputes it.
        /// </summary>
        public PausableTimeout(ulong periodMilliseconds, ulong nowMilliseconds, bool startImmediately = false) : base(periodMilliseconds, nowMilliseconds)
        {
            running = startImmediately;
        }

        public void Pause()
        {
            running = false;
        }

        /// <summary>
        /// Restarts the full period from now rather than resuming, so time elapsed before a Pause
        /// is discarded.
        /// </summary>
        public void Run(ulong nowMilliseconds)
        {
            Reset(nowMilliseconds);
            running = true;
        }

        public override bool IsExpired(ulong nowMilliseconds)
        {
            return running && base.IsExpired(nowMilliseconds);
        }
    }
}
