// Stand-in for Rewired (Guavaman Enterprises): its Unity UI input module. Not Rewired's code.
// Sends move and submit to the EventSystem's selection when player 0 presses the UI actions.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : MonoBehaviour
    {
        private void Update()
        {
            EventSystem events = GetComponent<EventSystem>();
            GameObject selected = events ? events.currentSelectedGameObject : null;
            if (!selected)
                return;
            Player player = ReInput.players.GetPlayer(0);
            AxisEventData move = new AxisEventData(events) { moveDir = MoveDirection.None };
            if (player.GetButtonDown("UIHorizontal")) move.moveDir = MoveDirection.Right;
            else if (player.GetNegativeButtonDown("UIHorizontal")) move.moveDir = MoveDirection.Left;
            else if (player.GetButtonDown("UIVertical")) move.moveDir = MoveDirection.Up;
            else if (player.GetNegativeButtonDown("UIVertical")) move.moveDir = MoveDirection.Down;
            if (move.moveDir != MoveDirection.None)
                EventSystem.Send<IMoveHandler>(selected, h => h.OnMove(move));
            if (player.GetButtonDown("UISubmit"))
                EventSystem.Send<ISubmitHandler>(selected, h => h.OnSubmit(new BaseEventData(events)));
        }
    }
}
