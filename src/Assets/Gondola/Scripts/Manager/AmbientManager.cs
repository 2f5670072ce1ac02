/*
 * Blends the scene's ambient light each frame from AmbientPoint objects registered in a shared
 * static list, weighting each by the target's distance and writing the result to
 * RenderSettings.ambientLight.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class AmbientManager : MonoBehaviour
    {
        public static AmbientManager instance;

        public Transform target;

        public Color c;
        public Color globalAmbient;

        public static List<AmbientPoint> points = new List<AmbientPoint>();

        public void Awake()
        {
            instance = this;
            target = PlayerMotorBest.Transform;
        }

        private void Update()
        {
            //update distances and bubble closer points forward
            for (int i = 0; i < points.Count; i++)
            {
                points[i].distance = Vector3.Distance(target.position, points[i].transform.position);

                // Makes a single adjacent-swap pass per frame, so the list moves toward
                // nearest-first order over several frames; the neighbour being compared still
                // holds last frame's distance.
                if (i != points.Count - 1 && points[i].distance > points[i + 1].distance)
                {
                    var temp = points[i];

                    points[i] = points[i + 1];

                    points[i + 1] = temp;
                }
            }

            c = Color.black;
            float maxWeight = 0;

            float totalWeight = 0;

            for (int i = 0; i < points.Count; i++)
            {
                // Weight is 1 inside innerRadius, 0 beyond radius, and linear between: inner 2,
                // radius 10, distance 6 gives 1 - 4/8 = 0.5.
                var weight = Mathf.Clamp01(1 - ((points[i].distance - points[i].innerRadius) / (points[i].radius - points[i].innerRadius)));

                points[i].weight = weight;

                if(weight > 0)
                {
                    // Counts contributing points rather than summing weights, so colors with
                    // weights 1 and 0.5 are each divided by 2.
                    totalWeight += 1;
                }
                
                maxWeight = Mathf.Max(maxWeight, weight);
            }

            for (int i = 0; i < points.Count; i++)
            {
                if(points[i].weight > 0)
                {
                    c += (points[i].color * points[i].weight) / totalWeight;
                }
            }
            

            // When no point is in range, maxWeight is 0 and the result is globalAmbient unchanged.
            c = Color.Lerp(globalAmbient, c, maxWeight);
            RenderSettings.ambientLight = c;
        }

        public static void AddPoint(AmbientPoint point)
        {
            points.Add(point);
        }

        public static void RemovePoint(AmbientPoint point)
        {
            points.Remove(point);
        }
    }
}
