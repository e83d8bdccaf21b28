/*
 * Wraps an LC machine object as a chromatograph resource. It exposes the object's configured
 * signal references: up to four Injected signals, a Ready signal and an optional fake-injection
 * signal. Schedulers use it to find the Injected signal matching an object id and to fake an
 * injection by setting a signal through the machine layer. CheckConfiguration fetches the
 * referenced signals through MachineAccess and builds typed InputSignal and OutputSignal objects,
 * so that a missing or incomplete setup is reported before a run.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects;
using Telbezo.Palplus.PalPlusObjects.Activities;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
	public class LiquidChromatograph : Chromatograph<LC>
	{
        public LiquidChromatograph(string name, LC lc, IMachineLayerAccess machineLayerAccess)
			: base(name, lc, machineLayerAccess)
		{
		}

		public MachineObjectReference Injected1
		{
			get { return MachineObject.Injected1.Value; }
		}

		public MachineObjectReference Injected2
		{
			get { return MachineObject.Injected2.Value; }
		}

		public MachineObjectReference Injected3
		{
			get { return MachineObject.Injected3.Value; }
		}

		public MachineObjectReference Injected4
		{
			get { return MachineObject.Injected4.Value; }
		}

		public MachineObjectReference FakeInjectionSignal
		{
			get { return MachineObject.FakeInjectionSignal.Value; }
		}

		public double FakeInjectionDelay
		{
			get { return MachineObject.FakeInjectionDelay.Value; }
		}

		public override MachineObjectReference Ready
		{
			get { return MachineObject.Ready.Value; }
		}

		/// <summary>
		/// Checks Injected1 to Injected4 in that order and returns the first one whose ObjectId
		/// equals the argument. Unset references are skipped. The result is null when none match.
		/// </summary>
		public override MachineObjectReference GetInjectedSignal(Guid objectId)
		{
			if (this.Injected1 != null)
			{
				if (this.Injected1.ObjectId.Equals(objectId))
				{
					return this.Injected1;
				}
			}

			if (this.Injected2 != null)
			{
				if (this.Injected2.ObjectId.Equals(objectId))
				{
					return this.Injected2;
				}
			}

            if (this.Injected3 != null)
            {
                if (this.Injected3.ObjectId.Equals(objectId))
                {
                    return this.Injected3;
                }
            }

            if (this.Injected4 != null)
            {
                if (this.Injected4.ObjectId.Equals(objectId))
                {
                    return this.Injected4;
                }
            }

			return null;
		}

		/// <summary>
		/// When FakeInjectionSignal is unset, this returns false and leaves the sample context
		/// unchanged. Otherwise it returns true after the signal has been set.
		/// </summary>
		public override bool DoFakeInjection(ISampleContext sampleContext)
		{
			bool result = false;

			if (this.FakeInjectionSignal != null)
			{
				this.DoFakeInjectionInternal(sampleContext, this.FakeInjectionSignal);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// The configuration is valid only if Ready resolves to an InputSignal with a Source value,
		/// at least one Injected signal is set, each resolves to an OutputSignal, and at least one
		/// of them has a Destination value. On an exception this returns false and configurationError stays
		/// empty, so the cause is only in the log.
		/// </summary>
		public override bool CheckConfiguration(out string configurationError)
		{
			configurationError = string.Empty;

			try
            {
				if (this.Ready == null)
				{
					configurationError = string.Format("{0}.Ready is not configured.", this.Name);
					return false;
				}

				// The do/while(false) block runs exactly once and only groups the Ready checks.
				// Every failure leaves through return, not break.
				do
				{
					IMachineObjectData readyData = this.MachineAccess.GetMachineObject(this.Ready);
					if (readyData == null)
					{
						configurationError = string.Format("Could not retrieve the configured {0}.Ready signal.", this.Name);
						return false;
					}

					InputSignal ready = MachineObjectFactory.Create<InputSignal>(readyData);
					if (ready == null)
					{
						configurationError = string.Format("Could not create the configured {0}.Ready InputSignal machineobject", this.Name);
						return false;
					}

					if ((ready.Source == null) || (ready.Source.Value == null))
					{
						configurationError = string.Format("{0}.Source is not configured.", ready.Name);
						return false;
					}
				}
				while (false);

				do
				{
					// Fails only when all four references are unset. Any single configured
					// Injected signal lets the check continue.
					if ((this.Injected1 == null) && (this.Injected2 == null) && (this.Injected3 == null) && (this.Injected4 == null) )
					{
						configurationError = string.Format("All {0}.Injected parameters are not configured.", this.Name);
						return false;
					}

					List<OutputSignal> outputSignals = new List<OutputSignal>();

					// An Injected reference is not added when an already collected OutputSignal
					// has the same ObjectId. A failed creation adds null to the list, which the
					// null check further down then reports.
					if (this.Injected1 != null)
					{
						if (!outputSignals.Exists(outputSignal => outputSignal?.ObjectId == this.Injected1.ObjectId))
						{
							outputSignals.Add(this.GetOutputSignal(this.Injected1));
						}
					}

					if (this.Injected2 != null)
					{
						if (!outputSignals.Exists(outputSignal => outputSignal?.ObjectId == this.Injected2.ObjectId))
						{
							outputSignals.Add(this.GetOutputSignal(this.Injected2));
						}
					}

					if (this.Injected3 != null)
					{
						if (!outputSignals.Exists(outputSignal => outputSignal?.ObjectId == this.Injected3.ObjectId))
						{
							outputSignals.Add(this.GetOutputSignal(this.Injected3));
						}
					}

					if (this.Injected4 != null)
					{
						if (!outputSignals.Exists(outputSignal => outputSignal?.ObjectId == this.Injected4.ObjectId))
						{
							outputSignals.Add(this.GetOutputSignal(this.Injected4));
						}
					}

					if (outputSignals.Contains(null))
					{
						configurationError = string.Format("Could not create the configured {0}.Injected OutputSignal machineobject", this.Name);
						return false;
					}

					// This fails unless at least one collected signal has a Destination whose
					// Value is non-null. For example, Injected1 with no Destination plus Injected2
					// with a Destination value passes. The same signals with only a Destination
					// that has a null Value fail.
					if (outputSignals.TrueForAll(outputSignal => outputSignal.Destination == null) || outputSignals.TrueForAll(outputSignal => outputSignal.Destination == null || outputSignal.Destination.Value == null))
					{
						configurationError = string.Format("At least one {0}.Injected.Destination parameter must be configured.", this.Name);
						return false;
					}
				}
				while (false);
			}
			catch (Exception ex)
			{
				logger.ErrorException("An exception occured while checking the signal configuration.", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets FakeInjectionPerformed and reports to the execution logger only after
		/// ExecuteActivity returns. If executing the SetSignal activity throws, the context is left
		/// unmarked.
		/// </summary>
		private void DoFakeInjectionInternal(ISampleContext sampleContext, MachineObjectReference injectedSignal)
		{
			sampleContext.MachineLayerAccess.EmitStatusMessage(MessagesKeys.Scheduler_DoFakeInjection, sampleContext.ClientId, sampleContext.ExecutionLogger, injectedSignal.ObjectName);

			SetSignal setSignal = sampleContext.MachineLayerAccess.CreateActivity<SetSignal>();			
			setSignal.Signal.Value = injectedSignal;
			sampleContext.MachineLayerAccess.ExecuteActivity(sampleContext.Environment.ActivitySession, setSignal);

			sampleContext.FakeInjectionPerformed = true;
			sampleContext.ExecutionLogger.ReportFakeInjection();

			logger.Info(string.Format("Fake injection performed on '{0}'", injectedSignal.ObjectName));
		}

		/// <summary>
		/// Returns null for a null reference. Otherwise it fetches the object's data through
		/// MachineAccess and converts it with MachineObjectFactory.
		/// </summary>
		private OutputSignal GetOutputSignal(MachineObjectReference injected)
		{
			if (injected != null)
			{
				return MachineObjectFactory.Create<OutputSignal>(this.MachineAccess.GetMachineObject(injected));
			}
			else
			{
				return null;
			}
		}
	}
}
