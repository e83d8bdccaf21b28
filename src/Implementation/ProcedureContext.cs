/*
 * Property bag that gives procedures their machine layer access and visitor environment.
 */
using Telbezo.Palplus.SampleLibrary.Visitors;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    public class ProcedureContext : IProcedureContext, IContext
    {
        public IMachineLayerAccess MachineLayerAccess { get; set; }

        public VisitorEnvironment Environment { get; set; }
    }
}
