using System.Collections.Generic;

namespace Telbezo.Palplus.SampleLibrary.DtoImplementation
{
    /// <summary>An error with its code, message key and arguments, shown in the operator's language.</summary>
    public interface ILocalizableError
    {
        int Code { get; }
        string LocalizationKey { get; }
        IEnumerable<object> LocalizationArguments { get; }
        string Message { get; }
        void ReplaceLocalizationKey(string localizationKey);
    }
}
