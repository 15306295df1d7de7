using UnityEngine;

/// <summary>
/// The position and rotation a transform had when this was made.
/// </summary>
public class TransformState
{
    public Vector3 Position;
    public Quaternion Rotation;

    public TransformState(Transform transform)
    {
        Position = transform.position;
        Rotation = transform.rotation;
    }
}
