/*
 * Defines entity lifecycle interfaces, and level entities add a prefab ID, a mid-game save check,
 * a creation callback and transform updates.
 */
using UnityEngine;

namespace AlriVex
{
	public interface IEntity
	{
		EntityInfo Info { get; set; }

		void PrepSave();
		void EntityStart();
		void EntityAfterStart();
	}

	public interface ILevelEntity : IEntity
	{
		int PrefabID { get; set; }

		bool CanSaveMidGame();
		void EntityCreated(LevelImproved level);
		void UpdateTransform();
		void Init();
	}
}
