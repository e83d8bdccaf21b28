// Stand-in for the product's base library (Telbezo.Palplus.Base.Exceptions): the exception
// types the sample library throws and catches, with the constructors and members it calls.
using System;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.Base.Exceptions
{
    public class PalException : Exception
    {
        public PalException(string message) : base(message) { }
        public PalException(string message, Exception innerException) : base(message, innerException) { }
        public PalException(string message, bool raisedFromScript) : base(message) { RaisedFromScript = raisedFromScript; }

        /// <summary>True when a script's raise statement created the exception.</summary>
        public bool RaisedFromScript { get; private set; }
    }

    public class PalIllegalStateException : PalException
    {
        public PalIllegalStateException(string message) : base(message) { }
    }

    public class PalInvalidOperationException : PalException
    {
        public PalInvalidOperationException(string message) : base(message) { }
        public PalInvalidOperationException(string message, bool raisedFromScript) : base(message, raisedFromScript) { }
    }

    public class PalInvalidResourceException : PalException
    {
        public PalInvalidResourceException(string message) : base(message) { }
    }

    public class PalOperationFailedException : PalException
    {
        public PalOperationFailedException(string message) : base(message) { }
        public PalOperationFailedException(string message, Exception innerException) : base(message, innerException) { }
        public PalOperationFailedException(string message, bool raisedFromScript) : base(message, raisedFromScript) { }
    }

    public class PalResourceNotAvailableException : PalException
    {
        public PalResourceNotAvailableException(string message) : base(message) { }
    }

    public class PalAbortActivityException : PalException
    {
        public PalAbortActivityException() : base("The activity was aborted.") { }
        public PalAbortActivityException(string message) : base(message) { }
    }

    /// <summary>Abort requested by the system itself (for example on an error).</summary>
    public class PalIntrinsicAbortActivityException : PalAbortActivityException
    {
        public PalIntrinsicAbortActivityException() : base("The activity was aborted by the system.") { }
    }

    /// <summary>Abort requested by the operator.</summary>
    public class PalUserAbortActivityException : PalAbortActivityException
    {
        public PalUserAbortActivityException() : base("The activity was aborted by the user.") { }
    }

    /// <summary>An error of a running activity, with its reason and localizable message.</summary>
    public class PalActivityRuntimeError : PalException
    {
        public PalActivityRuntimeError(string message, PalError reason, string localizationKey, params object[] localizationArguments)
            : this(message, reason, localizationKey, localizationArguments, false) { }

        public PalActivityRuntimeError(string message, PalError reason, string localizationKey, object[] localizationArguments, bool raisedFromScript)
            : base(message, raisedFromScript)
        {
            Reason = reason;
            LocalizationKey = localizationKey ?? string.Empty;
            LocalizationArguments = localizationArguments ?? new object[0];
        }

        public PalActivityRuntimeError(string message, PalError reason, Exception innerException, string localizationKey, object[] localizationArguments)
            : base(message, innerException)
        {
            Reason = reason;
            LocalizationKey = localizationKey ?? string.Empty;
            LocalizationArguments = localizationArguments ?? new object[0];
        }

        public PalError Reason { get; private set; }
        public string LocalizationKey { get; private set; }
        public object[] LocalizationArguments { get; private set; }

        /// <summary>The reason as the operator sees it, for example "E1042".</summary>
        public string FormattedErrorCode
        {
            get { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "E{0:0000}", (int)Reason); }
        }
    }
}
