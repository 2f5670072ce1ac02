/*
 * Snaps a 3D door between its closed and opened poses according to the 2D level. The door opens
 * when the level has at least one portal connection. Opening moves the door to the opened
 * transform, turns off its blocking collider and switches on the optional status light; closing
 * reverses all three. The component never checks on its own, so the door changes only when
 * something calls UpdateDoor.
 */
using UnityEngine;
using AlriVex;

namespace AlriVex
{
	public class ApartmentDoor : MonoBehaviour
	{

        public LevelImproved level2D;
        public Transform door;
        public Transform closed;
        public Transform opened;
        public GameObject doorCollider;
        public GameObject statusLight; 


        public void UpdateDoor() 
        {
            if ( this.level2D.GetPortalConnectionCount() > 0 )
            {
                this.door.SetPositionAndRotation( this.opened.position, this.opened.rotation ); 
                this.doorCollider.SetActive( false );

                // statusLight is optional. Unity's null check skips it when it is not assigned.
                if ( statusLight )
                {
                    this.statusLight.SetActive(true);
                }
                
                
            }
            else 
            {
                this.door.SetPositionAndRotation( this.closed.position, this.closed.rotation );
                this.doorCollider.SetActive( true );
                
                if ( statusLight )
                {
                    this.statusLight.SetActive(false);
                }
            }
        }

	}
}
