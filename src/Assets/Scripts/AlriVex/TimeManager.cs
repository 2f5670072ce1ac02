/*
 * Drives the game with a fixed-step loop at 100 steps per second inside Unity's Update. Each
 * frame, it restores the last simulated positions and runs the menu, puzzle and input updates plus
 * the per-frame callbacks. It then runs as many 0.01 s steps as the saved-up time allows and
 * finally places objects between their previous and current step by the leftover fraction. Other
 * code joins either through the per-frame lists, which run in order and reject duplicates, or
 * through IUpdatable, whose methods are chained onto static events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
	public class TimeManager : MonoBehaviour
    {
        /// <summary>
        /// Restore is called at the start of each frame, UpdateSim once per fixed step with dt, and
        /// Lerp at the end with the leftover fraction in 0..1.
        /// </summary>
        public interface IUpdatable
        {
            void UpdateSim(float step);

            void Lerp(float alpha);

            void Restore();
        }

        private delegate void UpdateAction();
        public delegate void UpdateActionFloat(float value);
        private static event UpdateActionFloat OnUpdateSim;
        private static event UpdateActionFloat OnLerp;
        private static event UpdateAction OnRestore;
        private static List<UpdateActionFloat> OnUpdateFrame = new List<UpdateActionFloat>();
        private static List<UpdateActionFloat> OnAfterUpdateFrame = new List<UpdateActionFloat>();
		public static int fixedFrameCount = 0;

        /// <summary>
        /// Null and already-listed methods are ignored. runFirst puts the method ahead of all
        /// earlier ones.
        /// </summary>
        public static void AddToUpdate(UpdateActionFloat method, bool runFirst = false)
        {
            if (method != null && !OnUpdateFrame.Contains(method)) {
                if (runFirst) {
                    OnUpdateFrame.Insert(0, method);
                }
                else {
                    OnUpdateFrame.Add(method);
                }
            }
        }

        public static void RemoveFromUpdate(UpdateActionFloat method)
        {
            if (method != null && OnUpdateFrame.Contains(method)) {
                OnUpdateFrame.Remove(method);
            }
        }

        public static void AddToAfterUpdate(UpdateActionFloat method)
        {
            if (method != null && !OnAfterUpdateFrame.Contains(method)) {
                OnAfterUpdateFrame.Add(method);
            }
        }

        public static void RemoveFromAfterUpdate(UpdateActionFloat method)
        {
            if (method != null && OnAfterUpdateFrame.Contains(method)) {
                OnAfterUpdateFrame.Remove(method);
            }
        }



        /// <summary>
        /// Event subscription has no duplicate check, so an object added twice is called twice per
        /// step until it is removed twice.
        /// </summary>
        public static void AddToUpdateSim(IUpdatable toAdd)
        {
            OnUpdateSim += toAdd.UpdateSim;
            OnLerp += toAdd.Lerp;
            OnRestore += toAdd.Restore;
        }

        public static void RemoveFromUpdateSim(IUpdatable toRemove)
        {
            OnUpdateSim -= toRemove.UpdateSim;
            OnLerp -= toRemove.Lerp;
            OnRestore -= toRemove.Restore;
        }

        public static bool isRenderedFrame;

        /// <summary>
        /// 100 updates per second gives dt = 0.01 s.
        /// </summary>
        public const int ups = 100;
        public const float dt = 1.0f / ups;

        /// <summary>
        /// Real time not yet used up by fixed steps.
        /// </summary>
        private double accumulator;

        private Vector3 lastFramePos;

        private void Update()
        {
            GameState gameState = GameManager.GetGameState();

            isRenderedFrame = true;

            // Capping each frame at 0.25 s limits a slow frame to about 25 steps of catch-up.
            accumulator += Mathf.Min(Time.deltaTime, 0.25f);

            if (gameState == GameState.playing) {
                // Only during play, transforms are returned to their last simulated state before
                // new steps run.
                PlayerMotorBest.RestoreFixedUpdateState();
                PhysicsObjectManager.instance.RestoreFixedUpdateState();
            }

            if (OnRestore != null) {
                OnRestore();
            }

            // First-person mode skips the menu, puzzle and physics updates, including the
            // fixed-step physics below.
            if (gameState != GameState.FPC) {
                Options.UpdateMenu();
                PuzzleMode.UpdatePuzzleMode();

                PhysicsObjectManager.instance.UpdateInputs();                
            }

            if (OnUpdateFrame != null) {
                for (int i = 0; i < OnUpdateFrame.Count; i++) {
                    OnUpdateFrame[i](Time.deltaTime);
                }
            }

            // For example, 0.002 left over plus a 0.035 s frame gives 0.037, so three steps run
            // and 0.007 remains.
            while (accumulator >= TimeManager.dt) {
                fixedFrameCount += 1;
                accumulator -= TimeManager.dt;


                if (gameState != GameState.FPC) {
                    PhysicsObjectManager.instance.UpdateSimulation();
                    PhysicsObjectManager.instance.UpdateGravityAndDrag();
                    
                    Hands.CommitRequests();

                    PhysicsObjectManager.instance.CheckCollisions();

                    PlayerMotorBest.UpdateSimulation();
                    PhysicsObjectManager.instance.CommitRecordedDeltas();
                }


                if (OnUpdateSim != null) {
                    OnUpdateSim(dt);
                }
            }

            if (OnAfterUpdateFrame != null) {
                for (int i = 0; i < OnAfterUpdateFrame.Count; i++) {
                    OnAfterUpdateFrame[i](Time.deltaTime);
                }
            }

            // A leftover of 0.007 gives an alpha of 0.7, which is 70% of the way from the previous
            // step to the current one.
            double physics_alpha = accumulator / TimeManager.dt;

            if (gameState == GameState.playing) {
                PlayerMotorBest.DisplayLerpedState((float)physics_alpha);
                PhysicsObjectManager.instance.DisplayLerpedState((float)physics_alpha);
            }

            if (OnLerp != null) {
                OnLerp((float)physics_alpha);
            }
        }
    }
}
