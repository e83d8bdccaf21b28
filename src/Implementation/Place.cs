using System;

namespace Telbezo.Palplus.SampleLibrary.Implementation
{
    /// <summary>
    /// Defines a place
    /// </summary>
   internal class Place : IComparable
    {
        /// <summary>
        /// Gets the object identifier.
        /// </summary>
        /// <value>The object identifier.</value>
      public Guid ObjectId { get; private set; }
        /// <summary>
        /// Gets or sets the client identifier.
        /// </summary>
        /// <value>The client identifier.</value>
      public string ClientId { get; set; }
        /// <summary>
        /// Gets or sets the sample identifier.
        /// </summary>
        /// <value>The sample identifier.</value>
      public string SampleId { get; set; }
        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
      public int Position { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Place" /> class.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="sampleId">The sample identifier.</param>
        /// <param name="position">The position.</param>
        /// <exception cref="System.ArgumentNullException">
        /// clientId
        /// or
        /// sampleId
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">position</exception>
      public Place(Guid objectId, string clientId, string sampleId, int position)
      {
         // The client and sample ids must be non-empty, and positions start at 1, matching
         // IncubatorResourceHandler.
         if (string.IsNullOrEmpty(clientId)) throw new ArgumentNullException("clientId");
         if (string.IsNullOrEmpty(sampleId)) throw new ArgumentNullException("sampleId");
         if (position < 1) throw new ArgumentOutOfRangeException("position");

         ObjectId = objectId;
         ClientId = clientId;
         SampleId = sampleId;
         Position = position;
      }

    #region IComparable
        /// <summary>
        /// Compares this instance to another Place.
        /// </summary>
        /// <param name="obj">Object to compare to.</param>
        /// <returns>0 if containing the same values.</returns>
        public int CompareTo(object obj)
        {
            // Only the incubator and position count; ClientId and SampleId are ignored. Any other
            // place gives -1, never 1, so the result tells equality, not order.
            var otherPlace = obj as Place;
            // Null or any non-Place argument throws ArgumentException.
            if (otherPlace == null) throw new ArgumentException("obj is not a Place");

            if (ObjectId == otherPlace.ObjectId && Position == otherPlace.Position)
                return 0;

            return -1;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // The hash uses the same two fields as CompareTo. The settable ClientId and SampleId
            // are left out, so changing them keeps the hash stable.
            return ObjectId.GetHashCode() + Position.GetHashCode();
        }
    #endregion
   }
}
