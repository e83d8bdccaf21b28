/*
 * Keeps machine object data by object id so repeated lookups need not go back to the data service.
 * Callers test Contains before GetMachineObject, which throws for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary
{
	public class MachineObjectDataCache
	{
		readonly IDictionary<Guid, IMachineObjectData> cache =
			new Dictionary<Guid, IMachineObjectData>();

		public bool Contains(Guid objectID)
		{
			return cache.ContainsKey(objectID);
		}

		public void Add(Guid objectID, IMachineObjectData machineObjectData)
		{
			if (machineObjectData == null)
			{
				throw new ArgumentNullException("machineObjectData");
			}

			// Adding the same instance again is ignored; a different instance under an existing
			// id, compared by reference, throws.
			if (!cache.ContainsKey(objectID))
			{
				cache.Add(objectID, machineObjectData);
				return;
			}

			if (machineObjectData != cache[objectID])
			{
				throw new InvalidOperationException("MachineObject with the same ObjectId already exists.");
			}
		}

		public IMachineObjectData GetMachineObject(Guid objectID)
		{
			if (!cache.ContainsKey(objectID))
			{
				throw new InvalidOperationException("No machineObjectData with given objectID found. Call Contains() first!");
			}

			return cache[objectID];
		}

		public IEnumerable<IMachineObjectData> GetMachineObjects(string objectName)
		{
			// The query is lazy over the live dictionary, so it reflects later changes and fails
			// if the cache changes while it is enumerated.
			return cache.Values.Where(mo => mo.Name == objectName);
		}

		public void Clear()
		{
			cache.Clear();
		}
	}
}
