using Telbezo.Palplus.SampleLibrary.Resources;

namespace Telbezo.Palplus.SampleLibrary.Api
{
    /// <summary>The scheduler's chromatographs and data systems.</summary>
    public interface IResourceAccess
    {
        /// <summary>The chromatograph of a role name.</summary>
        IChromatograph GetChromatograph(string roleName);

        /// <summary>The data system of a client id, or null.</summary>
        DataSystem GetDataSystem(string clientId);
    }
}
