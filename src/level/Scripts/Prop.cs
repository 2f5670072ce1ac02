/*
 * Base for every placeable level entity. It stores a saved default position and rotation relative
 * to its parent sign group, which it finds through info.parent's GUID in LevelImproved. The usual
 * order is EntityCreated, which sets the level, then EntityStart, which places and parents the
 * transform, then EntityAfterStart, which lends the connection point to the group. PrepSave writes
 * the current transform back before saving. DestroyProp returns the lent props and then runs the
 * subclass OnDestroyProp. Most behaviour hooks are empty virtuals for subclasses.
 */
using System;
using UnityEngine;

namespace AlriVex
{
    public abstract class Prop : MonoBehaviour, ILevelEntity, IEntity
    {
        [Header("Prop")] public int prefabID;
        [NonSerialized] public EntityInfo info;

        /// <summary>
        /// Usually an offset from the parent sign group's position rather than a world position.
        /// See UpdateTransform and PrepSave.
        /// </summary>
        [SaveField(1, "TP")] public Property<Vector3> positionDefault;
        [SaveField(2, "TR")] public Property<Vector3> rotationDefault;

        public int signGroupID;
        public subGroupID subGroup;

        public LevelImproved levelImproved;
        /// <summary>
        /// Set through Activate. Subclasses use it to gate collision reactions and simulation
        /// steps.
        /// </summary>
        protected bool isActivated;
        public Transform connectionPoint;
        protected float dirtyTime;

        public SpriteRenderer[] spriteHideDuringPlay = new SpriteRenderer[0];
        public SpriteRenderer[] spriteUnhideDuringPuzzle = new SpriteRenderer[0];

        public SpriteRenderer[] spriteRenderers = new SpriteRenderer[0];


        #region ILevelEntity Members
        
        public int PrefabID { get => prefabID; set => prefabID = value; }
        public EntityInfo Info { get => info; set => info = value; }

        /// <summary>
        /// False by default. Spawn overrides this to allow saving only in the current level.
        /// </summary>
        public virtual bool CanSaveMidGame() { return false; }

        public virtual void Init() { }

        public virtual bool CanRotate()
        {
            return false;
        }


        public int SignGroupID => signGroupID;

        public string GetLevelName()
        {
            return levelImproved.name;
        }

        public virtual float DirtyTime
        {
            get => dirtyTime;
            set => dirtyTime = value;
        }

        public virtual Transform ConnectionPoint()
        {
            // Falls back to the prop's own transform when no connection point is assigned. The int
            // overload behaves the same here.
            return connectionPoint ? connectionPoint : transform;
        }
        public virtual Transform ConnectionPoint(int value)
        {
            return connectionPoint ? connectionPoint : transform;
        }


        public void ChangeSignGroup(string parentGuid)
        {
            // The prop is removed from its old group before info.parent is overwritten, because
            // the group lookup is keyed on the current parent value.
            levelImproved.GetSignGroup(info.parent.Value).RemoveProp(this);
            info.parent.Value = parentGuid;
            levelImproved.GetSignGroup(info.parent.Value).AddProp(this);
            transform.parent = levelImproved.GetSignGroup(info.parent.Value).transform;
        }
        
        
        public void ChangeLevel(LevelImproved level, string parentGuid)
        {
            levelImproved.RemoveFromGroups(this);
            levelImproved = level;
            // The spawn's sign GUID is stored and made the default, then the current parent is
            // overwritten with parentGuid. A later ResetToDefaultPosition therefore moves the prop
            // back to the spawn's group.
            info.parent.Value = levelImproved.spawn.SpawnPoint_SignGUID;
            info.parent.MakeDefaultValue();
            info.parent.Value = parentGuid;
            SetDefaultPosition(levelImproved.spawn.SpawnPoint_Position);
            SignGroup signGroup = level.GetSignGroup(parentGuid);
            // If no group matches parentGuid, the prop is parented directly under the level.
            if (signGroup)
            {
                transform.parent = signGroup.transform;
            }
            else
            {
                transform.parent = levelImproved.transform;
            }
            level.AddToGroups(this);
        }


        public virtual void SetSignGroupID(int signGroupID)
        {
            this.signGroupID = signGroupID;
        }


        public virtual void Initialize()
        {
            Init();
        }


        public virtual void Activate(bool activate)
        {
            isActivated = activate;
        }


        public virtual void HideGraphic(bool hide)
        {
            for (int i = 0; i < spriteHideDuringPlay.Length; i++)
                spriteHideDuringPlay[i].enabled = !hide;
        }


        public virtual void HidePuzzleGraphics(bool hide)
        {
            for (int i = 0; i < spriteUnhideDuringPuzzle.Length; i++)
                spriteUnhideDuringPuzzle[i].enabled = !hide;
        }


        /// <summary>
        /// -1 is the "no value" result. Trigger stores it per link and then calls the one-argument
        /// Function instead of passing a value.
        /// </summary>
        public virtual int InitLinkValues()
        {
            return -1;
        }


        public virtual void PrepSave()
        {
            // Writing to the save file stores the local position. Otherwise it stores the world
            // position minus the group Origin, which UpdateTransform adds back on load.
            if (SaveSystem.writingToSaveFile)
            {
                positionDefault.Value = gameObject.transform.localPosition;
                rotationDefault.Value = gameObject.transform.eulerAngles;
            }
            else
            {
                positionDefault.Value = gameObject.transform.position -
                                        levelImproved.GetSignGroup(info.parent.Value).Origin;
                rotationDefault.Value = gameObject.transform.eulerAngles;
            }
        }


        public void EntityCreated(LevelImproved level)
        {
            levelImproved = level;
        }


        public virtual void EntityStart()
        {
            UpdateTransform();
        }


        public virtual void EntityAfterStart()
        {
            if (connectionPoint)
            {
                SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
                signGroup.Use3DProp(connectionPoint.transform);
            }
        }


        public void UpdateTransform()
        {
            SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
            // Without a sign group, the default is used as a world position under the level. With
            // one, it is offset by the group: a group at (10,0,0) and a default of (2,1,0) place
            // the prop at (12,1,0).
            if (!signGroup)
            {
                gameObject.transform.SetPositionAndRotation(positionDefault.Value,
                    Quaternion.Euler(rotationDefault.Value));
                gameObject.transform.SetParent(levelImproved.transform);
            }
            else
            {
                gameObject.transform.SetPositionAndRotation(positionDefault.Value + signGroup.transform.position,
                    Quaternion.Euler(rotationDefault.Value));
                gameObject.transform.SetParent(signGroup.transform);
            }
        }


        public virtual void ResetProp()
        {
        }


        public virtual void OnAfterResetProp() { }


        public virtual void SetDefaultPosition(Vector3 position)
        {
            positionDefault.Value = position;
            positionDefault.MakeDefaultValue();
        }


        public virtual void ResetToDefaultPosition()
        {
            // The default parent group is restored first, so the local position below is applied
            // inside the right group.
            if (info.parent.IsDifferent)
            {
                ChangeSignGroup(info.parent.DefaultValue);
            }

            positionDefault.ResetValue();
            transform.localPosition = positionDefault.Value;
        }


        public virtual void Function(Prop callerPropID)
        {
            
        }


        public virtual void Function(Prop callerPropID, int value)
        {

        }
        
        
        /// <summary>
        /// The bool, and the int in the overload below, are dropped. Both forward to the
        /// one-argument Function.
        /// </summary>
        public virtual void FunctionSet(Prop callerEntity, bool value)
        {
            Function(callerEntity);
        }
        
        
        public virtual void FunctionSet(Prop callerEntity, bool state, int value)
        {
            Function(callerEntity);
        }
        
        
        public virtual void PlayAnimSound()
        {

        }


        public void DestroyProp()
        {
            // The connection point lent in EntityAfterStart is returned before the subclass
            // cleanup runs.
            if (connectionPoint)
            {
                SignGroup signGroup = levelImproved.GetSignGroup(info.parent.Value);
                signGroup.TakeBack3DProp(connectionPoint.gameObject, transform);
            }

            OnDestroyProp();
        }

        public virtual void OnDestroyProp() { }


        #endregion
    }
}
