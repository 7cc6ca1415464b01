/*
 * Repeats a work function until it returns false, it throws, or Stop is called. Stop clears the
 * running flag, calls the supplied stop action, and then blocks until the loop has exited.
 */
using System;
using System.Threading;

namespace UdpKit.Threads
{
    class StoppableThreadProcessor
    {
        private readonly Func<bool> processWhileTrue;
        private readonly Action stop;
        private readonly ManualResetEvent stopEvent;

        /// <summary>
        /// Volatile so that the loop thread sees the write made by Stop on another thread.
        /// </summary>
        private volatile bool running = true;

        public StoppableThreadProcessor(Func<bool> processWhileTrue, Action stop)
        {
            this.processWhileTrue = processWhileTrue ?? throw new ArgumentNullException("processWhileTrue");
            this.stop = stop ?? throw new ArgumentNullException("stop");

            stopEvent = new ManualResetEvent(false);
        }

        public void ProcessLoop()
        {
            stopEvent.Reset();

            while (running && SafeProcess())
            {
            }

            stopEvent.Set();
        }

        public void Stop()
        {
            running = false;

            stop();

            // Waits until a ProcessLoop call runs to its end. If the loop has not started yet,
            // this waits until it starts, finds running false, and sets the event.
            stopEvent.WaitOne();
        }

        private bool SafeProcess()
        {
            try
            {
                return processWhileTrue();
            }
            catch (Exception ex)
            {
                UdpLog.Warn("[{0}] uncaught exception in thread processor: {1}", nameof(StoppableThreadProcessor), ex);

                // An exception ends the loop just as a false return does.
                return false;
            }
        }
    }
}
