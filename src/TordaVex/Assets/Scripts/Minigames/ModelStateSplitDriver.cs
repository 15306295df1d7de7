using UnityEngine;

/// <summary>
/// A condition's model state given by two sets of objects: one shows the normal state, the other the hazard.
/// </summary>
public class ModelStateSplitDriver : MonoBehaviour
{
    public GameObject[] NormalObjects;
    public GameObject[] HazardObjects;

    /// <summary>
    /// Shows the hazard objects and hides the normal ones if hazard is true, the other way round otherwise.
    /// </summary>
    public void Apply(bool hazard)
    {
        foreach (var o in NormalObjects)
            o.SetActive(!hazard);

        foreach (var o in HazardObjects)
            o.SetActive(hazard);
    }
}
