using UnityEngine;

/// <summary>
/// This is used to visualize where the currently selected node value is.
/// it is a white highlight thing
/// </summary>
namespace AlriVex
{
    public class SelectionNode : MonoBehaviour
    {
        Transform target;
        Vector3 offset;

        static SelectionNode currInstance;
        // Use this for initialization
        void Start()
        {
            currInstance = this;
        }

        void LateUpdate()
        {
            if (target)
            {
                transform.position = target.position - offset;
            }   
        }

        public static void SetTarget(Transform target, Vector3 offset)
        {
            currInstance.target = target;

            if (target)
            {
                currInstance.offset = target.position - offset;
            }
            else
            {
                currInstance.transform.position = Vector3.zero;
            }
        }
    }
}
