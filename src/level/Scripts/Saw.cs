/*
 * A spinning saw prop whose uniform size comes from sawDiam. It spins only while its level is
 * current, and fails the level when an object with the configured tag enters its trigger while
 * activated.
 */
using UnityEngine;

namespace AlriVex
{
    public class Saw : Prop
    {
        public GameObject sawMesh;
        [SaveField(10, "SD")] public int sawDiam = 0;

        public string tagToBeEffectedBySaw;


        public override void Init()
        {
            sawDiam = 1;
            // This replaces the 1 above with the x scale truncated to an int. For example, a scale
            // of 2.7 gives 2.
            sawDiam = (int)transform.localScale.x;
        }


        private void Start()
        {
        }


        public override void Activate(bool activate)
        {
            isActivated = activate;
        }


        private void Update()
        {
            if (levelImproved.IsCurrent)
            {
                // Setting dirtyTime every frame in the current level keeps the saw marked as
                // changing.
                dirtyTime = 1;
                SpinSaw();
            }
        }


        public override void EntityStart()
        {
            base.EntityStart();
            UpdateSaw();
        }
        
        public void UpdateSaw()
        {
            transform.localScale = new Vector3(sawDiam, sawDiam, 1);
        }


        private void SpinSaw()
        {
            // Turns 400 degrees per second clockwise, using the negative z axis.
            sawMesh.transform.Rotate(0, 0, 400 * Time.deltaTime * -1);
        }


        private void OnTriggerEnter2D(Collider2D other)
        {
            if (isActivated && other.tag == tagToBeEffectedBySaw)
            {
                // Only while activated. The level fails and the saw death sound event fires.
                GameManager.FailedLevel();
                ContentManager_Audio.SetEvent("Saw_Death", true);
            }
        }
    }
}
