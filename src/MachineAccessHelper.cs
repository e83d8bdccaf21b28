using System;
using System.Globalization;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using NLog;

namespace Telbezo.Palplus.SampleLibrary
{
    /// <summary>
    /// Base of the coordinators that run single activities on the machine outside a script.
    /// </summary>
    public abstract class MachineAccessHelper
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(MachineAccessHelper).FullName);

        /// <summary>
        /// The client id under which the scheduler itself opens sessions and aborts activities.
        /// </summary>
        public static string SchedulerClientId = Guid.Empty.ToString();

        protected readonly IMachineDataService dataService;
        protected readonly IMachineExecutionService executionService;

        protected MachineAccessHelper(IMachineDataService dataService, IMachineExecutionService executionService)
        {
            this.dataService = dataService;
            this.executionService = executionService;
        }

        /// <summary>
        /// Runs the activity in the session and returns when it has finished. Failures of the
        /// machine come back as PalException.
        /// </summary>
        protected void CallActivity(IActivitySession activitySession, IActivityData activity, ILogger executionLogger)
        {
            if (executionLogger != null)
            {
                executionLogger.Debug(string.Format(CultureInfo.InvariantCulture, "Activity called: '{0}'", activity));
            }

            executionService.ExecuteActivity(activitySession, activity);
        }

        /// <summary>
        /// Logs a failed activity and raises it again as PalOperationFailedException naming the
        /// task and the activity, with the original as inner exception.
        /// </summary>
        protected void HandleException(PalException exception, string task, string activityName, ILogger executionLogger)
        {
            var message = string.Format(CultureInfo.InvariantCulture, "{0}: activity '{1}' failed: {2}", task, activityName, exception.Message);
            logger.Error(exception, message);
            if (executionLogger != null)
            {
                executionLogger.Error(message, exception);
            }

            throw new PalOperationFailedException(message, exception);
        }
    }
}
