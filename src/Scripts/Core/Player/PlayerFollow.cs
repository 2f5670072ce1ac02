/*
 * Eases this object toward trans every physics step; static helpers act on the last instance to
 * run Awake, so calling them earlier throws.
 */
using UnityEngine;

public class PlayerFollow: MonoBehaviour
{
    public Transform trans;

    private static PlayerFollow instance;
    public Vector3 velocity;
    public bool follow = true;
    public float smoothTime = 0.2f;

    /// <summary>
    /// The conversion to Vector2 drops z.
    /// </summary>
    public static Vector2 GetPosition
    {
        get
        {
            return instance.transform.position;
        }
    }

    public static Transform GetTransform
    {
        get
        {
            return instance.transform;
        }
    }

    public static void Follow(bool value)
    {
        instance.follow = value;
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The Vector2 converts to a position with z set to zero.
    /// </summary>
    public static void SetPosition(Vector2 pos)
    {
        instance.transform.position = pos;
    }

    private void FixedUpdate()
    {
        UpdatePosition();
    }



    private void UpdatePosition()
    {
        // velocity keeps SmoothDamp's state between steps, and speed is capped at 100 units per
        // second.
        transform.position = Vector3.SmoothDamp(transform.position, trans.position, ref velocity, smoothTime, 100f, Time.fixedDeltaTime);
    }
}
