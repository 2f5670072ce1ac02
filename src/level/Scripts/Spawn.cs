/*
 * The level's spawn prop. Its own placement gives the default spawn point. When a save is written
 * while its level is current, it also records the player's position relative to the current sign
 * group, that group's GUID and the player's velocity. A signGUID of "-1" means nothing was
 * recorded, and ToSpawn_* then fall back to the prop's own group and position.
 */
using UnityEngine;


namespace AlriVex
{
    public class Spawn : Prop
    {
        [SaveField(10, "VEL")] public Property<Vector2> playerVelocity;
        [SaveField(11, "PP")] public Property<Vector2> playerPosition;
        [SaveField(12, "PS")] public Property<string> signGUID;
        public SpriteRenderer spawnIcon;


        /// <summary>
        /// Mid-game saving is allowed only for the spawn of the level that is current.
        /// </summary>
        public override bool CanSaveMidGame()
        {
            return levelImproved.IsCurrent;
        }


        public override void Init()
        {
            playerVelocity = new Property<Vector2>(Vector2.zero);
            playerPosition = new Property<Vector2>(Vector2.zero);
            signGUID = new Property<string>("-1");
        }


        public override void PrepSave()
        {
            if (SaveSystem.writingToSaveFile && levelImproved.IsCurrent)
            {
                // The position is stored local to the group. ToSpawn_Position converts it back
                // with that group's TransformPoint.
                SignGroup signGroup = LevelImproved.currentSignGroup;
                playerPosition.Value =
                    signGroup.transform.InverseTransformPoint(PlayerMotorBest.GetPosition());
                signGUID.Value = signGroup.info.guid;
                playerVelocity.Value = PlayerMotorBest.instance.velocity;
            }
            else
            {
                // Base PrepSave runs only in this branch. A mid-game save leaves positionDefault
                // as it was.
                base.PrepSave();
            }
        }


        public override void EntityStart()
        {
            base.EntityStart();
            spawnIcon.enabled = levelImproved.spawnIconEnabled;
            // Missing properties are replaced so that ToSpawn_* can read them.
            if (playerPosition == null)
                playerPosition = new Property<Vector2>(Vector2.zero);
            if (signGUID == null)
                signGUID = new Property<string>("-1");
        }


        /// <summary>
        /// Used by Prop.ChangeLevel as the default group and position for props moved into this
        /// level.
        /// </summary>
        public string SpawnPoint_SignGUID => info.parent.Value;
        public Vector3 SpawnPoint_Position => positionDefault.Value; 
        

        public string ToSpawn_SignGUID
        {
            get
            {
                // "-1" is the sentinel for "no recorded player position".
                if (signGUID.Value != "-1")
                {
                    return signGUID.Value;
                }

                return info.parent.Value;
            }
        }


        public Vector3 ToSpawn_Position
        {
            get
            {
                if (signGUID.Value != "-1")
                {
                    SignGroup signGroup = levelImproved.GetSignGroup(signGUID.Value);
                    return signGroup.transform.TransformPoint(playerPosition.Value);
                }
                else
                {
                    // The stored default is a local offset, so it is converted through the
                    // parent's transform.
                    return transform.parent.TransformPoint(positionDefault.Value);
                }
            }
        }


        public override void ResetProp()
        {
            // Clears the recorded position and the group GUID. Velocity is left as it is.
            playerPosition.Value = Vector3.zero;
            signGUID.Value = "-1";
        }


        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            ResetProp();
        }
    }
}
