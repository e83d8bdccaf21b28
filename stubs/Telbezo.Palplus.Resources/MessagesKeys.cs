// Stand-in for the product's message resources (Telbezo.Palplus.Resources): the message keys the
// sample library uses, a plain English text for each, and the error reasons.
using System.Collections.Generic;

namespace Telbezo.Palplus.Resources
{
    public static class MessagesKeys
    {
        public static readonly string Cleanup_Reset = "Cleanup_Reset";
        public static readonly string Cleanup_ResetRobotArm = "Cleanup_ResetRobotArm";
        public static readonly string Scheduler_DoFakeInjection = "Scheduler_DoFakeInjection";
        public static readonly string Scheduler_FakeInjectionFailed = "Scheduler_FakeInjectionFailed";
        public static readonly string Scheduler_FakeInjection_AnnounceFakeInjection = "Scheduler_FakeInjection_AnnounceFakeInjection";
        public static readonly string Scheduler_FakeInjection_WaitFakeInjectionDelay = "Scheduler_FakeInjection_WaitFakeInjectionDelay";
        public static readonly string Scheduler_FakeInjection_WaitForCds = "Scheduler_FakeInjection_WaitForCds";
        public static readonly string Scheduler_FakeInjection_WaitForChromatograph = "Scheduler_FakeInjection_WaitForChromatograph";
        public static readonly string Scheduler_InternalErrorDuringRuntime = "Scheduler_InternalErrorDuringRuntime";
        public static readonly string Scheduler_InternalErrorWhileValidation = "Scheduler_InternalErrorWhileValidation";
        public static readonly string Scheduler_TypeNotImplemented = "Scheduler_TypeNotImplemented";

        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "Cleanup_Reset", "Resetting the system." },
            { "Cleanup_ResetRobotArm", "Resetting the robot arm." },
            { "Scheduler_DoFakeInjection", "Fake injection: setting signal '{0}'." },
            { "Scheduler_FakeInjectionFailed", "Fake injection failed." },
            { "Scheduler_FakeInjection_AnnounceFakeInjection", "A fake injection will be done." },
            { "Scheduler_FakeInjection_WaitFakeInjectionDelay", "Waiting {0} s before the fake injection." },
            { "Scheduler_FakeInjection_WaitForCds", "Waiting for the data system to be ready." },
            { "Scheduler_FakeInjection_WaitForChromatograph", "Waiting for the chromatograph '{0}' to be ready." },
            { "Scheduler_InternalErrorDuringRuntime", "Internal error during runtime." },
            { "Scheduler_InternalErrorWhileValidation", "Internal error during validation." },
            { "Scheduler_TypeNotImplemented", "The type '{0}' is not implemented." },
        };

        /// <summary>The text of a key, or null when the key is unknown.</summary>
        public static string GetText(string key)
        {
            string text;
            // A null key gives null here, so Messages.ResourceManager.GetString(null) gives null
            // too, whereas System.Resources.ResourceManager throws ArgumentNullException for a
            // null name.
            return key != null && texts.TryGetValue(key, out text) ? text : null;
        }
    }

    /// <summary>Error reasons; the number is the code the operator sees.</summary>
    public enum PalError
    {
        None = 0,
        Scheduler_TypeNotImplemented = 7201,
        Group72_Scheduler_TypeNotImplemented = 7202,
        FakeInjectionFailed = 7210
    }
}
