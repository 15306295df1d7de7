using UnityEngine;

/// <summary>
/// A saved camera placement.
/// </summary>
public class Snapshot : MonoBehaviour
{
    public Vector3 LocalPosition;
    public Quaternion LocalRotation = Quaternion.identity;
}
