using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using System.Diagnostics.CodeAnalysis;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Provides access to Incubator resources.
    /// </summary>
    public class IncubatorResourceHandler
    {
        /// <summary>
        /// This process-wide singleton holds no locks, so calls on it must not overlap across
        /// threads.
        /// </summary>
        private bool initialized;
        private static readonly IncubatorResourceHandler instance = new IncubatorResourceHandler();

        // Since the Dictionary keyed on the Incubator ID is local for each client, we never delete an incubator!
        private readonly IDictionary<Guid, int> availableIncubators = new Dictionary<Guid, int>();
        private readonly IList<Place> reservedPositions = new List<Place>();

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <returns>IncubatorResourceHandler.</returns>
        public static IncubatorResourceHandler Instance()
        {
            return instance;
        }

        /// <summary>
        /// Initializes the specified incubators.
        /// </summary>
        /// <param name="incubators">The incubators.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Arguments are checked in called methods or builtin")]
        public void Initialize(IEnumerable<IMachineObjectData> incubators)
        {
            // Repeated calls are ignored until Reset, so a new incubator list only takes effect
            // after Reset.
            if (initialized) return;

            foreach (var incubator in incubators)
            {
                // Incubators added before the failing one stay in the map while initialized stays
                // false; Reset clears them.
                if (incubator.HasError)
                {
                    throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture, "Error while reading from Incubator '{0}'", incubator.Name));
                }

                var positionCountParameter = MachineObjectHelper.GetParameterAndThrowExceptionIfNotAvailable("PositionCount", incubator);

                // A duplicate ObjectId throws ArgumentException from Add.
                availableIncubators.Add(incubator.ObjectId, (int)positionCountParameter.Value);
            }
            initialized = true;
        }

        /// <summary>
        /// Reserves a place in an incubator.
        /// </summary>
        /// <param name="incubatorObjectId">The incubator object identifier.</param>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="sampleId">The sample identifier.</param>
        /// <returns>System.Int32.</returns>
        public int ReservePlace(Guid incubatorObjectId, string clientId, string sampleId)
        {
            if (string.IsNullOrEmpty(clientId)) throw new ArgumentNullException("clientId");
            if (string.IsNullOrEmpty(sampleId)) throw new ArgumentNullException("sampleId");

            // The arguments are checked before initialization, so a bad id reports
            // ArgumentNullException even when the handler is uninitialized.
            if (!initialized) throw new InvalidOperationException("Object must be Initialized before first use");

            if (!availableIncubators.ContainsKey(incubatorObjectId))
                throw new PalOperationFailedException("Passed ObjectID is not of an Incubator");

            if (NumberOfFreePlaces(incubatorObjectId) == 0)
                throw new PalOperationFailedException("No space left in this incubator: Call NumberOfFreePlaces() before reserving");

            // Positions are 1-based and the lowest free one is taken. With 4 positions and 1 and 3
            // reserved, this returns 2. Freed positions are reused.
            for (int i = 1; i <= availableIncubators[incubatorObjectId]; i++)
            {
                if (!IsPlaceReserved(incubatorObjectId, i))
                {
                    reservedPositions.Add(new Place(incubatorObjectId, clientId, sampleId, i));
                    return i;
                }
            }
            throw new PalOperationFailedException("No space left in this incubator: Call NumberOfFreePlaces() before reserving");
        }

        /// <summary>
        /// Frees a specific position in an incubator.
        /// </summary>
        /// <param name="incubatorObjectId">The incubator object identifier.</param>
        /// <param name="position">The position.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">position</exception>
        /// <exception cref="Telbezo.Palplus.Base.Exceptions.PalOperationFailedException">Passed ObjectID is not of an Incubator
        /// or
        /// Given position was not reserved: Call IsPlaceReserved() first</exception>
        public void FreePlace(Guid incubatorObjectId, int position)
        {
            // Unlike ReservePlace, this does not check initialization. It frees the place
            // whichever client or sample reserved it.
            if (position < 1) throw new ArgumentOutOfRangeException("position");
            if (!availableIncubators.ContainsKey(incubatorObjectId))
                throw new PalOperationFailedException("Passed ObjectID is not of an Incubator");
            if (!IsPlaceReserved(incubatorObjectId, position))
                throw new PalOperationFailedException("Given position was not reserved: Call IsPlaceReserved() first");

            // The place found here is never null, because IsPlaceReserved passed. List.Remove
            // compares with Equals, which Place does not override, so the exact instance from the
            // list is passed.
            var place = reservedPositions.FirstOrDefault((p) => p.ObjectId == incubatorObjectId && p.Position == position);
            reservedPositions.Remove(place);
        }

        /// <summary>
        /// Frees all positions in an incubator.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="sampleId">The sample identifier.</param>
        /// <exception cref="System.ArgumentNullException">
        /// clientId
        /// or
        /// sampleId
        /// </exception>
        public void FreeAllPlaces(string clientId, string sampleId)
        {
            if (string.IsNullOrEmpty(clientId)) throw new ArgumentNullException("clientId");
            if (string.IsNullOrEmpty(sampleId)) throw new ArgumentNullException("sampleId");

            // The ToList copy is needed because removing from the list while enumerating the Where
            // over it throws InvalidOperationException. This frees matching places in every
            // incubator; if none match, nothing changes.
            foreach (var place in reservedPositions.Where(p => p.ClientId == clientId && p.SampleId == sampleId).ToList())
                reservedPositions.Remove(place);
        }

        /// <summary>
        /// Gets number of free places.
        /// </summary>
        /// <param name="incubatorObjectId">The incubator object identifier.</param>
        /// <returns>System.Int32.</returns>
        [SuppressMessage("Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods", MessageId = "NumberOfFreePlaces", Justification = "ok")]
        public int NumberOfFreePlaces(Guid incubatorObjectId)
        {
            if (!initialized) throw new InvalidOperationException("Object must be Initialized before first use");
            if (!availableIncubators.ContainsKey(incubatorObjectId))
                throw new PalOperationFailedException("Passed ObjectID is not of an Incubator");

            // Free places are the total minus the reservations, so 10 positions with 3 reserved
            // gives 7.
            return availableIncubators[incubatorObjectId] - this.reservedPositions.Count(p => p.ObjectId == incubatorObjectId);
        }

        /// <summary>
        /// Gets the number of total places.
        /// </summary>
        /// <param name="incubatorObjectId">The incubator object identifier.</param>
        /// <returns>System.Int32.</returns>
        [SuppressMessage("Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods", MessageId = "NumberOfFreePlaces", Justification = "ok")]
        public int NumberOfTotalPlaces(Guid incubatorObjectId)
        {
            if (!initialized) throw new InvalidOperationException("Object must be Initialized before first use");
            if (!availableIncubators.ContainsKey(incubatorObjectId))
                throw new PalOperationFailedException("Passed ObjectID is not of an Incubator");

            return availableIncubators[incubatorObjectId];
        }

        /// <summary>
        /// Determines whether a place is reserved.
        /// </summary>
        /// <param name="incubatorObjectId">The incubator object identifier.</param>
        /// <param name="position">The position.</param>
        /// <returns><c>true</c> if [is place reserved] [the specified incubator object identifier]; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">position</exception>
        /// <exception cref="Telbezo.Palplus.Base.Exceptions.PalOperationFailedException">Passed ObjectID is not of an Incubator</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public bool IsPlaceReserved(Guid incubatorObjectId, int position)
        {
            // A position above the incubator's count is not rejected; it simply reports false.
            if (position < 1) throw new ArgumentOutOfRangeException("position");
            if (!availableIncubators.ContainsKey(incubatorObjectId))
                throw new PalOperationFailedException("Passed ObjectID is not of an Incubator");

            return reservedPositions.FirstOrDefault(p => p.ObjectId == incubatorObjectId && p.Position == position) != null;
        }

        /// <summary>
        /// Gets the reserved position.
        /// </summary>
        /// <param name="incubatorObjectId">The incubator object identifier.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="Telbezo.Palplus.Base.Exceptions.PalOperationFailedException">Vial unknown</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public int GetReservedPosition(Guid incubatorObjectId)
        {
            // This returns the earliest reservation still held for the incubator, in reservation
            // order, whatever its client or sample. It is not necessarily the lowest position.
            var result = reservedPositions.FirstOrDefault(p => p.ObjectId == incubatorObjectId);
            if (result == null)
                throw new PalOperationFailedException("Vial unknown");

            return result.Position;
        }

        /// <summary>
        /// Resets the instance.
        /// </summary>
        public void Reset()
        {
            // Clearing the flag lets Initialize run again with a new incubator list.
            initialized = false;
            this.reservedPositions.Clear();
            this.availableIncubators.Clear();
        }
    }
}
