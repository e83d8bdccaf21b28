using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>A sample's script.</summary>
    public interface ISampleScript : IPalScript, IDisposable
    {
    }
}
