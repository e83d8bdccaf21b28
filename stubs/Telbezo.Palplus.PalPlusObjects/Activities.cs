// Stand-in for the machine layer's typed activities (Telbezo.Palplus.PalPlusObjects.Activities):
// each class is a call of the machine's activity of the same name, made by ActivityFactory from
// the activity description the machine holds.
using System;
using System.Globalization;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.PalPlusObjects.Activities
{
    public class ActivityFactory
    {
        private readonly IMachineDataService dataService;

        public ActivityFactory(IMachineDataService dataService)
        {
            this.dataService = dataService;
        }

        /// <summary>A call of the activity named like T, with its parameters at their defaults.</summary>
        public T Create<T>() where T : ActivityData
        {
            var description = dataService.GetActivityDescription(typeof(T).Name);
            if (description == null)
            {
                throw new PalResourceNotAvailableException(string.Format(CultureInfo.InvariantCulture,
                    "Activity '{0}' is not available on this machine.", typeof(T).Name));
            }
            return (T)Activator.CreateInstance(typeof(T), description);
        }
    }

    public abstract class TypedActivity : ActivityData
    {
        protected TypedActivity(IActivityDescriptionData description) : base(description) { }

        protected Param<T> Get<T>(string parameterName)
        {
            return new Param<T>(parameterName, GetParameter(parameterName));
        }
    }

    /// <summary>Switches a signal on.</summary>
    public class SetSignal : TypedActivity
    {
        public SetSignal(IActivityDescriptionData description) : base(description) { }

        public Param<MachineObjectReference> Signal { get { return Get<MachineObjectReference>("Signal"); } }
    }

    /// <summary>Waits Time seconds.</summary>
    public class Wait : TypedActivity
    {
        public Wait(IActivityDescriptionData description) : base(description) { }

        public Param<double> Time { get { return Get<double>("Time"); } }
    }

    /// <summary>Waits until the signal comes on.</summary>
    public class WaitForSyncSignal : TypedActivity
    {
        public WaitForSyncSignal(IActivityDescriptionData description) : base(description) { }

        public Param<MachineObjectReference> Signal { get { return Get<MachineObjectReference>("Signal"); } }
    }

    /// <summary>Moves the robot arms to their home position.</summary>
    public class MoveToHome : TypedActivity
    {
        public MoveToHome(IActivityDescriptionData description) : base(description) { }
    }

    /// <summary>Puts the robot back in order after a sample: tool emptied, arms at home.</summary>
    public class ResetAfterSample : TypedActivity
    {
        public ResetAfterSample(IActivityDescriptionData description) : base(description) { }
    }

    /// <summary>Resets the whole robot.</summary>
    public class Reset : TypedActivity
    {
        public Reset(IActivityDescriptionData description) : base(description) { }
    }
}
