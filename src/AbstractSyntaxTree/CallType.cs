using System;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// What a call is bound to (set by validation); a function is Function | Procedure.
    /// </summary>
    [Flags]
    public enum CallType
    {
        None = 0,
        Activity = 1,
        Procedure = 2,
        Function = 4,
        BuiltIn = 8
    }
}
