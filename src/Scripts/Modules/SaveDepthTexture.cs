/*
 * Holds an empty SaveDepthTexture component and a test component that, on Awake, loads a level's
 * save file and moves itself to the saved position.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace AlriVex
{
	public class SaveDepthTexture : MonoBehaviour 
	{
		void Start()
		{
		}
	}

	public class WorldObjectTest : MonoBehaviour
	{
		public string level;
		[SaveField(0, "TP")]
		public Property<Vector3> position;

		void Awake ()
		{
			List<System.Type> toSave = new List<System.Type>
			{
				typeof(WorldObjectTest)
			};

			List<EntityType> makeStrong = new List<EntityType>
			{
				EntityType.Crate
			};

			SaveSystem ss = new SaveSystem(toSave, makeStrong);

			string path = SaveSystem.Path + level + ".save";

			ss.Load_Immediate(path, new SaveSystem.CreateObject(CreateIt));

			// The loaded value is scaled by 100, so a saved (1, 0, 2) places the object at (100,
			// 0, 200).
			this.transform.position = position.Value * 100.0f;
		}

		public object CreateIt(EntityInfo info)
		{
			if (info.type == EntityType.Crate)
			{
				return this;
			}
			return null;
		}
	}
}
