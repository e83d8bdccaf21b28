using System;
using System.Globalization;

namespace Telbezo.Palplus.SampleLibrary.Implementation.ErrorReactionStrategies
{
    /// <summary>Creates the error reaction mode the scheduler settings name.</summary>
    public static class ErrorReactionModeFactory
    {
        public static ErrorReactionMode GetErrorReactionMode(object mode)
        {
            if (mode == null)
            {
                return new ErrorReactionMode();
            }

            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown error reaction mode '{0}'.", mode));
        }
    }
}
