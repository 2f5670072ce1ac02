/*
 * Once a second, turns each light area on when the target's position is inside its rectangle and
 * off when the target leaves it.
 */
using UnityEngine;

namespace AlriVex
{
    public class LightManager : MonoBehaviour {

        public Transform target;
        public LightArea[] lightAreas;

        void Start() {
            InvokeRepeating("UpdateLights", 0f, 1f);
        }

        void UpdateLights() {
            for (int i = 0; i < lightAreas.Length; i++) {
                if (!lightAreas[i].IsEnabled) {
                    // The off-check below runs after this one, so an area just enabled is tested
                    // again against the same position and stays on.
                    if (lightAreas[i].GetRect.Contains(target.position)) {
                        lightAreas[i].EnableLights(true);
                    }
                }
                if (lightAreas[i].IsEnabled) {
                    if (!lightAreas[i].GetRect.Contains(target.position)) {
                        lightAreas[i].EnableLights(false);
                    }
                }
            }
        }


    }
}
