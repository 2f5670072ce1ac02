/*
 * A barrier opened and closed by its conductor's power callbacks, which EntityStart wires to
 * PowerOn and PowerOff. Open turns off the blocking collider, animates the barrier open, notifies
 * the parent sign group and plays a sound. Close reverses the collider and animator changes.
 * hadPower means each of them acts only on a real state change. The conductor and bracket are
 * shown as 3D props of the sign group and are returned to it on destroy.
 */
using UnityEngine;

namespace AlriVex
{
    public class ElectricBarrier : Actionable
    {
        [SaveField(10, "SE")]
        public bool status3DEnabled;

        public BoxCollider2D boxCollider;
        public SpriteRenderer spriteRenderer;
        public Conductor conductor;
        public GameObject bracket;

        public Animator barrierAnimator;
        bool hadPower;


        public override bool CanRotate()
        {
            return true;
        }

        public override void Activate(bool activate)
        {
            isActivated = activate;
        }

        public override void EntityStart()
        {
            base.EntityStart();

            // Starting from no power means the first powerOn always opens the barrier and an early
            // powerOff does nothing.
            hadPower = false;
            conductor.powerOn = PowerOn;
            conductor.powerOff = PowerOff;

            // The saved status3DEnabled flag decides whether the bracket is visible.
            bracket.SetActive(status3DEnabled);
        }

        public override void EntityAfterStart()
        {
            base.EntityAfterStart();
            SignGroup sign = levelImproved.GetSignGroup(info.parent.Value);
            sign.Use3DProp(conductor.transform);
            sign.Use3DProp(bracket.transform);
        }

        public override void UpdateSim()
        {
            
        }

        public void PowerOn()
        {
            Open();
        }

        public void PowerOff()
        {
            Close();
        }

        public void Open()
        {
            // Repeated powerOn calls don't replay the animation, the sign group notice or the
            // sound.
            if (hadPower)
                return;

            // Setting dirtyTime to 1 marks the barrier's graphics for an update.
            dirtyTime = 1; //update graphics
            boxCollider.enabled = false;

            barrierAnimator.SetBool("BarrierOpen", true);
            SignGroup sign = levelImproved.GetSignGroup(info.parent.Value);

            sign.ImportantChangeHappened();

            ContentManager_Audio.SetEvent("ElectricBarrier_Open", true);

            hadPower = true;
        }

        public void Close()
        {
            // Close on a barrier that never opened returns at once, which also makes the Close
            // call during destroy harmless.
            if (!hadPower)
                return;

            dirtyTime = 1; //update graphics
            boxCollider.enabled = true;
            barrierAnimator.SetBool("BarrierOpen", false);
            SignGroup sign = levelImproved.GetSignGroup(info.parent.Value);

            sign.ImportantChangeHappened();

            ContentManager_Audio.SetEvent("ElectricBarrier_Open", true);

            hadPower = false;
        }
        public override void OnDestroyProp()
        {
            base.OnDestroyProp();

            SignGroup sign = levelImproved.GetSignGroup(info.parent.Value);
            sign.TakeBack3DProp(conductor.gameObject, transform);
            sign.TakeBack3DProp(bracket, transform);


            // The conductor is cleared and the barrier closed after its objects go back to the
            // sign group, so an open barrier ends with its collider enabled again.
            conductor.Clear();
            Close();
        }

    }
}
