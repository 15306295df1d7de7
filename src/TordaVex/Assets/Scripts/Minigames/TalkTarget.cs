using UnityEngine;

/// <summary>
/// A worker to talk to in the minigame; the minigame fills in what they say.
/// </summary>
public class TalkTarget : MonoBehaviour
{
    public string[] Texts = new string[0];
}
