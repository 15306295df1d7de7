using UnityEngine;

/// <summary>
/// A condition of the inspected model that may be made a hazard: its child objects show it in the model.
/// </summary>
public class Condition : MonoBehaviour
{
    /// <summary>
    /// If true, this condition is always among the hazards (up to the minigame's MaxHazards).
    /// </summary>
    public bool AlwaysActivate;

    public Texture HazardImage;
    public Texture FixedImage;

    /// <summary>
    /// Whether inspecting, observing or involving a worker can find this hazard.
    /// </summary>
    public bool Inspectable;
    public bool Observable;
    public bool Involvable;

    /// <summary>
    /// True while this condition is a hazard in the model.
    /// </summary>
    public bool Active { get; private set; }

    /// <summary>
    /// Makes this condition a hazard or not, showing or hiding its child objects.
    /// </summary>
    public void Activate(bool on)
    {
        Active = on;

        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(on);
        }
    }

    /// <summary>
    /// Applies the model-state changes of this condition's state (SequenceState, ModelStateSplitDriver), if any.
    /// </summary>
    public void PostActivate()
    {
        var sequence = GetComponent<SequenceState>();
        if (sequence != null)
            sequence.Apply(Active);

        var split = GetComponent<ModelStateSplitDriver>();
        if (split != null)
            split.Apply(Active);
    }
}
