using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// This in the time equivalent of the Rectangle class. It represents a range of integers (a time range in this case). 
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Implements IC.")]
  public class TimeSlice : INotifyPropertyChanged, IComparable, IEquatable<TimeSlice>, ICloneable
  {
    private int starttime;
    private int duration;

    #region Initialization

    /// <summary>
    /// Constructor using the start time and duration.
    /// </summary>
    /// <param name="startTime">The start time.</param>
    /// <param name="duration">The duration.</param>
    public TimeSlice(int startTime, int duration)
    {
      // No events are raised here, and no check is made on the sign of the duration.
      starttime = startTime;
      this.duration = duration;
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="timeSlice">The TimeSlice to copy.</param>
    public TimeSlice(TimeSlice timeSlice)
    {
      // A null argument throws NullReferenceException.
      starttime = timeSlice.StartTime;
      duration = timeSlice.Duration;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the start time.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Nonsense.")]
    public int StartTime
    {
      get
      {
        return starttime;
      }
      set
      {
        // An unchanged value raises no event.
        if (starttime == value)
          return;
        else
        {
          starttime = value;

          NotifyPropertyChanged("StartTime");
        }
      }
    }

    /// <summary>
    /// Gets the end time.
    /// </summary>
    public int EndTime
    {
      // Derived, so it has no change notification of its own. Listeners see it change through
      // StartTime or Duration.
      get { return StartTime + Duration; }
    }

    /// <summary>
    /// Gets or sets the duration.
    /// </summary>
    public int Duration
    {
      get
      {
        return duration;
      }

      set
      {
        // An unchanged value raises no event.
        if (duration == value)
          return;
        else
        {
          duration = value;

          NotifyPropertyChanged("Duration");
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true if the given parameter is overlapping with this instance.
    /// </summary>
    /// <param name="other">The other instance.</param>
    /// <returns><see langword="true"/>, if overlapping, <see langword="false"/> otherwise.</returns>
    public bool IsOverlapping(TimeSlice other)
    {
      // Each slice starts no later than the other ends, with both ends inclusive, so the test is
      // symmetric. Example: this 10–20 and other 5–15 give true, and other 20–25 gives true too.
      return other.StartTime <= (StartTime + Duration) && StartTime <= (other.StartTime + other.Duration);
    }

    /// <summary>
    /// Returns true if the given parameter is contained in this instance.
    /// </summary>
    /// <param name="other">The other instance.</param>
    /// <returns><see langword="true"/>, if contained, <see langword="false"/> otherwise.</returns>
    public bool Contains(TimeSlice other)
    {
      // Both ends are inclusive, so a slice contains itself.
      return other.StartTime >= StartTime && other.StartTime + other.Duration <= StartTime + Duration;
    }

    #endregion

    #region Overrides & Interface Implementation

    /// <summary>
    /// Compares two time slice instances by their start time.
    /// </summary>
    /// <param name="obj">The other instance.</param>
    /// <returns>The comparison result.</returns>
    public int CompareTo(object obj)
    {
      // Orders by start time only. Null fails the type test and throws ArgumentException.
      if (obj is TimeSlice)
      {
        TimeSlice other = obj as TimeSlice;
        return this.StartTime.CompareTo(other.StartTime);
      }
      else
      {
        throw new ArgumentException("Object is not a TimeSlice");
      }
    }

    /// <summary>
    /// Returns <see langword="true"/> if start time and duration of the given other are the same, <see langword="false"/> otherwise.
    /// </summary>
    /// <param name="other">The other instance.</param>
    /// <returns><see langword="true"/>, if start and duration are equal, <see langword="false"/> otherwise.</returns>
    public bool Equals(TimeSlice other)
    {
      // Null other throws NullReferenceException.
      return StartTime == other.StartTime && Duration == other.Duration;
    }

    /// <summary>
    /// Gets the overlapping.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns>The amount of overlapping in seconds.</returns>
    public int GetOverlapping(TimeSlice other)
    {
      int overlapping = 0;

      if (IsOverlapping(other))
      {
        // From the later start to the earlier end. Example: this 10–30 and other 25–40 give 5,
        // and other 12–14 gives 2.
        overlapping = Math.Min(this.EndTime, other.EndTime) - Math.Max(this.StartTime, other.StartTime);
      }

      return overlapping;
    }

    /// <summary>
    /// Returns a clone of this instance.
    /// </summary>
    /// <returns>The new instance.</returns>
    public object Clone()
    {
      // The new instance has no PropertyChanged subscribers.
      return new TimeSlice(this.StartTime, this.Duration);
    }

    #endregion
    /// <summary>
    /// Notifies when a property has been changed.
    /// </summary>
    /// <param name="propertyName">The name of the changed property.</param>
    private void NotifyPropertyChanged(String propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Called whenever a property of this instance changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
  }

}
