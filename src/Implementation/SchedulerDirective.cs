/*
 * Describes one supported directive: its identifier, a typed default and a value type.
 * SchedulerDeclarations.Create and the XML reader check this value type before building a bool?
 * declaration.
 */
namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System;

    public class SchedulerDirective<T> : ISchedulerDirective
    {
        public SchedulerDirective(string identifier, T defaultValue)
        {
            this.Identifier = identifier;
            this.DefaultValue = defaultValue;
        }

        public string Identifier { get; private set; }

        public T DefaultValue { get; private set; }

        public Type ValueType { get { return typeof(T); } }

        object ISchedulerDirective.DefaultValue
        {
            get
            {
                return this.DefaultValue;
            }
        }
    }
}
