/*
 * Shared entity types: an abstract MonoBehaviour contract for simple entities with completion
 * state and start hooks; the serialized identity record (type, guid, parent guid) that saved
 * entities carry; and a save-file header entity. SavefileInfo implements IEntity only so it can be
 * written to the save. Every lifecycle member throws NotSupportedException, and PrepSave stamps
 * its info with the SavefileInfo type and the current SaveSystem.version.
 */
using System;
using UnityEngine;

namespace AlriVex
{
	public abstract class IEntitySimple : MonoBehaviour
	{
		public abstract bool Completed { get; }

		public abstract void SetCompleted(bool value, bool autosave);

		public abstract GameObject ThisObject { get; }

		public abstract string Name { get; }

		public abstract bool CompletedFromSave { get; }

		public abstract void EntityStart();

		public abstract void EntityAfterStart();
	}

	[Serializable]
	public class EntityInfo
	{
		[SaveField(0, "T")]
		public EntityType type = EntityType.notSpecified;
		/// <summary>
		/// guid and parent both start as "-1" until assigned.
		/// </summary>
		[SaveField(1, "G")]
		public string guid = "-1";
		[SaveField(2, "PA")]
		public Property<string> parent = new Property<string>("-1");
	}

	public class SavefileInfo : IEntity
	{
		[SaveField(0, "version")]
		public float version;
		private EntityInfo info;

		public int PrefabID
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public EntityInfo Info
		{
			get
			{
				return info;
			}
			set
			{
				info = value;
			}
		}

		public void EntityCreated(LevelImproved level)
		{
			throw new NotSupportedException();
		}

		public void EntityStart()
		{
			throw new NotSupportedException();
		}

		public void EntityAfterStart()
		{
			throw new NotSupportedException();
		}

		public bool CanSaveMidGame()
		{
			throw new NotSupportedException();
		}

		public void Init()
		{
			throw new NotSupportedException();
		}

		public void PrepSave()
		{
			info = new EntityInfo
			{
				type = EntityType.SavefileInfo
			};
			version = SaveSystem.version;
		}

		public void UpdateTransform()
		{
			throw new NotSupportedException();
		}
	}
}
