/*
 * Models one node of an electricity puzzle. Each conductor keeps a list of neighbours it touches,
 * and a power system recomputes which conductors are powered whenever a list or a disabled flag
 * changes. Touching spends capacity from maxValue by the neighbour's value and can require
 * opposite facing directions; Connect and Disconnect apply both sides. A recompute clears power,
 * calls SetPower on each source to flood through touching neighbours, then calls ApplyPower, which
 * plays sparks, drives the load and raises powerOn or powerOff.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class Conductor : MonoBehaviour
    {
        public delegate void ValueChanged();

        [Header("Conductor")]
        [ReadOnly]
        public PowerSystem powerSystem;
        /// <summary>
        /// Neighbours this conductor has touched; Touch and Untouch keep this list and maxValue in
        /// step.
        /// </summary>
        public List<Conductor> touching;

        public bool useDirection;
        [ReadOnly]
        public Vector2 direction;
        public Load load;

        [Tooltip("Max WireWorld objects that can touch at once. Below 0 is infinite")]
        public int maxValue = 1; //max connect amount
        public int value = 1; //how much this will take away from its parents max value

        public bool isDisabled;
        public bool hasPower;
        public bool isPowerSource;

        public Transform connectionPoint;
        public Transform snapPoint; //different from the connection point as its the point thats checked when snapping

        public ValueChanged powerOn;
        public ValueChanged powerOff;

        public bool useSpark;
        bool sparksCreated;
        public Vector3 sparkOffset;
        List<ParticleSystem> sparks;


        public bool CanTouch(Conductor c)
        {
            // A neighbour already touched passes regardless of capacity. This lets the second half
            // of Connect succeed after the first half has spent this side's capacity.
            if (IsTouching(c) || maxValue < 0 || (maxValue - c.value >= 0))
            {
                if (useDirection && c.useDirection)
                {
                    // Directions must be opposite, e.g. (1,0) and (-1,0) sum to zero; if either
                    // side doesn't use direction, any facing is accepted.
                    return (direction + c.direction == Vector2.zero) ? true : false;
                }

                return true;
            }
            return false;
        }

        public Transform ConnectionPoint()
        {
            if(connectionPoint)
            {
                return connectionPoint;
            }
            // Falls back to the conductor's own transform, so callers always get a point.
            Debug.LogWarning("No Connection point assigned");
            return transform;
        }

        public int ConnectedCount { get { return touching.Count; } }

        void Start()
        {
            Init();
        }

        protected virtual void Init()
        {
            if (isPowerSource)
            {
                hasPower = true; //power sources always have power
            }
            // sparksCreated stops a repeated Init from spawning a second set of sparks.
            if (useSpark && !sparksCreated)
            {
                sparks = new List<ParticleSystem>();
                BoxCollider[] colliders = GetComponentsInChildren<BoxCollider>();

                for (int i = 0; i < colliders.Length; i++)
                {
                    // One spark from the Spark resource is placed under each trigger BoxCollider
                    // among the children, offset by sparkOffset.
                    if(colliders[i].isTrigger)
                    {
                        ParticleSystem spark = Instantiate(Resources.Load<ParticleSystem>("Spark"));
                        spark.transform.SetParent(colliders[i].transform, false);
                        spark.transform.localPosition = sparkOffset;

                        sparks.Add(spark);
                    }
                }

                sparksCreated = true;
               
            }
        }

        public void UpdateDirection()
        {
            if (!useDirection)
                return;

            // Snaps the world up axis to its dominant cardinal axis: an up of (0.8, 0.6) gives (1,
            // 0), and (-0.2, -0.9) gives (0, -1).
            Vector3 upDirection = transform.TransformDirection(Vector3.up);

            if (Mathf.Abs(upDirection.x) > Mathf.Abs(upDirection.y))
            {
                direction.x = Mathf.Sign(upDirection.x);
                direction.y = 0;
            }
            else
            {
                direction.x = 0;
                direction.y = Mathf.Sign(upDirection.y);
            }
        }
        public virtual void DisplayPower(bool value)
        {
            // sparks stays null when useSpark is off, so there is nothing to show.
            if (sparks == null)
                return;

            for (int i = 0; i < sparks.Count; i++)
            {
                if (value)
                {
                    sparks[i].Play();
                }
                else
                {
                    sparks[i].Stop();
                }
            }
        }

        public void ClearPower()
        {
            hasPower = false;
        }

        public void SetPower(Conductor currentCon)
        {
            // hasPower marks a conductor already reached in this pass, so the flood visits each
            // non-source conductor once. Disabled conductors neither take power nor pass it on,
            // which cuts the path through them.
            if(!hasPower || isPowerSource) //this conductor doesnt already have power, or is a power source
            {
                if(!isDisabled)
                {
                    hasPower = true;
                    for (int i = 0; i < touching.Count; i++)
                    {
                        // The caller is skipped so power isn't sent straight back where it came
                        // from.
                        if(touching[i] != currentCon) //if this is no the connection that powered us we can pass to it
                            touching[i].SetPower(this);
                    }
                }
            }
        }

        public virtual void ApplyPower()
        {
            // A disabled conductor is left as it is: its sparks, load and callbacks don't change.
            if (isDisabled)
                return;

            if (hasPower)
            {
                DisplayPower(true);

                if (load)
                    load.PowerLoad();

                if (powerOn != null)
                    powerOn();
            }
            else
            {
                DisplayPower(false);

                if (load)
                    load.PowerOffLoad();

                if (powerOff != null)
                    powerOff();
            }
        }

        /// <summary>
        /// Find closest conductor based upon closest Snap points, Used in wirespool to connect to the closest
        /// </summary>
        public Conductor GetClosestConductor()
        {
            Conductor closestCon = null;
            // -1 means no candidate yet; the result stays null when no touching conductor has a
            // snap point.
            float mostClose = -1;

            for (int i = 0; i < touching.Count; i++)
            {
                //loop through all touching
                Conductor current = touching[i];
                if(current.snapPoint != null )
                {
                    if(mostClose == -1 || Vector2.Distance(snapPoint.position, current.snapPoint.position) < mostClose)
                    {
                        mostClose = Vector2.Distance(snapPoint.position, current.snapPoint.position);
                        closestCon = current;
                    }
                }
            }
            return closestCon;
        }

        public bool IsTouching(Conductor con)
        {
            return touching.Contains(con);
        }

        /// <summary>
        /// Both conductors touches eachother
        /// </summary>
        public void Connect(Conductor con)
        {
            Touch(con);
            con.Touch(this);
        }

        public void Disconnect(Conductor con)
        {
            Untouch(con);
            con.Untouch(this);
        }

        public void DisablePower()
        {
            isDisabled = true;

            if (powerSystem)
            {
                powerSystem.PathChanged();
            }
        }

        public void EnablePower()
        {
            isDisabled = false;

            if (powerSystem)
            {
                powerSystem.PathChanged();
            }
        }

        /// <summary>
        /// Only this conductor touches with con occurs
        /// </summary>
        public void Touch(Conductor con)
        {
            UpdateDirection();
            con.UpdateDirection();

            // Both sides' capacity and direction are checked, but only this side's maxValue and
            // list change, so one call makes a one-way touch.
            if (!touching.Contains(con) && con.CanTouch(this) && CanTouch(con))
            {
                //make sure we are allowed to

                maxValue -= con.value;
                touching.Add(con);

                // A power source's own Touch requests no recompute; the non-source side requests
                // it when its own Touch or Untouch runs.
                if (!isPowerSource && powerSystem)
                {
                    powerSystem.PathChanged();
                }
            }
        }

        /// <summary>
        /// Only this conductor unttouches with con occurs
        /// </summary>
        public void Untouch(Conductor con)
        {
            if (touching.Contains(con))
            {
                // Gives back the capacity that Touch spent.
                maxValue += con.value;
                touching.Remove(con);

                if (!isPowerSource && powerSystem)
                {
                    powerSystem.PathChanged();
                }
            }
        }

        /// <summary>
        /// Untouch all of this, and it will become untouched with all of its peers
        /// </summary>
        public void Clear()
        {
            //blow out all connections
            for (int i = touching.Count, j = 0; j < i; j++)
            {
                // Each pass removes the first entry from both sides, so touching[0] is always the
                // next neighbour; the count is read once, before the loop.
                Conductor con = touching[0];
                Untouch(con);
                con.Untouch(this);
            }

            touching.Clear();
            // hasPower is cleared at once, without waiting for the system's recompute.
            hasPower = false;
        }
    }
}
