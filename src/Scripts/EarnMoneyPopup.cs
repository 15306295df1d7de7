/*
 * Converts energy to cash. Show bounds the slider by the player's energy and refreshes the labels,
 * moving the slider updates them, and OK hides the popup and converts the chosen amount.
 */
using System.Linq;
using Crucible.UI;
using Crucible.UI.Widgets;
using Crucible;
using UnityEngine;

public class EarnMoneyPopup : MonoBehaviour {
    public Game Game;

    private UserInterface ui;
    private Widget cashLabel;
    private Widget sliderLabel;
    private HorizontalSlider energySlider;

    void Start() {
        Game = (Game) FindObjectOfType(typeof(Game));
        ui = GetComponent<UserInterface>();
        cashLabel = ui.GetWidget("CashLabel");
        sliderLabel = ui.GetWidget("SliderLabel");
        energySlider = ui.GetWidget<HorizontalSlider>("Points");
    }

    void Points_Changed(float value) {
        sliderLabel.Text = string.Format("{0} ${{General/Energy/Label}}", (int)value);
        // Doubled braces print a literal ${...} token; with a value of 3 and CashPerEnergy 100 the
        // text reads 3 × $100 = $300.
        cashLabel.Text = string.Format("${{Earn_Money/Amount_Prefix}} {0} ${{General/Energy/Label}} × ${1} = ${2}", (int)value, Game.Config.CashPerEnergy, (int)value * Game.Config.CashPerEnergy);
    }

    private void CancelButton_Clicked() {
        ui.enabled = false;
    }

    private void OKButton_Clicked() {
        ui.enabled = false;
        Game.ConvertEnergyToCash((int)energySlider.Value);
    }

    public void Show() {
        // With 0 energy the minimum becomes 0, so the range is 0 to 0.
        energySlider.MinValue = Mathf.Min(1, Game.Player.Energy);
        energySlider.MaxValue = Game.Player.Energy;
        energySlider.Value = energySlider.MinValue;
        Points_Changed(energySlider.MinValue);
        ui.enabled = true;
    }
}
