/*
 * Hides the disclaimer interface once OK is clicked; the static flag keeps it hidden on later
 * scene loads in the same run.
 */
using Crucible.UI;
using Crucible.UI.Widgets;
using Crucible.Collections;
using UnityEngine;
using Crucible.Extensions;

public class Disclaimer : MonoBehaviour {
    public UserInterface IntroUI;

    static bool _disclaimerShown = false;

    void Start() {
        if(_disclaimerShown) {
            GetComponent<UserInterface>().enabled = false;
        }
    }

    void OKButton_Clicked() {
        _disclaimerShown = true;
        GetComponent<UserInterface>().enabled = false;
    }
}
