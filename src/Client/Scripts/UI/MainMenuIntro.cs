/*
 * Hides the main menu intro by disabling its UserInterface when OK is clicked.
 */
using UnityEngine;
using Crucible.UI;

#pragma warning disable 0618
public class MainMenuIntro : MonoBehaviour
{
    UserInterface ui;

    private void Awake()
    {
        ui = GetComponent<UserInterface>();
    }

    private void OK_Clicked()
    {
        ui.enabled = false;
    }
}
