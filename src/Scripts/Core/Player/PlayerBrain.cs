/*
 * Stores the most recently awakened PlayerBrain in a private static field.
 */
using UnityEngine;

namespace AlriVex
{
    public class PlayerBrain : MonoBehaviour
    {
        private static PlayerBrain instance;
        private void Awake()
        {
            instance = this;
        }
    }
}
