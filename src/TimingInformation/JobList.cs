using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Telbezo.Palplus.SampleLibrary.Resources;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
  /// <summary>
  /// This class stores ActionBlock information of jobs and provides functionality to access this ActionBlock information in an efficient way.
  /// </summary>
  public sealed class JobList : IDisposable
  {
    /// <summary>
    /// Holds the jobs.
    /// </summary>
    private readonly List<Job> jobs = new List<Job>();

    /// <summary>
    /// Holds all scheduled action blocks of all jobs stored in 'Jobs'.
    /// </summary>
    private readonly ActionBlockCollection scheduledActionBlocks = new ActionBlockCollection();

    /// <summary>
    /// Synchronization object.
    /// </summary>
    private readonly object syncObject = new object();

    /// <summary>
    /// Indicates whether the scheduled action blocks are sorted.
    /// </summary>
    private volatile bool scheduledActionBlocksSorted;

    /// <summary>
    /// This event is called whenever a JobListItem is added or removed.
    /// </summary>
    public event EventHandler JobListChanged;

    /// <summary>
    /// Releases managed resources.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "JobList has no finalizer.")]
    public void Dispose()
    {
      // Clear raises JobListChanged only if jobs were present.
      GetAppliedResources().ClearAllocations();
      foreach (var job in jobs)
        job.Dispose();
      Clear();
    }

    /// <summary>
    /// Stack a Job on top of the previous one and overlap everything to achieve the best throughput.
    /// </summary>
    /// <param name="job">The job to add.</param>
    public void AddOverlapped(Job job)
    {
      // The lock covers the shift calculation and the Add, so no other add can slip in between.
      // Add takes the same lock again, which is allowed because C# locks are reentrant on one
      // thread. Add raises JobListChanged while this lock is still held.
      lock (syncObject)
      {
        // shift is determined here
        int shift = CalculateShift() - job.GetLastActionBlock().StartTime;
        // set sample start time relative to its last action block
        job.StartTime = Math.Max(shift, 0);
        // overlap the job by changing the calculated banned areas of alternative execution branches
        OverlappingMethods.CheckOverlapping(job);
        // allocate timeslices for all related resources in suitable execution branches 
        OverlappingMethods.AllocateResources(job);
        // add return jobId in the jobList to be shown in sampleList
        Add(job);
      }
    }

    /// <summary>
    /// Add Overlapped Job with reference to the a specific ActionBlock.
    /// </summary>
    /// <param name="job">Job to add.</param>
    /// <param name="actionBlock">ActionBlock to be referenced to.</param>
    public void AddOverlapped(Job job, ActionBlock actionBlock)
    {
      // No clamp is applied here, and actionBlock.AssociatedJob must be set. Example: an anchor
      // job starting at 50 whose block ends at 30 gives StartTime 80.
      lock (syncObject)
      {
        // set the refence point for overlapping in the next run
        job.StartTime = actionBlock.AssociatedJob.StartTime + actionBlock.EndTime;
        // overlap the job by changing the calculated banned areas of alternative execution branches
        OverlappingMethods.CheckOverlapping(job);
        // allocate timeslices for all related resources in suitable execution branches 
        OverlappingMethods.AllocateResources(job);
        // add return jobId in the jobList to be shown in sampleList
        Add(job);
      }
    }

    /// <summary>
    /// Add several jobs to list. The jobs should already have been constructed.
    /// </summary>
    /// <param name="jobs">The jobs to add.</param>
    public void AddOverlapped(IEnumerable<Job> jobs)
    {
      lock (syncObject)
      {
        // The shift carries from job to job. Each job's last block starts where the previous job's
        // last block ended. The lock is held for the whole batch.
        int shift = CalculateShift();

        foreach (var job in jobs)
        {
          shift -= job.GetLastActionBlock().StartTime;
          job.StartTime = Math.Max(shift, 0);        // Avoid negative start times.
          var lastOne = job.GetLastActionBlock();
          shift = job.StartTime + lastOne.EndTime;
          
          // overlap the job by changing the calculated banned areas of alternative execution branches
          OverlappingMethods.CheckOverlapping(job);
          // allocate timeslices for all related resources in suitable execution branches 
          OverlappingMethods.AllocateResources(job);
          // add return jobId in the jobList to be shown in sampleList
          Add(job);
        }
      }
    }

    /// <summary>
    /// Add this job to the end and assign resources so that the job is executed after the robotactionblocks of the last job are finished.
    /// </summary>
    /// <param name="job">The job.</param>
    public void AddSubsequent(Job job)
    {
      lock (syncObject)
      {
        // With no jobs in the list, the new job starts at 0.
        int shift = 0;

        // set sample start time relative to the last action block with ResourceType Robot of the last Job in list
        if (jobs.Count > 0)
        {
          var lastJob = jobs[jobs.Count - 1];
          var lastRoboticActionBlock = lastJob.GetLastRoboticActionBlock();

          // shift is the position where the last Job ended
          shift = lastJob.StartTime + lastRoboticActionBlock.EndTime;
        }

        // set Job start time so the robotActionBlocks are executed after shift
        job.StartTime = Math.Max(shift, 0);

        // overlap the job by changing the calculated banned areas of alternative execution branches
        OverlappingMethods.CheckOverlapping(job);
        // allocate timeslices for all related resources in suitable execution branches 
        OverlappingMethods.AllocateResources(job);
        // add return jobId in the jobList to be shown in sampleList
        Add(job);
      }
    }

    /// <summary>
    /// Add several jobs to list. The already overlapped jobs are added as they are.
    /// </summary>
    /// <param name="jobs">The jobs to add.</param>
    public void AddRange(IEnumerable<Job> jobs)
    {
      // Unlike Add, this does not copy the jobs' blocks into ActionBlocks, does not overlap or
      // allocate them, and raises no JobListChanged.
      lock (syncObject)
        this.jobs.AddRange(jobs);
    }

    /// <summary>
    /// Overlap all SampleListItems in this instance.
    /// </summary>
    public void Overlap()
    {
      // Rebuilds all start times from 0 in list order. Each job starts at the previous job's
      // StartTime plus the Duration of its last block.
      lock (syncObject)
      {
        // initialize
        int shift = 0;
        // for all jobs in list
        foreach (var job in jobs)
        {
          // set job start time to shift
          job.StartTime = shift;
          // get last actionBlock of job
          var lastOne = job.GetLastActionBlock();
          // calculate new shift time as sum of actionBlock startTime and its duration
          shift = job.StartTime + lastOne.Duration;
          // overlap the job by changing the calculated banned areas of alternative execution branches
          OverlappingMethods.CheckOverlapping(job);
          // allocate timeslices for all related resources in suitable execution branches 
          OverlappingMethods.AllocateResources(job);
        }
      }
    }

    /// <summary>
    /// Overlap all JobListItems in this instance using the supplied algorithm. But it doesn't enter the lock again.
    /// </summary>
    /// <param name="algorithm">The algorithm to call.</param>
    public void Overlap(Func<List<Job>, bool> algorithm)
    {
      // The algorithm gets the live inner list while the lock is held, and its bool result is
      // ignored.
      lock (syncObject)
      {
        if (algorithm != null)
        {
          // Call algorithm.
          algorithm(jobs);
        }
      }
    }

    /// <summary>
    /// Gets the collection of scheduled action blocks.
    /// </summary>
    public ActionBlockCollection ActionBlocks
    {
      get
      {
        // Sorts lazily, only after a change has cleared the flag.
        lock (syncObject)
        {
          SortScheduledActionBlocks(CompareByStartTime);
          // Returns the live collection, which the caller then reads outside the lock.
          return scheduledActionBlocks;
        }
      }
    }

    /// <summary>
    /// Adds a new job to the list.
    /// </summary>
    /// <param name="job">The job to be added to this list.</param>
    public void Add(Job job)
    {
      lock (syncObject)
      {
        jobs.Add(job);
        // Blocks are copied after the job is in the list, both under the lock, so the two
        // collections change together.
        UpdateActionBlocks(job, CollectionChangeAction.Add);
      }

      // Raised outside this method's lock.
      NotifyJobListChanged();
    }

    /// <summary>
    /// Removes a job from the list.
    /// </summary>
    /// <param name="job">The job to be removed from this list.</param>
    public void Remove(Job job)
    {
      Remove(job, false);
    }

    /// <summary>
    /// Removes a job from the list and updates all resource allocation if needed.
    /// </summary>
    /// <param name="job">The job to be removed from this list.</param>
    /// <param name="deallocateResources">Indicates whether the resource allocation should be updated.</param>
    public void Remove(Job job, bool deallocateResources)
    {
      var changed = false;

      lock (syncObject)
      {
        // List.Remove drops only the first occurrence. Nothing happens, and no event fires, if the
        // job is absent.
        if (jobs.Remove(job))
        {
          // Blocks are matched by job Id, so blocks of any other job with the same Id are removed
          // too.
          UpdateActionBlocks(job, CollectionChangeAction.Remove);
          if (deallocateResources)
            OverlappingMethods.DeallocateResources(job);

          changed = true;
        }
      }

      if (changed)
        NotifyJobListChanged();
    }

    /// <summary>
    /// Removes all jobs from this instance.
    /// </summary>
    public void Clear()
    {
      var changed = false;

      lock (syncObject)
      {
        var count = jobs.Count;
        // Resources are gathered before the jobs are cleared, because afterwards none could be
        // found.
        var appliedResources = GetAppliedResources();

        jobs.Clear();
        appliedResources.ClearAllocations();
        UpdateActionBlocks(null, CollectionChangeAction.Refresh);

        // The event fires only if there were jobs to clear.
        if (count != jobs.Count)
          changed = true;
      }

      if (changed)
        NotifyJobListChanged();
    }

    /// <summary>
    ///  Searches for the specified object and returns the zero-based index of the first occurrence within the entire <see cref="JobList"/>.
    /// </summary>
    /// <param name="job">The job to find.</param>
    /// <returns>The zero-based index of the first occurrence of item within the entire <see cref="JobList"/>, if found; otherwise, –1.</returns>
    public int IndexOf(Job job)
    {
      lock (syncObject)
      {
        return jobs.IndexOf(job);
      }
    }

    /// <summary>
    /// Returns a list of jobs.
    /// </summary>
    /// <param name="match">Method applied to a single job.</param>
    /// <returns>A found list of jobs or an empty list.</returns>
    public List<Job> FindAll(Predicate<Job> match)
    {
      lock (syncObject)
      {
        return jobs.FindAll(match);
      }
    }

    /// <summary>
    /// Returns a range of the job list.
    /// </summary>
    /// <param name="startIndex">Range starting at.</param>
    /// <param name="count">Number of elements to return.</param>
    /// <returns>A list of jobs with the given range.</returns>
    public List<Job> GetRange(int startIndex, int count)
    {
      lock (syncObject)
      {
        return jobs.GetRange(startIndex, count);
      }
    }

    /// <summary>
    /// Removes all jobs from this instance within the given range.
    /// </summary>
    /// <param name="startIndex">Range starting at.</param>
    /// <param name="count">Number of elements to remove.</param>
    public void RemoveRange(int startIndex, int count)
    {
      lock (syncObject)
      {
        jobs.RemoveRange(startIndex, count);
        UpdateActionBlocks(null, CollectionChangeAction.Refresh);
      }

      // As in Remove, raised outside the lock and only if jobs were removed.
      if (count > 0)
        NotifyJobListChanged();
    }

    /// <summary>
    /// Find a Job matching given condition.
    /// </summary>
    /// <param name="match">Method to check against.</param>
    /// <returns>The found job or <c>null</c> if no job matching the parameters is found.</returns>
    public Job Find(Predicate<Job> match)
    {
      lock (syncObject)
      {
        return jobs.Find(match);
      }
    }

    /// <summary>
    /// Searches for the job after the one given.
    /// </summary>
    /// <param name="job">Reference job.</param>
    /// <returns>The found job or <c>null</c> if no job is found (i.e. the required job is the last element of the list).</returns>
    public Job FindAfter(Job job)
    {
      Job result = null;

      lock (syncObject)
      {
        var index = jobs.IndexOf(job);
        // An unknown job gives index -1, so the first job is returned when the list is not empty.
        if (index + 1 < jobs.Count)
          result = jobs.ElementAt(index + 1);
      }

      return result;
    }

    /// <summary>
    /// Searches for the job before the one given.
    /// </summary>
    /// <param name="job">Reference job.</param>
    /// <returns>The found job or <c>null</c> if no job is found (i.e. the required job is the first element of the list).</returns>
    public Job FindBefore(Job job)
    {
      Job result = null;

      lock (syncObject)
      {
        var index = jobs.IndexOf(job);
        // An unknown job gives index -1, so the result is null.
        if (index - 1 >= 0)
          result = jobs.ElementAt(index - 1);
      }

      return result;
    }

    /// <summary>
    /// Gets the first element of jobs filtered by <paramref name="predicate"/>, or <c>null</c>.
    /// </summary>
    public Job FirstOrDefault(Func<Job, bool> predicate)
    {
      lock (syncObject)
      {
        return jobs.FirstOrDefault(predicate);
      }
    }

    /// <summary>
    /// Gets the last element of jobs filtered by <paramref name="predicate"/>, or <c>null</c>.
    /// </summary>
    public Job LastOrDefault(Func<Job, bool> predicate)
    {
      lock (syncObject)
      {
        return jobs.LastOrDefault(predicate);
      }
    }

    /// <summary>
    /// Gets a job from the list.
    /// </summary>
    /// <param name="index">Index of the job.</param>
    /// <returns>The requested job or null when index does not exist.</returns>
    public Job GetJob(int index)
    {
      lock (syncObject)
      {
        Job job = null;
        // Out-of-range indices return null instead of throwing, unlike ElementAt.
        if (index >= 0 && index < jobs.Count)
          job = jobs[index];

        return job;
      }
    }

    /// <summary>
    /// Returns the last sample item from list.
    /// </summary>
    /// <returns>The requested job or a fresh instance with 0, if no jobs are stored.</returns>
    public Job GetLast()
    {
      lock (syncObject)
      {
        // The fresh Job is not added to the list.
        if (jobs.Count == 0)
          return new Job();

        return jobs[jobs.Count - 1];
      }
    }

    /// <summary>
    /// Returns the job at the given index.
    /// </summary>
    /// <param name="index">Index of the job.</param>
    /// <returns>The job at the given index.</returns>
    public Job ElementAt(int index)
    {
      lock (syncObject)
      {
        return jobs.ElementAt(index);
      }
    }

    /// <summary>
    /// Checks if object exists in this instance.
    /// </summary>
    /// <param name="match">The value to look for.</param>
    /// <returns><see langword="true"/>, if job found. <see langword="false"/> otherwise.</returns>
    public bool Exists(Predicate<Job> match)
    {
      lock (syncObject)
      {
        return jobs.Exists(match);
      }
    }

    /// <summary>
    /// Gets the amount of jobs.
    /// </summary>
    public int Count
    {
      get
      {
        lock (syncObject)
        {
          return jobs.Count;
        }
      }
    }

    /// <summary>
    /// Returns the number of elements in this instance that satisfy a condition.
    /// </summary>
    /// <param name="predicate">A function to test each element for a condition.</param>
    /// <returns>The number of elements that satisfying the predicate.</returns>
    public int Match(Func<Job, bool> predicate)
    {
      lock (syncObject)
      {
        return jobs.Count(predicate);
      }
    }

    /// <summary>
    /// Returns the elements of this instance as a new list.
    /// </summary>
    /// <returns>A list containing all elements.</returns>
    public IList<Job> ToList()
    {
      lock (syncObject)
      {
        // Returns a copy, so later list changes are not reflected in it.
        return jobs.ToList();
      }
    }

    /// <summary>
    /// This method gathers the timing information of all actionblocks and gives back a complex list for easy access.
    /// </summary>
    private void UpdateActionBlocks(Job job, CollectionChangeAction action)
    {
      switch (action)
      {
        case CollectionChangeAction.Add:
          // Copies the blocks the job holds at this moment. Blocks added to the job later are not
          // picked up.
          scheduledActionBlocks.AddRange(job.ActionBlocks);
          break;

        case CollectionChangeAction.Remove:
          scheduledActionBlocks.RemoveAll(ab => ab.AssociatedJob.Id == job.Id);
          break;

        case CollectionChangeAction.Refresh:
          scheduledActionBlocks.Clear();
          foreach (var listedJob in jobs)
            scheduledActionBlocks.AddRange(listedJob.ActionBlocks);

          break;
      }

      // Any change invalidates the sort order, so the next read of ActionBlocks sorts again.
      scheduledActionBlocksSorted = false;
    }

    /// <summary>
    /// Sorts the scheduled action blocks if not already sorted.
    /// </summary>
    /// <param name="comparison">The comparison to use while sorting.</param>
    private void SortScheduledActionBlocks(Comparison<ActionBlock> comparison)
    {
      if (scheduledActionBlocksSorted)
        return;

      scheduledActionBlocks.Sort(comparison);
      scheduledActionBlocksSorted = true;
    }

    /// <summary>
    /// Returns true, if the two given jobs are sequential.
    /// </summary>
    /// <param name="first">The first job</param>
    /// <param name="second">The second job</param>
    /// <returns><see langword="true"/>, if sequential, <see langword="false"/> otherwise.</returns>
    public static bool AreSequential(Job first, Job second)
    {
      // Touching counts as sequential: a second job starting exactly at the first job's end
      // returns true.
      return second.StartTime >= first.EndTime;
    }

    /// <summary>
    /// Returns true, if the two given jobs are overlapped.
    /// </summary>
    /// <param name="first">The first job</param>
    /// <param name="second">The second job</param>
    /// <returns><see langword="true"/>, if overlapped, <see langword="false"/> otherwise.</returns>
    public static bool AreOverlapped(Job first, Job second)
    {
      // True when the second job's first robot block starts at or after the first job's last robot
      // block ends, but before the first job ends. Example: the first job's robot work ends at 50
      // and the job ends at 90. A second robot start at 60 is true; at 90 it is false. Either job
      // without robot blocks gives false.
      var firstLastRobotOne = first.ActionBlocks.LastOrDefault(ab => ab.AssignedResource.ResourceType == ResourceType.Robot);
      if (firstLastRobotOne == null)
        return false;

      var secondFirstRobotOne = second.ActionBlocks.FirstOrDefault(ab => ab.AssignedResource.ResourceType == ResourceType.Robot);
      if (secondFirstRobotOne == null)
        return false;

      var secondRobotStartTime = secondFirstRobotOne.AssociatedJob.StartTime + secondFirstRobotOne.StartTime;
      var firstRobotEndTime = firstLastRobotOne.AssociatedJob.StartTime + firstLastRobotOne.EndTime;

      return secondRobotStartTime >= firstRobotEndTime && secondRobotStartTime < first.EndTime;
    }

    /// <summary>
    /// Returns true, if the second given job is nested within the first one.
    /// </summary>
    /// <param name="first">The first job</param>
    /// <param name="second">The second job</param>
    /// <returns><see langword="true"/>, if the second given job is nested within the first one.</returns>
    public static bool AreNested(Job first, Job second)
    {
      var firstRobotOnes = first.ActionBlocks.Where(ab => ab.AssignedResource.ResourceType == ResourceType.Robot);
      // The first job needs at least two robot blocks. The second job's first robot block must fit
      // between the end of the first job's first robot block and the start of its last one.
      // Example: robot blocks 0–10 and 80–90 nest a block at 20–40.
      if (firstRobotOnes.Count() < 2)
        return false;
    
      var firstRobotOne = firstRobotOnes.First();
      if (firstRobotOne == null)
        return false;

      var lastRobotOne = firstRobotOnes.Last();

      var secondRobotOne = second.ActionBlocks.FirstOrDefault(ab => ab.AssignedResource.ResourceType == ResourceType.Robot);
      if (secondRobotOne == null)
        return false;

      var nestedStartTime = secondRobotOne.AssociatedJob.StartTime + secondRobotOne.StartTime;
      var nestedEndTime = secondRobotOne.AssociatedJob.StartTime + secondRobotOne.EndTime;
      var firstRobotEndTime = firstRobotOne.AssociatedJob.StartTime + firstRobotOne.EndTime;
      var lastRobotStartTime = lastRobotOne.AssociatedJob.StartTime + lastRobotOne.StartTime;

      return nestedStartTime >= firstRobotEndTime && nestedEndTime <= lastRobotStartTime;
    }

    /// <summary>
    /// Compares two job list items' start times.
    /// </summary>
    /// <returns>A signed number indicating the relative values of <paramref name="actionblock1"/> and <paramref name="actionblock2"/>.</returns>
    /// <param name="actionblock1">The first job list item.</param>
    /// <param name="actionblock2">The second job list item.</param>
    private static int CompareByStartTime(ActionBlock actionblock1, ActionBlock actionblock2)
    {
      // Compares absolute start times. A tie puts the block of the earlier-started job first.
      // Example: job start 10 plus block 20 and job start 25 plus block 5 both give 30, and the
      // first one sorts first.
      var comparison = (actionblock1.AssociatedJob.StartTime + actionblock1.StartTime).CompareTo(actionblock2.AssociatedJob.StartTime + actionblock2.StartTime);

      if (comparison == 0)
        return actionblock1.AssociatedJob.StartTime.CompareTo(actionblock2.AssociatedJob.StartTime);

      return comparison;
    }

    /// <summary>
    /// Calculate the time that has to be shifted for overlapping the next action block 'after' the given one.
    /// </summary>
    /// <returns>The calculated time.</returns>
    private int CalculateShift()
    {
      int shift = 0;

      if (jobs.Count > 0)
      {
        var lastJob = jobs[jobs.Count-1];
        var lastActionBlock = lastJob.GetLastActionBlock();
        // Absolute end of the last job's latest block. It is 0 for an empty list.
        shift = lastJob.StartTime + lastActionBlock.EndTime;
      }

      return shift;
    }

    /// <summary>
    /// Gets a collection of the resources applied for jobs.
    /// </summary>
    /// <returns>A new instance of List of Resources.</returns>
    private IEnumerable<Resource> GetAppliedResources()
    {
      var resources = new List<Resource>();

      foreach (var job in jobs)
      {
        foreach (var actionBlock in job.ActionBlocks)
        {
          // Each resource is listed once, using the resource's own equality.
          if (actionBlock.AssignedResource != null && !resources.Contains(actionBlock.AssignedResource))
            resources.Add(actionBlock.AssignedResource);
        }
      }
      
      return resources;
    }

    /// <summary>
    /// Fire notifications.
    /// </summary>
    private void NotifyJobListChanged()
    {
      if (JobListChanged != null)
        JobListChanged(this, EventArgs.Empty);
    }
  }
}
