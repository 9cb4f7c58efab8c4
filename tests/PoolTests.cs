/*
 * Exercises PoolManager on one prefab registered at Prefabs/Toas/Tahu, with a default buffer of
 * two copies per pool. AddPrefabToPool loads the prefab over later frames and calls back with the
 * pool name once the copies exist, so each test runs frames until the callback list fills.
 * GetObjectForType hands out a copy, PoolObject takes it back under the manager's transform, and
 * RemovePrefabFromPool or ClearPool destroys copies. PoolItem counts the OnPool and OnUnpool calls
 * the pool makes on each copy, and m_Errors gathers error and exception logs so each test can
 * check that nothing failed.
 */
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// The object pool on a hero prefab of Resources/Configs/RData (Prefabs/Toas/Tahu) registered as a prefab asset.
	public class PoolTests : TestScene
	{
		/// Counts the pool's calls on each copy.
		public class PoolItem : MonoBehaviour, IPoolObject
		{
			/// <summary>
			/// Incremented by OnPool each time the copy is handed back to the pool.
			/// </summary>
			public int m_Pooled;
			public int m_Unpooled;

			public void OnPool()
			{
				m_Pooled++;
			}

			public void OnUnpool()
			{
				m_Unpooled++;
			}
		}

		/// <summary>
		/// Static and shared by every test; the pool is then addressed by the RData's name, "Tahu".
		/// </summary>
		static readonly RData s_Tahu = new RData("Prefabs/Toas", "Tahu", typeof(GameObject));

		readonly List<string> m_Loaded = new List<string>();
		PoolManager m_Pool;

		public PoolTests()
		{
			Prefab<PoolItem>("Prefabs/Toas/Tahu");
			// The buffer of two applies when AddPrefabToPool gets no amount, as in the first test,
			// where two free copies appear.
			m_Pool = Build<PoolManager>("PoolManager", p => p.m_DefaultBufferAmount = 2);
		}

		List<string> m_Errors
		{
			get { return Logged(LogType.Error, LogType.Exception); }
		}

		/// <summary>
		/// Clears the callback list first so RunUntil waits for this load's callback only; a_Amount
		/// sets how many copies are created.
		/// </summary>
		void Fill(int a_Amount)
		{
			m_Loaded.Clear();
			m_Pool.AddPrefabToPool(s_Tahu, m_Loaded.Add, a_Amount);
			Assert.True(Engine.RunUntil(() => m_Loaded.Count == 1, 10));
		}

		[Fact]
		public void PoolManager_FillsHandsOutTakesBackAndFrees()
		{
			Assert.Same(m_Pool, PoolManager.Instance);
			m_Pool.AddPrefabToPool(s_Tahu, m_Loaded.Add);
			// The callback does not fire during the call; the load completes on a later frame.
			Assert.Empty(m_Loaded);
			Assert.True(Engine.RunUntil(() => m_Loaded.Count == 1, 10));
			Assert.Equal("Tahu", m_Loaded[0]);
			// The free count of 2 comes from m_DefaultBufferAmount, and both copies sit as
			// children of the manager.
			Assert.Equal(2, m_Pool.GetFreePoolObjectCount("Tahu"));
			Assert.Equal(0, m_Pool.GetUsePoolObjectCount("Tahu"));
			Assert.Equal(2, m_Pool.transform.childCount);

			GameObject lCopy = m_Pool.GetObjectForType("Tahu", new Vector3(1f, 2f, 3f), Quaternion.identity);
			Engine.Frame();
			Assert.Equal("Tahu", lCopy.name);
			Assert.True(lCopy.activeSelf);
			Assert.Null(lCopy.transform.parent);
			Assert.Equal(new Vector3(1f, 2f, 3f), lCopy.transform.position);
			Assert.Equal(new[] { lCopy }, m_Pool.GetUsePoolObject("Tahu"));
			Assert.Equal(1, m_Pool.GetFreePoolObjectCount("Tahu"));
			// Handing a copy out calls OnUnpool once, takes the copy off the manager's transform
			// and places it at the given position.
			Assert.Equal(1, lCopy.GetComponent<PoolItem>().m_Unpooled);

			m_Pool.PoolObject(lCopy);
			Engine.Frame();
			Assert.False(lCopy.activeSelf);
			Assert.Same(m_Pool.transform, lCopy.transform.parent);
			Assert.Equal(2, m_Pool.GetFreePoolObjectCount("Tahu"));
			Assert.Equal(0, m_Pool.GetUsePoolObjectCount("Tahu"));
			Assert.Equal(1, lCopy.GetComponent<PoolItem>().m_Pooled);

			m_Pool.RemovePrefabFromPool("Tahu");
			Engine.Frame();
			// -1 marks a pool name the manager no longer knows, and the copy handed back earlier
			// is destroyed with the pool.
			Assert.Equal(-1, m_Pool.GetFreePoolObjectCount("Tahu"));
			Assert.True(lCopy == null);
			Assert.Equal(0, m_Pool.transform.childCount);
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void GetObjectForType_GrowsWhenEmptyOrRecyclesTheOldestInOnlyPoolMode()
		{
			Fill(1);
			GameObject lFirst = m_Pool.GetObjectForType("Tahu");
			GameObject lSecond = m_Pool.GetObjectForType("Tahu");
			Assert.NotSame(lFirst, lSecond);
			Assert.Equal(2, m_Pool.GetUsePoolObjectCount("Tahu"));
			// With Fill(1) the second request finds no free copy, so the pool grows by one.
			Assert.Equal(0, m_Pool.GetFreePoolObjectCount("Tahu"));

			// Passing true recycles the oldest copy in use instead of growing: lFirst comes back,
			// moves to the end of the in-use list and is unpooled a second time.
			GameObject lRecycled = m_Pool.GetObjectForType("Tahu", true);
			Assert.Same(lFirst, lRecycled);
			Assert.Equal(new[] { lSecond, lFirst }, m_Pool.GetUsePoolObject("Tahu"));
			Assert.Equal(2, lFirst.GetComponent<PoolItem>().m_Unpooled);
			Assert.Equal(0, m_Pool.GetFreePoolObjectCount("Tahu"));
		}

		[Fact]
		public void GetObjectForType_PlacesLocallyUnderAParentAndKeepsTheScaleForZero()
		{
			Fill(2);
			Transform lParent = new GameObject("Parent").transform;
			lParent.position = new Vector3(10f, 0f, 0f);
			GameObject lCopy = m_Pool.GetObjectForType("Tahu", lParent);
			Assert.Same(lParent, lCopy.transform.parent);
			// With a parent and no position, the copy sits at the parent's local origin with scale
			// one.
			Assert.Equal(Vector3.zero, lCopy.transform.localPosition);
			Assert.Equal(Vector3.one, lCopy.transform.localScale);

			GameObject lOther = m_Pool.GetObjectForType("Tahu", new Vector3(0f, 5f, 0f), new Vector3(3f, 3f, 3f), Quaternion.identity, lParent, false, false);
			Assert.False(lOther.activeSelf);
			// The position is taken as local to the parent: parent at x 10 plus (0, 5, 0) gives
			// (10, 5, 0). With these flags the copy stays inactive.
			Assert.Equal(new Vector3(10f, 5f, 0f), lOther.transform.position);
			Assert.Equal(new Vector3(3f, 3f, 3f), lOther.transform.localScale);

			m_Pool.PoolObject(lOther);
			lOther = m_Pool.GetObjectForType("Tahu", Vector3.zero, Quaternion.identity);
			// The short form sets no scale, so the copy keeps the (3, 3, 3) it had before it was
			// pooled.
			Assert.Equal(new Vector3(3f, 3f, 3f), lOther.transform.localScale);
		}

		[Fact]
		public void AddPrefabToPool_CountsRequestsAndRemoveFreesOnTheLast()
		{
			m_Pool.AddPrefabToPool(s_Tahu, m_Loaded.Add, 1);
			// Two requests for a pool that is still loading: both callbacks fire when it ends.
			m_Pool.AddPrefabToPool(s_Tahu, m_Loaded.Add, 5);
			Assert.True(Engine.RunUntil(() => m_Loaded.Count == 2, 10));
			// Once the pool is loaded, a further request calls back at once, with no frame in
			// between.
			m_Pool.AddPrefabToPool(s_Tahu, m_Loaded.Add);
			Assert.Equal(3, m_Loaded.Count);
			// Only the first request's amount of 1 took effect; the later 5 adds no copies.
			Assert.Equal(1, m_Pool.GetFreePoolObjectCount("Tahu"));

			GameObject lCopy = m_Pool.GetObjectForType("Tahu");
			// Three requests need three removals. After two, the pool still exists with its copy
			// in use; the third removes the entry, and with false the copy in use survives.
			m_Pool.RemovePrefabFromPool("Tahu");
			m_Pool.RemovePrefabFromPool("Tahu", false);
			Engine.Frame();
			Assert.Equal(1, m_Pool.GetUsePoolObjectCount("Tahu"));
			m_Pool.RemovePrefabFromPool("Tahu", false);
			Engine.Frame();
			Assert.Equal(-1, m_Pool.GetUsePoolObjectCount("Tahu"));
			Assert.True(lCopy != null);

			Fill(1);
			lCopy = m_Pool.GetObjectForType("Tahu");
			// Passing true also destroys copies that are still handed out.
			m_Pool.RemovePrefabFromPool("Tahu", true);
			Engine.Frame();
			Assert.True(lCopy == null);

			// Removed before its load ends: the load finds no entry and tells no one.
			m_Loaded.Clear();
			m_Pool.AddPrefabToPool(s_Tahu, m_Loaded.Add);
			m_Pool.RemovePrefabFromPool("Tahu");
			Engine.Frames(5);
			Assert.Empty(m_Loaded);
			Assert.Equal(-1, m_Pool.GetFreePoolObjectCount("Tahu"));
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void ClearPool_FreesEveryPoolAndAnUnknownNameLogsAndGivesNull()
		{
			Fill(2);
			GameObject lCopy = m_Pool.GetObjectForType("Tahu");
			// ClearPool destroys handed-out copies as well as free ones, logs no error and leaves
			// the manager with no children.
			m_Pool.ClearPool();
			Engine.Frame();
			Assert.True(lCopy == null);
			Assert.Equal(0, m_Pool.transform.childCount);
			Assert.Empty(m_Errors);

			Assert.Null(m_Pool.GetObjectForType("Tahu"));
			// An unknown name logs this exact error and returns null, while the in-use queries
			// just give -1 and null without logging.
			Assert.Equal(new[] { "the Object : Tahu doesn't exist!" }, m_Errors);
			Assert.Equal(-1, m_Pool.GetUsePoolObjectCount("Tahu"));
			Assert.Null(m_Pool.GetUsePoolObject("Tahu"));
		}
	}
}
