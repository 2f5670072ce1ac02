/*
 * Moves through a vertical list of form rows on up and down moves, and highlights the current
 * row's image. Submitting on a row selects its element for editing. Submitting on row submitIndex,
 * when required has text, resets the index and starts SubmitFeedback. That coroutine resumes the
 * game and waits until the state leaves optionsMenu. It then creates a user report, waits until
 * creation ends, and submits it. EndEdit hands selection back here so move events reach this
 * object again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace AlriVex
{
	public class Button_InputField : MonoBehaviour, IMoveHandler, ISubmitHandler
    {
        public int submitIndex = 2;
        /// <summary>
        /// A value of -1 means no row is highlighted; OnMove keeps it within -1 to images.Count-1.
        /// </summary>
        int index = -1;

        public UserReportingScript reporting;
        public List<Image> images;
        public List<GameObject> elements;
        public Text required;
        public Options optionsMenu;
        public EventSystem eventSystem;

        public void OnSubmit(BaseEventData eventData)
        {
            if (index == submitIndex) {
                if (!string.IsNullOrEmpty(required.text)) {
                    index = -1;
                    eventSystem.SetSelectedGameObject(gameObject);
                    StartCoroutine(SubmitFeedback());
                }
            }
            else if (index >= 0 && index < images.Count) {
                eventSystem.SetSelectedGameObject(elements[index]);
            }
        }

        public void EndEdit()
        {
            eventSystem.SetSelectedGameObject(gameObject);
        }

        public IEnumerator SubmitFeedback()
        {
            Debug.Log("Submit");

            optionsMenu.Resume();

            // Polls once per frame.
            while(GameManager.GetGameState() == GameState.optionsMenu) {
                yield return null;
            }

            reporting.CreateUserReport();

            while (reporting.IsCreatingReport()) {
                yield return null;
            }

            reporting.SubmitUserReport();
        }

        public void OnMove(AxisEventData eventData)
        {
            if(eventData.moveDir == MoveDirection.Up) {
                // With 3 images, Up from 0 gives -1 and further Ups stay at -1, while Down from 2
                // stays at 2.
                index = Mathf.Clamp(index-1, -1, images.Count-1);
            }
            if (eventData.moveDir == MoveDirection.Down) {
                index = Mathf.Clamp(index + 1, -1, images.Count-1);
            }

            // Clears every highlight, then re-enables only the current row's.
            for (int i = 0; i < images.Count; i++) {
                images[i].enabled = false;
            }
            if (index >= 0 && index < images.Count) {
                images[index].enabled = true;
            }
        }
    }
}
