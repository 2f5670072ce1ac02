// Stand-in for UnityEngine (Unity engine): Animator, Animation, StateMachineBehaviour. Not Unity's code.
// Parameters are kept; there is no controller, so a state lasts one second and never transitions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_Time;
        public int fullPathHash { get { return m_Hash; } }
        public float normalizedTime { get { return m_Time; } }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly List<StateMachineBehaviour> m_Behaviours = new List<StateMachineBehaviour>();
        int m_State;
        float m_StateStart = float.NaN;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetFloat(string name, float value) { m_Floats[StringToHash(name)] = value; }
        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
        public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(StringToHash(name), out v) && v; }
        /// <summary>
        /// The trigger is stored as a bool that stays true until it is set again, because nothing
        /// here consumes it; in Unity, a transition that uses a trigger resets it.
        /// </summary>
        public void SetTrigger(string name) { m_Bools[StringToHash(name)] = true; }
        public void SetLayerWeight(int layerIndex, float weight) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public bool IsInTransition(int layerIndex) { return false; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName);
            m_StateStart = Time.time - normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (float.IsNaN(m_StateStart)) m_StateStart = Time.time;
            return new AnimatorStateInfo { m_Hash = m_State, m_Time = Time.time - m_StateStart };
        }

        /// <summary>
        /// A behaviour of type T is created and kept when none exists yet; Unity's GetBehaviour
        /// returns null when no state in the controller has that behaviour.
        /// </summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (StateMachineBehaviour b in m_Behaviours)
                if (b is T t) return t;
            T made = (T)ScriptableObject.CreateInstance(typeof(T));
            m_Behaviours.Add(made);
            return made;
        }
    }

    public class Animation : Behaviour
    {
        public bool Play() { return true; }
    }
}
