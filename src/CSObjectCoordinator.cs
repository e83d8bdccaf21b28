/*
 * Resolves a chromatograph object by role name, reads or waits on its Ready signal and hands out
 * its Injected signal, and also checks or waits for the CDS through a shared controller.
 * Initialize looks up the GC-described object for a role, stores its Ready and Injected references
 * and records the role. The signal getters, IsCSReady and WaitForCSReady share that cached state
 * and repeat the lookup only when the role changes. The getters turn lookup failures into null,
 * while IsCSReady and WaitForCSReady let them surface as exceptions. The CDS methods do not touch
 * that state.
 */
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects;
using Telbezo.Palplus.PalPlusObjects.Activities;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Resources;
using GC = Telbezo.Palplus.PalPlusObjects.MachineObjects.GC;

namespace Telbezo.Palplus.SampleLibrary
{
    public class CSObjectCoordinator : MachineAccessHelper
    {
        #region Fields
        /// <summary>
        /// Builds the WaitForSyncSignal step used by WaitForCSReady.
        /// </summary>
        readonly ActivityFactory activityFactory;

        /// <summary>
        /// References from the last lookup that got this far; a later failed lookup throws before
        /// reassigning them, so they stay as they were.
        /// </summary>
        MachineObjectReference readySignalReference = null;
        MachineObjectReference injectedSignalReference = null;
        /// <summary>
        /// Role whose references are current; it stays null while no lookup has fully passed its
        /// checks.
        /// </summary>
        string initializedForRoleName = null;

        #endregion

        #region Constructors
        public CSObjectCoordinator(IMachineDataService dataService, IMachineExecutionService executionService)
            : base(dataService, executionService)
        {
            if (dataService == null)
            {
                throw new ArgumentNullException("dataService");
            }

            activityFactory = new ActivityFactory(dataService);
        }
        #endregion
        #region Private and protected methods

        /// <summary>
        /// Caches per role name. The role is recorded once the lookup and the signal checks below
        /// have passed, so only a repeated call with that role returns at once. While no role is
        /// recorded, a call with a null role also returns at once, keeping the references as they are.
        /// </summary>
        void Initialize(string roleName)
        {
            if (roleName == initializedForRoleName)
            {
                return;
            }
            // Cleared before the lookup so that if any step below throws, the next call with this
            // role tries again instead of returning early.
            initializedForRoleName = null;

            // For an empty role the lookup is skipped, and the references from an earlier lookup
            // are checked and kept; GetChromatographyObject would reject such a role anyway.
            if (!String.IsNullOrEmpty(roleName))
            {
                // Throws PalOperationFailedException when no object with the role name has the GC
                // description.
                var csMachineObject = MachineObjectFactory.Create<GC>(GetChromatographyObject(roleName));
                readySignalReference = csMachineObject.Ready.Value;
                injectedSignalReference = csMachineObject.Injected.Value;
            }

            if (readySignalReference == null)
            {
                throw new PalOperationFailedException("Could not determine a valid Ready signal");
            }

            if (injectedSignalReference == null)
            {
                throw new PalOperationFailedException("Could not determine a valid Injected signal");
            }
            initializedForRoleName = roleName;
        }

        IMachineObjectData GetChromatographyObject(string roleName)
        {
            if (String.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException("roleName");
            }

            // Several objects may share the name; only the first whose description is named
            // GCDescription is taken.
            var chromatographyObject =
                dataService.GetMachineObjectByName(roleName)
                    .FirstOrDefault(gcObject => gcObject.MachineObjectDescription.Name == "GCDescription");
            if (chromatographyObject == null)
            {
                throw new PalOperationFailedException(
                    String.Format(
                    CultureInfo.InvariantCulture,
                    "No CSObject with name {0}",
                    roleName));
            }

            return chromatographyObject;
        }

        #endregion
        #region Methods for communication with CS:

        /// <summary>
        /// Returns null instead of throwing when the role cannot be resolved or its signals are
        /// unset, so callers must test the result.
        /// </summary>
        public MachineObjectReference GetInjectedSignalFromSample(string roleName)
        {
            try
            {
                Initialize(roleName);
            }
            catch (PalOperationFailedException)
            {
                return null;
            }

            return injectedSignalReference;
        }

        public MachineObjectReference GetReadySignalFromSample(string roleName)
        {
            try
            {
                Initialize(roleName);
            }
            catch (PalOperationFailedException)
            {
                return null;
            }

            return readySignalReference;
        }

        /// <summary>
        /// Lists the names of every object described as GCDescription, read with the Basic
        /// parameter fragment.
        /// </summary>
        public IEnumerable<string> ReadAvailableGcObjectsFromRobot()
        {
            var result = new List<string>();

            var gcDescription = dataService.GetMachineObjectDescription("GCDescription");
            // No such description gives an empty list, not an exception.
            if (gcDescription == null)
            {
                return result;
            }

            var gcDescriptionReference = gcDescription.GetReference();
            var machineObjects =
                dataService.GetMachineObjects(
                    gcDescriptionReference,
                    ParameterFragment.Basic, false);
            result.AddRange(machineObjects.Select(gcObject => gcObject.Name));
            return result;
        }

        /// <summary>
        /// True only if the role exactly matches one of the listed names; the list is read from the
        /// data service again on each call.
        /// </summary>
        public bool IsAccordingObjectAvailable(string roleName)
        {
            var availableCsObjects = ReadAvailableGcObjectsFromRobot();
            return availableCsObjects.Contains(roleName);
        }

        public bool IsCSReady(string roleName)
        {
            try
            {
                Initialize(roleName);

                // Needed because Initialize returns early, without its own checks, for a null role.
                if (readySignalReference == null)
                    throw new PalOperationFailedException(
                        "Cannot determine if CS is Ready: CS Ready has no valid signal assigned");

                // Reads the signal object with the Extended fragment; a null result or one flagged
                // with an error counts as a failure.
                var readySignalState = dataService.GetMachineObject(readySignalReference, ParameterFragment.Extended);
				if (readySignalState == null || readySignalState.HasError)
				{
					throw new PalOperationFailedException("Cannot get machine object from reference.");
				}

			    // The object is wrapped as an InputSignal, and its SignalOn value is the Ready
			    // state returned.
			    var inputSignal = MachineObjectFactory.Create<InputSignal>(readySignalState);
                return inputSignal.SignalOn.Value;
            }
            catch (PalException ex)
            {
                // Each PalException from the lookup or the read is rethrown as one failure that
                // names the role and passes the cause along.
                throw new PalOperationFailedException(
                    String.Format(
                                CultureInfo.InvariantCulture,
                                "Exception while reading Ready signal from '{0}'",
                                roleName), ex);
            }
        }

        public void WaitForCSReady(IActivitySession activitySession,
            string roleName, ILogger executionLogger)
        {
            // Unlike the getters, a lookup failure here propagates to the caller.
            Initialize(roleName);

            if (readySignalReference == null)
                throw new PalOperationFailedException(
                                "Cannot wait on CS Ready: CS Ready has no valid signal assigned");

            // The wait is run through CallActivity as a WaitForSyncSignal activity on the caller's
            // session, not by polling here.
            var activityStep = activityFactory.Create<WaitForSyncSignal>();
            activityStep.Signal.Value = readySignalReference;

            CallActivity(activitySession, activityStep, executionLogger);
        }

        #endregion
        #region Methods for communication with CDS:

        public bool IsCdsReady(string clientId)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException("clientId");
            }

            // Answered by the shared controller returned by Instance(), so all coordinators see
            // the same CDS state for a client id.
            return CdsReadyController.Instance().IsCdsReady(clientId);
        }

        public void WaitForCdsReady(string clientId)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException("clientId");
            }

            var cdsReadyController = CdsReadyController.Instance();
            // Re-checks after each change notification, since a notified change need not mean this
            // client is ready; returns only once IsCdsReady reports true.
            while (!cdsReadyController.IsCdsReady(clientId))
            {
                cdsReadyController.WaitForChangeOfCdsReady();
            }
        }

        #endregion

        /// <summary>
        /// Unlike GetChromatographyObject, this reads with the Extended fragment and returns null
        /// instead of throwing when no GC object has the name; an empty role is accepted and only
        /// matches an object with that name.
        /// </summary>
        public IMachineObjectData GetCSObjectWithParametersFromRole(string roleName)
        {
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName");
            }

            return dataService.GetMachineObjects(
                            MachineObjectReference.FromDescription("GCDescription"),
                            ParameterFragment.Extended, false)
                         .FirstOrDefault(gcMachineObject => gcMachineObject.Name == roleName);
        }
    }
}
