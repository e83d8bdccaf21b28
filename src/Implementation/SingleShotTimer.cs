using System;
using System.Diagnostics.CodeAnalysis;
using NLog;
using System.Threading;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{

   /// <summary>
   /// Self-contained timer with only a single callback
   /// </summary>
   internal sealed class SingleShotTimer
   {
      static readonly Logger logger = LogManager.GetLogger(typeof(SingleShotTimer).FullName);

      /// <summary>
      /// This is volatile because the timer thread and the callers of DisableTimer and ChangeTimer
      /// both read and write it.
      /// </summary>
      volatile bool fired;
      readonly object firedLock = new object();
      readonly AsyncCallback asyncCallback;

      /// <summary>
      /// The timer
      /// </summary>
      /// <remarks>Not readonly because of DisableTimer()</remarks>
      Timer timer;

      /// <summary>
      /// Creates a new SingleShotTimer instance.
      /// </summary>
      /// <param name="asyncCallback">Async callback to invoke.</param>
      /// <param name="duration">Duration to time.</param>
      internal SingleShotTimer(AsyncCallback asyncCallback, int duration)
      {
         this.asyncCallback = asyncCallback;
         // The duration is in seconds and converted to milliseconds, so 30 becomes 30000. An
         // infinite period means the timer fires once.
         this.timer = new Timer(this.OnTimerFires, null, 1000 * duration, Timeout.Infinite);

         logger.Debug(string.Format("New self-finishing action (duration={0}s))", duration));
      }

      /// <summary>
      /// Disables the timer, causing the callback to fire if not already executed.
      /// </summary>
      internal void DisableTimer()
      {
         logger.Debug(string.Format("DisableTimer() timerFired={0}", fired));

         // cause the callback to execute if it hasn't already
         this.Callback();

         // never actually fire the timer
         var timerToDispose = this.timer;
         if (timerToDispose != null)
         {
            // Change is called before Dispose to stop a pending fire. Nulling the field makes
            // later ChangeTimer and OnTimerFires calls skip the timer.
            try
            {
               timerToDispose.Change(Timeout.Infinite, Timeout.Infinite);
               this.timer = null;
               timerToDispose.Dispose();
            }
            catch(ObjectDisposedException ex)
            {
               // timer is already disabled.
               // it is exactly what we wanted :)
               logger.InfoException("DisableTimer() - timer already disabled!", ex);
            }
         }

      }

      /// <summary>
      /// Changes the duration of the timer.
      /// </summary>
      /// <param name="newDuration">New duration.</param>
      internal void ChangeTimer(int newDuration)
      {
         logger.Debug(string.Format("ChangeTimer(newDurataion={0}s.)", newDuration));

         var timerToChange = this.timer;
         if (timerToChange != null)
         {
            // enable timer to fire the callback
            this.fired = false;
            // This clears the flag so the rearmed timer can run the callback again. Once the timer
            // has fired or been disabled, the field is null and this does nothing.
            try
            {
               timerToChange.Change(1000 * newDuration, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
               // the timer fired or was disabled meanwhile: nothing to change.
            }
         }
      }

      /// <summary>
      /// Callback.
      /// </summary>
      private void Callback()
      {
         // The flag limits the callback to one run per arming, whether it is triggered by the
         // timer or by DisableTimer. The callback receives a null IAsyncResult.
         bool run;
         lock (this.firedLock)
         {
            run = !this.fired;
            this.fired = true;
         }
         if (run)
         {
            logger.Debug(string.Format("Single-shot-timer triggering callback"));
            this.asyncCallback(null);
         }
      }

      [SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "o", Justification = "Parameter needed due to specification of Timer.")]
      private void OnTimerFires(object o)
      {
         logger.Debug(string.Format("OnTimerFires() timerFired={0})", this.fired));
         this.Callback();

         // destroy the timer
         if (this.timer != null)
         {
            // After its single fire the timer is disposed, and later ChangeTimer calls have no
            // effect.
            var timerToDispose = this.timer;
            this.timer = null;
            timerToDispose.Dispose();
         }
      }
   }
}
