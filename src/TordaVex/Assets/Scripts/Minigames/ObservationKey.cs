using UnityEngine;

/// <summary>
/// A camera stop while observing: after Time seconds the camera moves to this object's Snapshot in TransitionLength seconds.
/// </summary>
public class ObservationKey : MonoBehaviour
{
    public float Time;
    public float TransitionLength;
}
