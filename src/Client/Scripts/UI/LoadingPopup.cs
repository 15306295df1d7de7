/*
 * Shows or hides a loading popup by enabling or disabling its UserInterface; it starts hidden.
 */
using UnityEngine;

#pragma warning disable 0618
public class LoadingPopup : MonoBehaviour 
{
    private Crucible.UI.UserInterface _ui;

    private void Start() 
    {
        _ui = GetComponent<Crucible.UI.UserInterface>();
        _ui.enabled = false;
    }

    public void Show() 
    {
        _ui.enabled = true;
    }

    public void Hide() 
    {
        _ui.enabled = false;
    }
}
