// Stand-in for the product's public API (Telbezo.Palplus.Api.Mlp): the API's sample states,
// which SampleContext.cs names in a using alias.
namespace Telbezo.Palplus.Api.Mlp
{
    public enum SampleState
    {
        Created,
        Queued,
        Parsed,
        Running,
        Done,
        Error,
        Aborted,
        Refused,
        Deleted
    }
}
