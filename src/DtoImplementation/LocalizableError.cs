/*
 * An error code, a localization key with its arguments, and a plain message; after construction
 * only the key can change, through ReplaceLocalizationKey.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.SampleLibrary.DtoImplementation
{
    public class LocalizableError : ILocalizableError
    {        
        #region Constructors

        public LocalizableError(int code, string localizationKey, IEnumerable<object> localizationArguments, string message)
        {
            if (localizationKey == null)
                throw new ArgumentNullException("localizationKey");
            if (localizationArguments == null)
                throw new ArgumentNullException("localizationArguments");
            if (message == null)
                throw new ArgumentNullException("message");

            Code = code;
            LocalizationKey = localizationKey;
            LocalizationArguments = localizationArguments;
            Message = message;
        }

        /// <summary>
        /// Fallback for a bare message: code -1, a fixed scheduler key and no arguments.
        /// </summary>
        public LocalizableError(string message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            Code = -1;
            LocalizationKey = MessagesKeys.Scheduler_InternalErrorDuringRuntime;
            LocalizationArguments = new List<object>();
            Message = message;
        }

        #endregion

        public int Code { get; private set; }
        public string LocalizationKey { get; private set; }
        public IEnumerable<object> LocalizationArguments { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Only the first constructor can give an empty key, since it rejects null and
        /// ReplaceLocalizationKey refuses empty.
        /// </summary>
        public bool IsLocalizable()
        {
            return (!string.IsNullOrEmpty(LocalizationKey));
        }

        public void ReplaceLocalizationKey(string newLocalizationKey)
        {
            // Both null and empty raise ArgumentNullException, so a replaced key never makes
            // IsLocalizable false.
            if (string.IsNullOrEmpty(newLocalizationKey))
                throw new ArgumentNullException("newLocalizationKey");
            LocalizationKey = newLocalizationKey;
        }
    }
}
