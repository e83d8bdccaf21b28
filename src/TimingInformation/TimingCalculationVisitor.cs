using System;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.Execution;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>TEMPORARY SKELETON: replaced by the real timing calculation.</summary>
    internal class TimingCalculationVisitor : ScriptRunner
    {
        public ISampleTimingInformationEx TimingInformation { get; private set; }

        public void Prepare(ISampleContext sampleContext)
        {
            throw new NotImplementedException();
        }

        public void Complete()
        {
            throw new NotImplementedException();
        }

        protected override void DoExecuteSetBusy(Call call) { throw new NotImplementedException(); }
        protected override void DoExecuteWaitOverlap(Call call) { throw new NotImplementedException(); }
        protected override void DoExecuteRelease(Call call) { throw new NotImplementedException(); }
        protected override void DoExecuteAllocate(Call call) { throw new NotImplementedException(); }
        protected override void DoErrorHandlingWhenMandatoryParameterIsNull(string activityName, string parameterName) { throw new NotImplementedException(); }
        protected override SchedulingInstruction DoVisitSchedulerDirectiveExpression(SchedulerDirectiveLiteralExpression expression) { throw new NotImplementedException(); }
        protected override void DoVisitInvoke(Call call, object statement) { throw new NotImplementedException(); }
    }
}
