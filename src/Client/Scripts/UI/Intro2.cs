/*
 * Shows the second intro panel, either with start/skip tutorial buttons or with a single OK
 * button; every button hides it, and Start also enables the Tutorial component.
 */
using UnityEngine;
using Crucible.UI;

#pragma warning disable 0618
public class Intro2 : MonoBehaviour
{
    public Tutorial Tutorial;
    UserInterface ui;

    private void Start()
    {
        ui = GetComponent<UserInterface>();
    }

    void SkipTutorial_Clicked()
    {
        ui.enabled = false;
    }

    void StartTutorial_Clicked()
    {
        ui.enabled = false;
        Tutorial.enabled = true;
    }

    void OKButton_Clicked()
    {
        ui.enabled = false;
    }

    public void Show(bool tutorialButtons)
    {
        ui.GetWidget("StartTutorial").Visible = tutorialButtons;
        ui.GetWidget("SkipTutorial").Visible = tutorialButtons;
        ui.GetWidget("OKButton").Visible = !tutorialButtons;
        ui.enabled = true;
    }
}
