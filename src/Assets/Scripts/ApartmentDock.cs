/*
 * Brings the dock's 3D objects in line with the 2D level whenever Function is called; the id and
 * values are ignored. The Door prop found by doorGUID decides whether the closed or the opened
 * dock gate is shown. Any portal connection in the level opens the hallway wall. In each pair,
 * exactly one of the two objects is left active.
 */
using AlriVex;
using UnityEngine;

namespace AlriVex
{
    public class ApartmentDock : WorldSequence
    {
        public LevelImproved level2D;
        [ReadOnly]
        public Door doorProp; 
        public string doorGUID; 

        public GameObject hallwayWall_Closed;
        public GameObject hallwayWall_Opened;
        public GameObject dockGate_Closed;
        public GameObject dockGate_Opened; 

        public override void Function(int id, params int[] values)
        {
            // The prop is looked up again on every call rather than cached, so the result reflects
            // the door's current state.
            this.doorProp = this.level2D.GetProp( this.doorGUID ) as Door;

            if ( this.doorProp.IsDoorOpen() )
            {
                this.dockGate_Closed.SetActive( false );
                this.dockGate_Opened.SetActive( true );
            }
            else
            {
                this.dockGate_Closed.SetActive( true );
                this.dockGate_Opened.SetActive( false );                
            }

            if ( this.level2D.GetPortalConnectionCount() > 0 )
            {
                this.hallwayWall_Closed.SetActive( false );
                this.hallwayWall_Opened.SetActive( true );
            }
            else 
            {
                this.hallwayWall_Closed.SetActive( true );
                this.hallwayWall_Opened.SetActive( false );
            } 
        }
        
    }
}
