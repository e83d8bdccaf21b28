/*
 * Holds shared string constants: an incubator capability name and the signal state and source
 * parameter names.
 */
namespace Telbezo.Palplus.SampleLibrary
{
	public class BaseDefinitions
	{
		#region Chromatography

		public const string IIncubatorCapability = "IIncubator";
		public const string SignalStateParameterName = "SignalOn";
		public const string SignalSourceParameterName = "Source";

		#endregion
	}
}
