/*
 * A three-step machine driven by Function ids. Id 1 is the lever and powers the machine. Id 2 is
 * the computer signal and reveals the button. Id 0 is the button, which opens the machine door and
 * activates the level transferer. A step fires only after the steps before it are done and only if
 * it has not already fired; for example, id 0 sent before power does nothing. Once the button step
 * runs, machineCompleted makes every later call return at once. Powering also tells the linked
 * computer to change its screen.
 */
using AlriVex;
using UnityEngine;
using UnityEngine.Playables;

namespace AlriVex
{

	public class ApartmentMachine : WorldSequence
	{
        public bool isPowered;
        public bool hasComputerSignal; 
        public bool machineCompleted; 

        public GameObject button;
        public SequenceObject powerLight;
        public SequenceObject machineDoor_Anim;
        public SequenceObject buttonAnim;

        public ApartmentComputer computer; 
        public LevelTransferer level;

        /// <summary>
        /// The button and the level transferer start hidden. The signal step and the button step
        /// enable them later.
        /// </summary>
        public void Start()
        {
            button.SetActive( false );
            level.SetActive(false);
        }

        public override void Function( int id, params int[] values )
        {
            if ( this.machineCompleted == true )
                return;

            if ( id == 0 
                && this.isPowered 
                && this.hasComputerSignal )
            {
                Debug.Log("Machine Button!");

                this.machineCompleted = true; 
                this.machineDoor_Anim.Play( true );

                this.level.SetActive( true );
                ContentManager_Audio.SetEvent("Machine_DoorOpen", true);
            }
            else if ( id == 1 && !this.isPowered)
            {
                Debug.Log("Machine Lever!");

                this.isPowered = true;
                this.powerLight.Play(true);
                this.computer.PowerOn(); 
                ContentManager_Audio.SetEvent("Machine_PowerOn", true);
            }
            else if ( id == 2 
                && this.isPowered 
                && !this.hasComputerSignal)
            {
                Debug.Log("Computer signal!");

                this.hasComputerSignal = true;
                this.buttonAnim.Play(true);
                this.button.SetActive(true);

                ContentManager_Audio.SetEvent("Floppy_Insert", true);
            }

        }
	}
}
