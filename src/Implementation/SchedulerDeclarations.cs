namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Telbezo.Palplus.Base.Exceptions;
    using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;

    /// <summary>
    /// This container holds at most one declaration per name, keyed by that name.
    /// </summary>
    public class SchedulerDeclarations : ISchedulerDeclarationContainer
    {
        public const string ConditionalWash = "ConditionalWash";

        public const string WashIsRequired = "WashIsRequired";

        /// <summary>
        /// This declaration indicates whether sequences may overlap, in other words if they may execute the prepare phase, whilst another sample is in the 'wait for
        /// analysis completed' phase. This declaration indicates from the script level whether not overlapping executions is desired. A global override via the
        /// commandline option is possible.
        /// </summary>
        public const string ExecuteOverlapped = "ExecuteOverlapped";

        /// <summary>
        /// These are the only names that Create and the XML reader accept. The defaults are
        /// ConditionalWash false, WashIsRequired true and ExecuteOverlapped true.
        /// </summary>
        public static IDictionary<string, ISchedulerDirective> SupportedSchedulerDirectives =
            new Dictionary<string, ISchedulerDirective>
            {
                    { ConditionalWash, new SchedulerDirective<bool>(ConditionalWash, false) },
                    { WashIsRequired, new SchedulerDirective<bool>(WashIsRequired, true) },
                    { ExecuteOverlapped, new SchedulerDirective<bool>(ExecuteOverlapped, true) }
            };

        private readonly Dictionary<string, ISchedulerDeclaration> schedulerDeclarations =
                    new Dictionary<string, ISchedulerDeclaration>();

        /// <summary>
        /// An unsupported name throws PalInvalidOperationException. For a bool directive, a
        /// StorageLocationDeclaration gives a null value with ParameterName set to its qualified
        /// name. Any other value is cast to bool?, so a non-bool throws InvalidCastException and
        /// null (a declaration bound to a parameter) stays null.
        /// </summary>
        public static ISchedulerDeclaration Create(string declarationName, object value)
        {
            if (!SchedulerDeclarations.SupportedSchedulerDirectives.ContainsKey(declarationName))
            {
                throw new PalInvalidOperationException($"Scheduler declaration '{declarationName}' is not supported.");
            }

            ISchedulerDeclaration result = null;

            // A directive whose value type is not bool gets null back from Create.
            if (SchedulerDeclarations.SupportedSchedulerDirectives[declarationName].ValueType == typeof(bool))
            {
                var storageLocationDeclaration = value as StorageLocationDeclaration;

                if (storageLocationDeclaration != null)
                {
                    result = new SchedulerDeclaration<bool?>(declarationName, null)
                    {
                        ParameterName = storageLocationDeclaration.QualifiedName
                    };
                }
                else
                {
                    result = new SchedulerDeclaration<bool?>(declarationName, (bool?)value);
                }
            }

            return result;
        }

        public void Add(string declarationName, object value)
        {
            // The duplicate check runs before Create, so an existing name throws
            // InvalidOperationException even before the supported-name check.
            if (this.IsDefined(declarationName))
            {
                throw new InvalidOperationException(string.Format("Scheduler declaration '{0}' already exists.", declarationName));
            }

            this.schedulerDeclarations.Add(declarationName, SchedulerDeclarations.Create(declarationName, value));
        }

        public void AddOrUpdate(string declarationName, object value)
        {
            if (!this.IsDefined(declarationName))
            {
                this.schedulerDeclarations.Add(declarationName, SchedulerDeclarations.Create(declarationName, value));
            }
            else
            {
                // An update sets Value directly instead of going through Create. The value must
                // therefore be a bool or null here, and a StorageLocationDeclaration throws
                // InvalidCastException.
                this.schedulerDeclarations[declarationName].Value = value;
            }
        }

        public bool IsDefined(string declarationName)
        {
            return this.schedulerDeclarations.ContainsKey(declarationName);
        }

        public bool TryGet(string declarationName, out ISchedulerDeclaration declaration)
        {
            declaration = null;

            if (!this.IsDefined(declarationName))
            {
                return false;
            }

            declaration = this.schedulerDeclarations[declarationName];

            return true;
        }

        /// <summary>
        /// Unlike TryGet, a missing name throws PalResourceNotAvailableException.
        /// </summary>
        public ISchedulerDeclaration Get(string declarationName)
        {
            if (!this.IsDefined(declarationName))
            {
                throw new PalResourceNotAvailableException(string.Format("Scheduler declaration '{0}' is not defined.", declarationName));
            }

            return this.schedulerDeclarations[declarationName];
        }

        public IEnumerable<ISchedulerDeclaration> Where(Func<ISchedulerDeclaration, bool> predicate)
        {
            // The result is lazy over the live values, so changing the container while enumerating
            // it throws.
            return this.schedulerDeclarations.Values.Where(predicate);
        }

        public IEnumerator<ISchedulerDeclaration> GetEnumerator()
        {
            return this.schedulerDeclarations.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Clear()
        {
            this.schedulerDeclarations.Clear();
        }
    }
}
