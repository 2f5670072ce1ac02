/*
 * Holds references to a canvas group, two button objects and an event system, and has no behaviour
 * of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace AlriVex
{
    public class Button_Group : MonoBehaviour
    {
        public CanvasGroup group;
        public GameObject buttonA;
        public GameObject buttonB;
        public EventSystem eventSystem;
    }
}
