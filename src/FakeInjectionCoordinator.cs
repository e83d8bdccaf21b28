/*
 * After a sample's failure has been recorded, stands in for its injection: it can wait for the
 * chromatograph and CDS to be ready, waits a configured delay, then sets the chromatograph's
 * Injected signal, and finally passes the original failure on. MarkForFakeInjection stores the
 * failure and the wait options and silences status messages. WaitForCsAndCdsDoFakeInjectionAndExit
 * must come later; it turns messages back on and runs the steps in that order. Signal and CDS
 * access goes through a private CSObjectCoordinator. Once marked, the exit method never returns
 * normally: it throws the stored failure, or a wrapping error if a step fails.
 */
using System;
using System.Globalization;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects;
using Telbezo.Palplus.PalPlusObjects.Activities;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using Telbezo.Palplus.Resources;
using NLog;
using GC = Telbezo.Palplus.PalPlusObjects.MachineObjects.GC;

namespace Telbezo.Palplus.SampleLibrary
{
	public class FakeInjectionCoordinator : MachineAccessHelper
	{
		#region Fields
		private static readonly Logger logger = LogManager.GetLogger(typeof(FakeInjectionCoordinator).FullName);

		/// <summary>
		/// Private instance used for all chromatograph and CDS lookups and waits, so its cached
		/// role state belongs to this coordinator alone.
		/// </summary>
		readonly CSObjectCoordinator csObjectCoordinator;

		readonly ActivityFactory activityFactory;
		readonly StatusMessenger statusMessenger;
		/// <summary>
		/// Target client id for status messages; the exit method takes a separately passed clientId
		/// for the CDS checks.
		/// </summary>
		readonly string clientId;

		#endregion

		#region Properties

		/// <summary>
		/// Set only after the SetSignal activity has completed; nothing in this class resets it.
		/// </summary>
		public bool FakeInjectionPerformed { get; set; }

		/// <summary>
		/// Written together by MarkForFakeInjection and read by the exit method; no member clears
		/// the mark, and a second mark overwrites the first.
		/// </summary>
		bool isMarkedForFakeInjection;
		bool isCommandSample;
		bool hasToWaitForChromatographBeforeStart;
		bool hasToWaitForCdsBeforeStart;
		PalException occurredException;

		#endregion

		#region Constructors
		public FakeInjectionCoordinator(IMachineDataService dataService, IMachineExecutionService executionService,
			StatusMessenger statusMessenger, string clientId)
			: base(dataService, executionService)
		{
			if (dataService == null)
			{
				throw new ArgumentNullException("dataService");
			}

			if (executionService == null)
			{
				throw new ArgumentNullException("executionService");
			}

			if (statusMessenger == null)
			{
				throw new ArgumentNullException("statusMessenger");
			}

			activityFactory = new ActivityFactory(dataService);

			csObjectCoordinator = new CSObjectCoordinator(dataService, executionService);
			this.statusMessenger = statusMessenger;
			this.clientId = clientId;
		}
		#endregion

		#region Methods for Cleanup-Handling:

		public void MarkForFakeInjection(PalException newOccurredException, bool newIsCommandSample,
			bool hasToWaitForChromatograph, bool hasToWaitForCds)
		{
			if (newOccurredException == null)
			{
				throw new ArgumentNullException("newOccurredException");
			}

			isMarkedForFakeInjection = true;
			occurredException = newOccurredException;
			isCommandSample = newIsCommandSample;
			hasToWaitForChromatographBeforeStart = hasToWaitForChromatograph;
			hasToWaitForCdsBeforeStart = hasToWaitForCds;
			// The announcement goes out before suppression starts, so it is the last message sent
			// until the exit method lifts suppression.
			statusMessenger.EmitStatusMessage(MessagesKeys.Scheduler_FakeInjection_AnnounceFakeInjection, clientId);
			statusMessenger.SuppressStatusMessages = true;
		}

		public bool IsMarkedForFakeInjection()
		{
			return isMarkedForFakeInjection;
		}

		public void WaitForCsAndCdsDoFakeInjectionAndExit(IActivitySession activitySession, string roleName,
			string clientId, ILogger executionLogger)
		{
			if (executionLogger == null)
			{
				throw new ArgumentNullException("executionLogger");
			}

			// Suppression is lifted first, even when the instance is not marked, so later status
			// messages get through.
			statusMessenger.SuppressStatusMessages = false;

			try
			{
				if (!IsMarkedForFakeInjection())
				{
					// When not marked, the method returns normally with no fake injection and no
					// exception.
					return;
				}

				if (isCommandSample)
				{
					// Command samples get no fake injection; the original failure goes on unchanged.
					throw occurredException;
				}

				// Order matters: chromatograph and CDS readiness come before the delay, and the
				// delay before the Injected signal is set.
				WaitForChromatographReadyIfNecessary(activitySession, roleName, executionLogger);

				WaitForCdsReadyIfNecessary(clientId, executionLogger);

				WaitFakeInjectionDelay(activitySession, roleName, executionLogger);

				DoFakeInjection(activitySession, roleName, executionLogger);
			}
			catch (PalException exception) when (exception != occurredException)
			{
				// The filter lets the stored failure, rethrown above for command samples, pass
				// through unchanged; any other PalException from the steps is logged and replaced
				// by a FakeInjectionFailed runtime error that is given the stored failure.
				logger.ErrorException("Fake injection failed due to PalException", exception);
				throw new PalActivityRuntimeError(
					String.Format(CultureInfo.InvariantCulture,
					"Fake Injection failed: {0}", exception.Message),
					PalError.FakeInjectionFailed, occurredException,
					MessagesKeys.Scheduler_FakeInjectionFailed, null);
			}

			// Reached after a successful fake injection: the sample still ends with its original
			// exception.
			throw occurredException;
		}

		/// <summary>
		/// Reads the delay from the GC object's Extended parameters; values below 0.1 are skipped,
		/// so 0.05 gives no wait while 2.5 starts a Wait activity with Time 2.5, run without an
		/// execution logger.
		/// </summary>
		void WaitFakeInjectionDelay(IActivitySession activitySession, string roleName, ILogger executionLogger)
		{
			var csObject = csObjectCoordinator.GetCSObjectWithParametersFromRole(roleName);
			if (csObject == null)
			{
				throw new PalOperationFailedException(String.Format("No CS Object with given role '{0}'", roleName));
			}
			var chromatography = MachineObjectFactory.Create<GC>(csObject);
			var fakeInjectionDelay = chromatography.FakeInjectionDelay.Value;
			if (fakeInjectionDelay >= 0.1)
			{
				statusMessenger.EmitStatusMessageAndWriteToExecutionLog(
					MessagesKeys.Scheduler_FakeInjection_WaitFakeInjectionDelay,
					executionLogger, new object[] { fakeInjectionDelay }, clientId);
				var activityStep = activityFactory.Create<Wait>();
				activityStep.Time.Value = fakeInjectionDelay;
				CallActivity(activitySession, activityStep, null);
			}
		}

		void WaitForChromatographReadyIfNecessary(IActivitySession activitySession, string roleName,
			ILogger executionLogger)
		{
			if (hasToWaitForChromatographBeforeStart)
			{
				// IsCSReady throws if the signal cannot be read, and the exit method then wraps
				// that failure.
				if (!csObjectCoordinator.IsCSReady(roleName))
				{
					statusMessenger.EmitStatusMessageAndWriteToExecutionLog(
						MessagesKeys.Scheduler_FakeInjection_WaitForChromatograph, executionLogger,
						new object[] { roleName }, clientId);
					csObjectCoordinator.WaitForCSReady(activitySession, roleName, executionLogger);
				}
			}
		}

		/// <summary>
		/// The clientId parameter picks the CDS to check, while this.clientId addresses the status
		/// message; the two can differ.
		/// </summary>
		void WaitForCdsReadyIfNecessary(string clientId, ILogger executionLogger)
		{
			if (hasToWaitForCdsBeforeStart)
			{
				if (!csObjectCoordinator.IsCdsReady(clientId))
				{
					statusMessenger.EmitStatusMessageAndWriteToExecutionLog(
						MessagesKeys.Scheduler_FakeInjection_WaitForCds,
						executionLogger, new object[] { }, this.clientId);
					// Blocks this thread until the controller reports the CDS ready.
					csObjectCoordinator.WaitForCdsReady(clientId);
				}
			}
		}

		void DoFakeInjection(IActivitySession activitySession, string roleName, ILogger executionLogger)
		{
			if (executionLogger == null)
			{
				throw new ArgumentNullException("executionLogger");
			}

			// A null result covers both an unknown role and missing signals, since the getter
			// swallows lookup failures.
			var signal = csObjectCoordinator.GetInjectedSignalFromSample(roleName);
			if (signal == null)
			{
				throw new PalOperationFailedException("No signal for fake injection provided.");
			}

			statusMessenger.EmitStatusMessageAndWriteToExecutionLog(
				MessagesKeys.Scheduler_DoFakeInjection, executionLogger, new object[] { signal.ObjectName }, clientId);

			// Reported as a fake injection before the signal is set, so it is recorded even if the
			// SetSignal activity then fails.
			executionLogger.ReportFakeInjection();

			var activityStep = activityFactory.Create<SetSignal>();
			activityStep.Signal.Value = signal;
			CallActivity(activitySession, activityStep, executionLogger);
			logger.Info(String.Format("Fake injection performed on '{0}'", signal.ObjectName));
			FakeInjectionPerformed = true;
		}
		#endregion
	}
}
