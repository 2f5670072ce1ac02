/*
 * On any sequence call, whatever its id and values, switches the player to the male skin.
 */
using UnityEngine;

namespace AlriVex
{
    public class LobbyTransitionSequence : WorldSequence
    {
        public override void Function(int id, params int[] values)
        {
            PlayerMotorBest.SetPlayerSkin(Player_SkinType.PlayerSkin_Male, true);
        }
    }
}
