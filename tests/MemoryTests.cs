/*
 * Checks what MemoryMonitor reports about live Runner objects and about loaded RData, using scene
 * objects built through the TestScene helpers. Snapshot limits every memory snapshot to the Runner
 * type, so ClassDetails[0] is always that type's entry. The flags choose which parts get filled
 * in: instances, memory per instance, and heap sizes. InitType decides whether the counts are
 * taken at the call or at first read. The RData test loads one prefab twice and checks the
 * reference count and the report text, then disposes twice in finally so later tests see no
 * leftover references.
 */
using System;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MemoryTests : TestScene
	{
		/// <summary>
		/// The type list has one element, so the snapshot holds exactly one ClassDetails entry.
		/// a_Init defaults to Eager, so the counts are frozen at this call.
		/// </summary>
		static MemorySnapshot Snapshot(SnapshotFlags a_Flags, InitType a_Init = InitType.Eager)
		{
			return MemoryMonitor.GetMemorySnapshot(new List<Type> { typeof(Runner) }, a_Flags, a_Init);
		}

		[Fact]
		public void MemorySnapshot_CountsLiveObjectsWithNamesIdsSizesAndTotals()
		{
			Runner lFirst = Build<Runner>("First");
			Runner lSecond = Build<Runner>("Second");
			MemorySnapshot lSnapshot = Snapshot(SnapshotFlags.FullyDetailed);
			ClassDetails lDetails = lSnapshot.ClassDetails[0];
			Assert.Equal(2, lDetails.Count);
			// Instances come back in build order here, First before Second.
			Assert.Equal(new[] { "First", "Second" }, new[] { lDetails.Instances[0].Name, lDetails.Instances[1].Name });
			Assert.Equal(lSecond.GetInstanceID(), lDetails.Instances[1].InstanceId);
			Assert.True(lDetails.Instances[0].Memory > 0);
			// Class memory is the sum of its instances' memory: instances of sizes a and b give a
			// + b.
			Assert.Equal(lDetails.Instances[0].Memory + lDetails.Instances[1].Memory, lDetails.Memory);
			Assert.True(lSnapshot.MonoUsedSize > 0 && lSnapshot.MonoHeapSize > 0);
			Assert.True(lSnapshot.TotalAllocatedMemory > 0 && lSnapshot.TotalReservedMemory > 0);
			string lReport = lSnapshot.ToString();
			Assert.StartsWith("MEMORY SNAPSHOT (FullyDetailed)", lReport);
			Assert.Contains("Game.Tests.Runner: 2 instance(s)", lReport);
			// Instance lines are indented four spaces and show the id as eight uppercase hex
			// digits after "0x".
			Assert.Contains("    Game.Tests.Runner: First, 0x" + lFirst.GetInstanceID().ToString("X8"), lReport);
		}

		[Fact]
		public void MemorySnapshot_LazyCapturesAtFirstUseAndFlagsChooseTheDetails()
		{
			Build<Runner>("First");
			// lEager is taken before Second is built, so it counts 1. The lazy snapshots count
			// only when ClassDetails is first read, after Second exists, so they count 2.
			MemorySnapshot lEager = Snapshot(SnapshotFlags.ShowInstances);
			MemorySnapshot lLazy = Snapshot(SnapshotFlags.None, InitType.Lazy);
			MemorySnapshot lMemoryOnly = Snapshot(SnapshotFlags.ShowInstancesMemory, InitType.Lazy);
			Build<Runner>("Second");
			Assert.True(lEager.Initialized);
			Assert.False(lLazy.Initialized);
			Assert.Equal(1, lEager.ClassDetails[0].Count);
			// Reading ClassDetails is what initializes a lazy snapshot, as the Initialized check
			// after it shows.
			Assert.Equal(2, lLazy.ClassDetails[0].Count);
			Assert.True(lLazy.Initialized);

			// ShowInstances alone lists the instances but leaves class memory, instance memory and
			// heap sizes null.
			Assert.Null(lEager.ClassDetails[0].Memory);
			Assert.Null(lEager.ClassDetails[0].Instances[0].Memory);
			Assert.Null(lEager.MonoUsedSize);
			Assert.Null(lLazy.ClassDetails[0].Instances);
			// ShowInstancesMemory without ShowInstances gives neither an instance list nor a class
			// memory total.
			Assert.Null(lMemoryOnly.ClassDetails[0].Instances);
			Assert.Null(lMemoryOnly.ClassDetails[0].Memory);
			Assert.Equal("MEMORY SNAPSHOT (None)\n  Game.Tests.Runner: 2 instance(s)\n", lLazy.ToString().Replace("\r", ""));
		}

		[Fact]
		public void RDataSnapshot_ListsTheLoadedRDataWithTheirReferences()
		{
			Resources.NewPrefab("Screens/PopUp");
			RData lData = new RData("Screens", "PopUp", typeof(GameObject));
			RDataSnapshot lBefore = MemoryMonitor.GetRDataSnapshot(SnapshotFlags.FullyDetailed);
			// This lazy snapshot is taken before the loads but first read after them, so its
			// reference total matches the eager one taken later.
			RDataSnapshot lLazy = MemoryMonitor.GetRDataSnapshot(SnapshotFlags.FullyDetailed, InitType.Lazy);
			lData.Load();
			// Loading the same RData twice adds two references: the entry's count is 2 and the
			// total rises by 2.
			lData.Load();
			try
			{
				Assert.True(Engine.RunUntil(() => lData.IsLoaded, 10));
				RDataSnapshot lSnapshot = MemoryMonitor.GetRDataSnapshot(SnapshotFlags.FullyDetailed);
				RDataDetails lDetails = new List<RDataDetails>(lSnapshot.RDataDetails).Find(d => d.GUID == lData.GUID);
				Assert.Equal("PopUp", lDetails.Name);
				Assert.Equal("Screens", lDetails.Path);
				Assert.Equal(2, lDetails.Count);
				Assert.True(lDetails.Loaded && lDetails.Memory > 0);
				Assert.Equal(lBefore.RefCountTotal + 2, lSnapshot.RefCountTotal);
				Assert.Equal(lSnapshot.RefCountTotal, lLazy.RefCountTotal);
				Assert.True(lSnapshot.TotalRDataMemory >= lDetails.Memory);
				Assert.Contains("  Total References on RDatas: " + lSnapshot.RefCountTotal, lSnapshot.ToString());
				Assert.Contains("    UnityEngine.GameObject: PopUp [Screens], r:2, ", lSnapshot.ToString());
			}
			finally
			{
				// Two Dispose calls release the two references taken by the two Load calls.
				lData.Dispose();
				lData.Dispose();
			}
		}
	}
}
