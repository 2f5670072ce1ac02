/*
 * Hands out props and player skins by type. A request first reuses an instance freed earlier, and
 * only clones a prefab from the shared ResourceReference when none is free. Freed instances are
 * deactivated and parked on a per-type stack under a root that survives scene loads. Taking one
 * pops the most recently freed instance, moves it back into the active scene and reactivates it.
 * Props and skins use separate dictionaries, so equal integer keys don't clash.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlriVex
{
	public static class Resource
	{
		public static bool usePool = true;		//take freed instances back out of the pool
		public static bool createPool = true;	//keep freed instances in the pool instead of destroying them

		static ResourceReference resourceRef;
		static Transform poolRoot;
		/// <summary>
		/// Keyed by (int)EntityType; every instance in these stacks is inactive and parented to the
		/// pool root.
		/// </summary>
		static Dictionary<int, Stack<Component>> freeProps = new Dictionary<int, Stack<Component>>();
		static Dictionary<int, Stack<Component>> freeSkins = new Dictionary<int, Stack<Component>>();

		public static ResourceReference GetResourceRef()
		{
			// Built lazily on the first request; every later call returns the same component.
			if (resourceRef == null)
			{
				//prefabs sit under an inactive root so they stay inert, like assets
				GameObject root = new GameObject("ResourcePrefabs");
				root.SetActive(false);
				Object.DontDestroyOnLoad(root);
				resourceRef = root.AddComponent<ResourceReference>();
				resourceRef.Build();
			}
			return resourceRef;
		}

		public static GameObject TakePropOptimized(EntityType type)
		{
			Component prop = Reuse(freeProps, (int)type);
			if (prop)
				return prop.gameObject;

			// The clone has no parent, so it comes out active in the active scene even though the
			// original sits under the inactive root.
			return Object.Instantiate(GetResourceRef().prefabs[(int)type]);
		}

		public static void FreePropOptim(Prop prop)
		{
			Keep(freeProps, (int)prop.info.type, prop);
		}

		public static void DestroyProp(GameObject prop)
		{
			Object.Destroy(prop);
		}

		public static void DestroyObject(GameObject obj)
		{
			Object.Destroy(obj);
		}

		public static Player_Skin TakePlayerSkin(Player_SkinType skinType)
		{
			// The cast holds because only FreePlayerSkin fills freeSkins, and it stores
			// Player_Skin components.
			Player_Skin skin = (Player_Skin)Reuse(freeSkins, (int)skinType);
			if (skin)
				return skin;

			skin = GetResourceRef().playerSkins[(int)skinType];
			// A skin type with no built prefab yields null instead of an exception.
			return skin ? Object.Instantiate(skin) : null;
		}

		public static void FreePlayerSkin(Player_Skin skin)
		{
			Keep(freeSkins, (int)skin.skinType, skin);
		}

		public static string[] GetPrefabList(subGroupID group)
		{
			GameObject[] prefabs = GetResourceRef().prefabs;
			List<string> names = new List<string>();

			for (int i = 0; i < prefabs.Length; i++)
			{
				Prop prop = prefabs[i] ? prefabs[i].GetComponent<Prop>() : null;
				// Empty slots and prefabs without a Prop are skipped; names come out in EntityType
				// order, one per matching index.
				if (prop && prop.subGroup == group)
					names.Add(((EntityType)i).ToString());
			}

			return names.ToArray();
		}

		static Component Reuse(Dictionary<int, Stack<Component>> pool, int key)
		{
			Stack<Component> free;
			if (!usePool || !pool.TryGetValue(key, out free) || free.Count == 0)
				return null;

			Component item = free.Pop();
			// MoveGameObjectToScene only accepts root objects, so the item is detached from the
			// pool root first.
			item.transform.SetParent(null, false);
			//back in the active scene, where a new instance would be
			SceneManager.MoveGameObjectToScene(item.gameObject, SceneManager.GetActiveScene());
			item.gameObject.SetActive(true);
			return item;
		}

		static void Keep(Dictionary<int, Stack<Component>> pool, int key, Component item)
		{
			if (!createPool)
			{
				Object.Destroy(item.gameObject);
				return;
			}

			Stack<Component> free;
			if (!pool.TryGetValue(key, out free))
				pool[key] = free = new Stack<Component>();

			//out of the level's hierarchy, so unloading the level doesn't destroy it
			item.gameObject.SetActive(false);
			item.transform.SetParent(PoolRoot(), false);
			free.Push(item);
		}

		static Transform PoolRoot()
		{
			if (poolRoot == null)
			{
				poolRoot = new GameObject("ResourcePool").transform;
				Object.DontDestroyOnLoad(poolRoot.gameObject);
			}
			return poolRoot;
		}
	}
}
