/*
 * Runs robot cleanup and homing activities and publishes, through a static flag, whether a cleanup
 * is in progress. ResetAfterSample uses a session supplied by the caller, while ResetRobot opens
 * its own session on the robot resource. Both set the flag first and clear it in a finally block,
 * so it drops back to false whether the activity succeeds or fails. A PalException from any of the
 * three activities is passed to HandleException with a cleanup context and step name instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects;
using Telbezo.Palplus.PalPlusObjects.Activities;
using Telbezo.Palplus.Resources;
using NLog;

namespace Telbezo.Palplus.SampleLibrary
{
	public class CleanupCoordinator : MachineAccessHelper
	{
		#region Fields

		private static readonly Logger logger =
			LogManager.GetLogger("Telbezo.Palplus.SampleLibrary.CleanupCoordinator");

		private readonly ActivityFactory activityFactory;
		private readonly StatusMessenger statusMessenger;

		#endregion

		#region Constructors

		public CleanupCoordinator(IMachineDataService dataService, IMachineExecutionService executionService,
			StatusMessenger statusMessenger)
			: base(dataService, executionService)
		{
			if (dataService == null)
			{
				throw new ArgumentNullException("dataService");
			}

			if (statusMessenger == null)
			{
				throw new ArgumentNullException("statusMessenger");
			}

			activityFactory = new ActivityFactory(dataService);

			this.statusMessenger = statusMessenger;
		}

		#endregion
		#region Private & protected methods

		/// <summary>
		/// Static and volatile so every instance and thread reads the latest value; in this class
		/// only the two reset methods write it.
		/// </summary>
		public static volatile bool isCleaning;

		#endregion
		#region Methods for robot infrastructure

		/// <summary>
		/// Does not touch the cleaning flag.
		/// </summary>
		public void MoveRobotArmsToHomePosition(IActivitySession activitySession, ILogger executionLogger)
		{
			try
			{
				var activitySteps = activityFactory.Create<MoveToHome>();

				CallActivity(activitySession, activitySteps, executionLogger);
			}
			catch (PalException ex)
			{
				HandleException(ex, "Cleanup", "MoveToHome", executionLogger);
			}
		}

		public static bool IsCleaning
		{
			get
			{
				return isCleaning;
			}
		}

		#endregion
		#region Methods for robot cleanup

		public void ResetAfterSample(IActivitySession activitySession, ILogger executionLogger)
		{
			try
			{
				isCleaning = true;

				// With no session the step is skipped and only logged, yet the flag is still set
				// and then cleared.
				if (activitySession != null)
				{
					// Sent with an empty Guid as client id and no message arguments, before the
					// activity starts.
					statusMessenger.EmitStatusMessageAndWriteToExecutionLog(
						MessagesKeys.Cleanup_ResetRobotArm, executionLogger, new List<object>(), Guid.Empty.ToString());

					var activitySteps = activityFactory.Create<ResetAfterSample>();
					logger.Info("Calling ResetAfterSample activity.");
					CallActivity(activitySession, activitySteps, executionLogger);
					logger.Info("Calling ResetAfterSample activity finished.");
				}
				else
				{
					logger.Error("Cannot call ResetAfterSample since Activity Session is null.");
				}
			}
			catch (PalException ex)
			{
				HandleException(ex, "Cleanup", "ResetAfterSample", executionLogger);
			}
			finally
			{
				isCleaning = false;
			}
		}

		public void ResetRobot()
		{
			try
			{
				isCleaning = true;

				statusMessenger.EmitStatusMessage(MessagesKeys.Cleanup_Reset, Guid.Empty.ToString());

				var activitySteps = activityFactory.Create<Reset>();
				// Opened for the scheduler client on the robot resource and disposed once the
				// activity returns or throws; no execution logger is passed, so progress here is
				// recorded only through the class logger.
				using (var activitySession = executionService.BeginActivitySession(
					SchedulerClientId, RobotResources.Robot, "Cleanup"))
				{
					logger.Info("Calling Reset activity.");
					CallActivity(activitySession, activitySteps, null);
					logger.Info("Calling Reset activity finished.");
				}
			}
			catch (PalException ex)
			{
				HandleException(ex, "Cleanup", "Reset", null);
			}
			finally
			{
				isCleaning = false;
			}
		}

		#endregion
	}
}
