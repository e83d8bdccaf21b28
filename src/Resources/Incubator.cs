/*
 * Models a resource with several positions that can be locked at the same time. Each successful
 * Lock call queues its action block. The resource reports itself as locked only once the queue
 * reaches PositionCount. UnLock drops the oldest queued block and recomputes that flag.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.SampleLibrary.TimingInformation;

namespace Telbezo.Palplus.SampleLibrary.Resources
{
	public class Incubator : Resource
	{
		protected Queue<ActionBlock> lockingActionBlocks = new Queue<ActionBlock>();

		public Incubator(string name, int positionCount)
			: base(name, ResourceType.OverlappingResource, positionCount)
		{
		}

		public override bool Lock(ActionBlock actionblock)
		{
			if (!this.isLocked && (this.lockingActionBlocks.Count < this.PositionCount))
			{
				this.lockingActionBlocks.Enqueue(actionblock);
				// With PositionCount 2, the first Lock leaves isLocked false and the second sets
				// it true. With PositionCount 0, Lock never succeeds, because the count check
				// above already fails.
				this.isLocked = this.lockingActionBlocks.Count >= this.PositionCount;
				return true;
			}

			return false;
		}

		public override void UnLock()
		{
			try
			{
				if (this.lockingActionBlocks.Count > 0)
				{
					this.lockingActionBlocks.Dequeue();
				}
			}
			catch (InvalidOperationException)
			{
				// Don't care
			}
			finally
			{
				this.isLocked = this.lockingActionBlocks.Count >= this.PositionCount;
			}
		}
	}
}
