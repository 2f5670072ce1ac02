using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class PlayerSkinChange : MonoBehaviour
    {
		public List<Player_SkinType> leftSide;   
        public List<Player_SkinType> rightSide;

        [ReadOnly]
        public bool inTrigger;
        //The skin that is currently in use
        Player_SkinType playerSkinInUse;
        // Update is called once per frame
        public void Update()
        {
            //If someone is in the trigger
            if (inTrigger)
            {
                playerSkinInUse = PlayerMotorBest.SkinType();

                if (CameraFollow.GetTargetPosition().x < this.transform.position.x) //If the target is on the left
                {
                    if (leftSide.IndexOf(playerSkinInUse) == -1) //If we couldnt find the skin on the left side, then the skin we need to switch to is the opposite skin on the right side
                    {
                        PlayerMotorBest.SetPlayerSkin(leftSide[rightSide.IndexOf(playerSkinInUse)], false);
                    }
                }
                else //If the target is on the right
                {
                    if (rightSide.IndexOf(playerSkinInUse) == -1) //If we couldnt find the skin on the right side, then the skin we need to switch to is the opposite skin on the left side
                    {
                        PlayerMotorBest.SetPlayerSkin(rightSide[leftSide.IndexOf(playerSkinInUse)], false);
                    }
                }
                
            }
        }

        //If the camera enters this trigger
        private void OnTriggerEnter(Collider other)
        {
            if (other.tag == "MainCamera")
            {
                inTrigger = true;
            }
        }

        //If the camera leaves this trigger
        private void OnTriggerExit(Collider other)
        {
            if (other.tag == "MainCamera")
            {
                inTrigger = false;
            }
        }
    }
}
