using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Implements <see cref="ISampleMetaData"/>.
    /// </summary>
    public class SampleMetaData : ISampleMetaData
    {
        /// <summary>
        /// The list instance never changes. The internal setter replaces its contents, and a null
        /// value makes AddRange throw ArgumentNullException.
        /// </summary>
        private readonly List<ISchedulerDeclaration> schedulerDeclarations = new List<ISchedulerDeclaration>();
        public IEnumerable<ISchedulerDeclaration> SchedulerDeclarations
        {
            get
            {
                return schedulerDeclarations;
            }

            internal set
            {
                schedulerDeclarations.Clear();
                schedulerDeclarations.AddRange(value);
            }
        }

        /// <summary>
        /// This replaces a declaration of the same name with a new one built by
        /// SchedulerDeclarations.Create. Create throws for an unsupported name.
        /// </summary>
        public void AddOrUpdate(ISchedulerDeclaration schedulerDeclaration)
        {
            if (schedulerDeclaration == null)
            {
                throw new ArgumentNullException(nameof(schedulerDeclaration));
            }

            schedulerDeclarations.RemoveAll(d => d.Name == schedulerDeclaration.Name);
            schedulerDeclarations.Add(Telbezo.Palplus.SampleLibrary.Implementation.SchedulerDeclarations.Create(schedulerDeclaration.Name, schedulerDeclaration.Value));
        }

        /// <summary>
        /// Gets the collection of <see cref="ISchedulingInstruction"/> for this sample.
        /// </summary>
        /// <value>
        /// The collection of <see cref="ISchedulingInstruction"/> for this sample.
        /// </value>
        public IEnumerable<ISchedulingInstruction> Instructions => schedulingInstructions.Values.SelectMany(collection => collection);

        #region ISchedulingInstructionContainer

        /// <summary>
        /// The saved instructions.
        /// </summary>
        private readonly IDictionary<int, IEnumerable<ISchedulingInstruction>> schedulingInstructions = new Dictionary<int, IEnumerable<ISchedulingInstruction>>();

        /// <summary>
        /// Adds the specified instructions to <see cref="schedulingInstructions" />.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="instructions">The instructions.</param>
        public void Add(int key, IEnumerable<ISchedulingInstruction> instructions)
        {
            // A duplicate key throws ArgumentException from Dictionary.Add.
            schedulingInstructions.Add(key, instructions);
        }

        /// <summary>
        /// Gets the instructions.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="instructions">The schedulingInstructions.</param>
        /// <returns></returns>
        public bool TryGet(int key, out IEnumerable<ISchedulingInstruction> instructions)
        {
            instructions = null;

            if (!schedulingInstructions.ContainsKey(key))
            {
                return false;
            }

            instructions = schedulingInstructions[key];

            return true;
        }

        /// <summary>
        /// Finds <see cref="ISchedulingInstruction"/>s by their name.
        /// </summary>
        /// <param name="name">The name of the instruction.</param>
        /// <returns>A collection of results.</returns>
        public IEnumerable<ISchedulingInstruction> FindByName(string name)
        {
            throw new NotImplementedException();
        }

        #endregion "ISchedulingInstructionContainer" Implementation

        /// <summary>
        /// Declarations are passed to the other object's AddOrUpdate, and instructions are cloned
        /// one by one under their original keys. The other object's Add throws on a key it already
        /// holds.
        /// </summary>
        public void DuplicateTo(ISampleMetaData other)
        {
            if (SchedulerDeclarations != null)
            {
                foreach (var declaration in SchedulerDeclarations)
                {
                    other.AddOrUpdate(declaration);
                }
            }

            if (Instructions != null)
            {
                foreach (var entry in schedulingInstructions)
                {
                    var clonedInstructions = new List<ISchedulingInstruction>();

                    foreach (var instruction in entry.Value)
                    {
                        clonedInstructions.Add(instruction.Clone());
                    }

                    other.Add(entry.Key, clonedInstructions);
                }
            }
        }
    }
}
