/*
 * Drives the in-game status bar: Start looks up the Game, caches widgets and hooks handlers to
 * turn, cash, energy, bonus and failure events, so most labels change only when those events fire.
 * Update refreshes the safety meters and counters every frame straight from the game logs and
 * player. Bonus and failure states appear as toasts held in a list that MakeToast rebuilds into
 * widgets after each change, sliding new ones in through a coroutine. The static AddToast and
 * RemoveToast go through the instance set in Start, so Start must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crucible;
using Crucible.Collections;
using Crucible.Extensions;
using Crucible.Localization;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;

public class StatusBar : MonoBehaviour
{
	public List<UserInterface> Popups;
	public ActionBar ActionBar;
	public HazardLogPanel HazardLog;

	public Texture EngagementBonusIcon, EngagementBonus2Icon;
	public Texture ManagementFailureIcon, ManagementFailure2Icon;
	public AudioClip EngagementBonusGoldSound, EngagementBonusSilverSound;
	public AudioClip ManagementFailureRedSound, ManagementFailureYellowSound;

	public AudioClip EndOfTurnSound;
	public AudioClip EndOfGameSound;

	public AudioClip EndOfTurnSoundHospital;
	public AudioClip EndOfGameSoundHospital;

	public bool DevButtonEnabled = true;

	public Minigame MinigameUI;

	public Game Game;

	UserInterface ui;
	Widget energyLabel;
	Widget cashLabel;
	Widget helpMenu;
	Button zoom_in_button;
	Button zoom_out_button;
	Widget safety_score_meter;
	Widget safety_culture_meter;
	Widget incident_count;
	Widget safety_energy_count;
	Widget revenue_energy_count;
	Widget hazard_count;
	Widget mitigation_count;
	Widget hours_remaining;
	Widget hazards_found;

	AudioSource audio_source;

	/// <summary>
	/// Current toasts, one per id, and the snapshot from the previous rebuild; comparing the two
	/// decides which toasts animate in.
	/// </summary>
	List<Toast> toasts = new List<Toast>();
	List<Toast> lastToasts = new List<Toast>();

	/// <summary>
	/// Running end-turn flash coroutine, kept so the next energy change can stop it.
	/// </summary>
	Task flashTask;

	void Start()
	{
		Game = (Game)FindObjectOfType(typeof(Game));
		ui = GetComponent<UserInterface>();

		energyLabel = ui.GetWidget("EnergyLabel");
		cashLabel = ui.GetWidget("CashLabel");
		helpMenu = ui.GetWidget ("HelpMenu");

		// Put here to avoid translation errors
		ui.GetWidget("TurnCounter").Text = "${Turn_Label} 1";
		this.BasicHelpPopup.GetWidget("Body").Text = BasicHelpText;
		this.TipsPopup.GetWidget("Body").Text = TipsText;

		audio_source = GameObject.Find("Application").audio;
		instance = this;

		// Zero or positive cash shows green and negative shows red; the C0 format gives currency
		// with no decimals.
		Action<int> updateCash = c => {
			cashLabel.Text = string.Format("{0:C0}", c);
			cashLabel.FGColor = (c >= 0 ? new Color(0.4f, 1f, 0.38f) : new Color(1f, 0.16f, 0.17f));
		};

		Action<int> updateEnergy = e => {
			energyLabel.Text = string.Format("{0}", e);
		};

		Game.TurnStarted += () => ui.GetWidget("TurnCounter").Text = "${Turn_Label} " + Game.Turn.ToString();
		Game.TurnStarted += () => updateCash(Game.Player.Cash);
		Game.TurnStarted += () => updateEnergy(Game.Player.Energy);
		Game.TurnStarted += () => ui.GetWidget("EndTurnButton").Text = string.Format("End ${{Turn_Label}} {0}", Game.Turn);

		Game.Player.CashChanged += updateCash;
		Game.Player.EnergyChanged += updateEnergy;
		// Each energy change stops any flash, resets the button colour and rewrites the earnings
		// line, then restarts flashing only when energy has dropped below 1.
		Game.Player.EnergyChanged += e => {
			if (flashTask != null) flashTask.Stop();
			var endTurnButtonWidget = ui.GetWidget ("EndTurnButton");
			endTurnButtonWidget.FGColor = Color.yellow.WithB (0.4f);

			// The hospital scene uses its own text key; the format gets energy, an "s" suffix
			// unless energy is exactly 1, and the available earnings, and the result is translated
			// again.
			if (Application.loadedLevelName == "DangerZoneMD") {
				ui.GetWidget ("EarningsLabel").Text = Localizer.Translate(string.Format(Localizer.Translate("${Earnings_Text_Hospital}"), e, e == 1 ? string.Empty : "s", Game.EarningsAvailable));
			} else {
				ui.GetWidget ("EarningsLabel").Text = Localizer.Translate(string.Format(Localizer.Translate ("${Earnings_Text}"), e, e == 1 ? string.Empty : "s", Game.EarningsAvailable));
			}

			if (e < 1) {
				flashTask = new Task(FlashEndTurn());
			}
		};

		// Trigger initial energy change event handling.
		Game.Player.Energy = Game.Player.Energy;

		// Shared by the energy-upgrade and involvement-bonus events: the popup appears only when
		// no bonus toast exists yet, then the gold toast is chosen if engagement reaches the
		// energy threshold, otherwise silver if it reaches the involvement threshold.
		Action engagementBonusActivated = () => {
			if (!toasts.Any(t => t.Id == "engagement_bonus")) {
				ModalManager.GenericPopup.Show("${Engagement_Bonus/Activated/Popup_Title}",
					"${Engagement_Bonus/Activated/Popup_Text}");
			}

			if (Game.Player.EmployeeEngagement >= Game.Config.EnergyBonusThreshold) {
				AddToast("engagement_bonus", "${Engagement_Bonus2/Toast/Title}", "${Engagement_Bonus2/Toast/Text}",
					EngagementBonus2Icon, sound: EngagementBonusGoldSound);
			}
			else if (Game.Player.EmployeeEngagement >= Game.Config.InvolvementBonusThreshold) {
				// Only play sound if the toast isn't already there (gold->silver transition)
				AddToast("engagement_bonus", "${Engagement_Bonus/Toast/Title}", "${Engagement_Bonus/Toast/Text}",
					EngagementBonusIcon, sound: toasts.Any(t => t.Id == "engagement_bonus") ? null : EngagementBonusSilverSound);
			}
		};

		// Shared by both downgrade events: below the involvement threshold the bonus ends with a
		// popup and the toast is removed; below only the energy threshold the toast drops to
		// silver without sound; otherwise nothing changes.
		Action engagementBonusDeactivated = () => {
			if (Game.Player.EmployeeEngagement < Game.Config.InvolvementBonusThreshold) {
				ModalManager.GenericPopup.Show("${Engagement_Bonus/Deactivated/Popup_Title}",
					"${Engagement_Bonus/Deactivated/Popup_Text}");
				RemoveToast("engagement_bonus");
			}
			else if (Game.Player.EmployeeEngagement < Game.Config.EnergyBonusThreshold) {
				AddToast("engagement_bonus", "${Engagement_Bonus/Toast/Title}", "${Engagement_Bonus/Toast/Text}",
					EngagementBonusIcon, sound: null);
			}
		};

		Game.EnergyUpgraded += engagementBonusActivated;
		Game.InvolvementBonusActivated += engagementBonusActivated;
		Game.EnergyDowngraded += engagementBonusDeactivated;
		Game.InvolvementBonusDeactivated += engagementBonusDeactivated;

		// Level 2 uses the red toast and sound; any other level uses yellow, silenced when a
		// failure was already active. The popup shows only if no failure toast exists yet.
		Game.ManagementFailureActivated += (level, previousManagementFailure) => {
			if (!toasts.Any(t => t.Id == "management_failure")) {
				ModalManager.GenericPopup.Show("${Management_Failure/Activated/Popup_Title}",
					"${Management_Failure/Activated/Popup_Text}");
			}

			if (level == 2) {
				AddToast("management_failure", "${Management_Failure2/Toast/Title}", "${Management_Failure2/Toast/Text}",
					ManagementFailure2Icon, sound: ManagementFailureRedSound);
			}
			else {
				AddToast("management_failure", "${Management_Failure/Toast/Title}", "${Management_Failure/Toast/Text}",
					ManagementFailureIcon, sound: previousManagementFailure ? null : ManagementFailureYellowSound);
			}
		};

		Game.ManagementFailureDeactivated += () => {
			ModalManager.GenericPopup.Show("${Management_Failure/Deactivated/Popup_Title}",
				"${Management_Failure/Deactivated/Popup_Text}");
			RemoveToast("management_failure");
		};

		MakeToast();

		zoom_in_button = ui.GetWidget<Button>("ZoomInButton");
		zoom_out_button = ui.GetWidget<Button>("ZoomOutButton");

		var camera_control = GameObjectExtensions.FindObjectOfType<CameraControl>();

		// Zoom in and zoom out toggle each other, so exactly one of the two buttons is visible.
		zoom_in_button.Clicked += (() => {
			camera_control.ZoomIn(0.5f);
			zoom_in_button.Visible = false;
			zoom_out_button.Visible = true;
		});

		zoom_out_button.Clicked += (() => {
			camera_control.ZoomOut();
			zoom_out_button.Visible = false;
			zoom_in_button.Visible = true;
		});

		safety_score_meter = ui.GetWidget("SafetyScoreMeter");
		safety_culture_meter = ui.GetWidget("SafetyCultureMeter");
		incident_count = ui.GetWidget("IncidentCount");
		safety_energy_count = ui.GetWidget("SafetyEnergyCount");
		revenue_energy_count = ui.GetWidget("RevenueEnergyCount");
		hazard_count = ui.GetWidget("HazardCount");
		mitigation_count = ui.GetWidget("MitigationCount");
		hours_remaining = ui.GetWidget("HoursRemaining");
		hazards_found = ui.GetWidget("HazardsFound");

		zoom_out_button.Visible = false;
		zoom_in_button.Visible = true;

		// Worker mode hides the owner controls and stats, including the end-turn frame; owner mode
		// hides the worker stats instead.
		if (Game.Config.PlayAsWorker) {
			zoom_out_button.Visible = false;
			zoom_in_button.Visible = false;
			ui.GetWidget("SummaryButton").Visible = false;
			ui.GetWidget("HelpButton").Visible = false;
			ui.GetWidget("EndTurnFrame").Visible = false;
			ui.GetWidget("PlayAsOwnerStats").Visible = false;
		}
		else {
			ui.GetWidget("PlayAsWorkerStats").Visible = false;
		}
	}

	/// <summary>
	/// Blends the end-turn label between yellow and white with a one-second period until stopped:
	/// at 0 s the mix is half and half, at 0.25 s full yellow, at 0.75 s full white.
	/// </summary>
	IEnumerator FlashEndTurn()
	{
		float start = Time.time;

		while(true) {
			float t = Time.time - start;
			float p = (Mathf.Sin(t * Mathf.PI * 2) + 1) / 2;
			ui.GetWidget("EndTurnButton").FGColor = (Color.yellow * p + Color.white * (1 - p)).WithA(1);
			yield return null;
		}
	}

	void Update()
	{
		if (Game.DebugMode) {
			ui.GetWidget("SDSMinigame1").Visible = true;
			ui.GetWidget("PreviewMinigame").Visible = true;
			ui.GetWidget("PreviewMinigame2").Visible = true;
		}

		if (Application.isEditor) {
			ui.GetWidget("DevButton").Visible = DevButtonEnabled;
		}

		if (Input.GetMouseButtonDown(0)) {

			if (!helpMenu.ScreenRect.Contains (UserInterface.GetMousePosition ())) {
				helpMenu.Visible = false;
			}

		}

		// The raw safety score becomes the meter width, while the culture meter is capped at 1.
		safety_score_meter.LocalRect = safety_score_meter.LocalRect.WithWidth(Game.SafetyScore);

		safety_culture_meter.LocalRect = safety_culture_meter.LocalRect.WithWidth(Mathf.Min(Game.SafetyCulture, 1.0f));

		// Red is tested first, so it wins if engagement is at or below the penalty tier even when
		// it also meets the bonus threshold; between the two the meter is yellow.
		if (Game.Player.EmployeeEngagement <= Game.Config.EngagementPenaltyTier1) {
			safety_culture_meter.BGColor = Color.red;
		}
		else if (Game.Player.EmployeeEngagement >= Game.Config.InvolvementBonusThreshold) {
			safety_culture_meter.BGColor = Color.green;
		} else {
			safety_culture_meter.BGColor = Color.yellow;
		}

		incident_count.Text = Game.Log.Incidents.Count().ToString();

		// Logged energy spent plus this turn's spending so far: with 10 logged, 8 at turn start
		// and 5 left, it shows 13.
		safety_energy_count.Text = (Game.Log.EnergySpent + Game.TurnLog.StartingEnergy - Game.Player.Energy).ToString();
		revenue_energy_count.Text = (Game.Log.EnergyForRevenue - Game.Player.Energy).ToString();

		hazard_count.Text = Game.Log.RevealedHazards.Count().ToString();
		mitigation_count.Text = Game.Log.MitigatedHazards.Count().ToString();

		hours_remaining.Text = (Game.Player.Energy).ToString();

		hazards_found.Text = Game.HazardsIdentified.Count().ToString();

		
	}

	/// <summary>
	/// Closes menus, the hazard log and all popups before ending the turn so none stays open over
	/// the report or the game-over popup.
	/// </summary>
	void EndTurnButton_Clicked ()
	{
		ActionBar.CloseRootMenus();
		HazardLog.Close();

		foreach (var p in Popups)
			p.enabled = false;

		Game.EndTurn();
		
		// Game over plays the scene's end sound, shows a popup formatted with the maximum turn
		// count whose confirm opens the results, and hides the end-turn frame so no further turn
		// can be ended.
		if(Game.Over)
		{			
			if(Application.loadedLevelName == "DangerZoneMD")
				audio_source.PlayOneShot(EndOfGameSoundHospital);
			else
				audio_source.PlayOneShot(EndOfGameSound);
			
			var results = GameObjectExtensions.FindObjectOfType<GameResults>();
			ModalManager.GenericPopup.Show("${Game_Over/Popup_Title}", 
			                               string.Format(Localizer.Translate("${Game_Over/Popup_Text}"), Game.Config.MaxTurns),
			                               () => results.Show());

			ui.GetWidget ("EndTurnFrame").Visible = false;
		}
		else
		{
			if(Application.loadedLevelName == "DangerZoneMD")
				audio_source.PlayOneShot(EndOfTurnSoundHospital);
			else
				audio_source.PlayOneShot(EndOfTurnSound);
			
			ModalManager.TurnReport.Show();
		}
	}

	void SummaryButton_Clicked()
	{
		var results = GameObjectExtensions.FindObjectOfType<GameResults>();
		results.Show(false);
	}

	void EarnMoneyButton_Clicked()
	{
		GameObjectExtensions.FindObjectOfType<EarnMoneyPopup>().Show();
	}

	void SDSMinigame1_Clicked()
	{
	}

	void PreviewMinigame_Clicked()
	{
	}

	void PreviewMinigame2_Clicked()
	{
	}


	void HelpButton_Clicked ()
	{
		helpMenu.Visible = !helpMenu.Visible;
	}

	void QuitButton_Clicked ()
	{
		// Confirming loads scene index 0; cancelling only hides the popup.
		ModalManager.GenericPopup.Show ("${Quit/Popup/Title}", "${Quit/Popup/Text}", () => {
			Application.LoadLevel (0);
		}, () =>  {
			ModalManager.GenericPopup.Hide ();
		});

	}

	public string BasicHelpText;
	public string TipsText;

	public UserInterface BasicHelpPopup;
	public UserInterface TipsPopup;

	void BasicHelpButton_Clicked ()
	{
		helpMenu.Visible = false;
		BasicHelpPopup.enabled = true;
	}

	void TipsHelpButton_Clicked ()
	{
		helpMenu.Visible = false;

		TipsPopup.enabled = true;
	}

	public Intro2 ToolsPopup;

	void ToolsHelpButton_Clicked ()
	{
		helpMenu.Visible = false;
		ToolsPopup.Show (false);
	}

	void WebHelpButton_Clicked ()
	{
		helpMenu.Visible = false;

		// The web player opens the manual through a JavaScript window.open call, the Windows
		// player passes the relative path, and other platforms get a file URL under the data
		// folder.
		string htmlPath = "manual.html";

		if (Application.isWebPlayer) {
			Application.ExternalEval(string.Format("window.open('{0}')", htmlPath));
		} else if (Application.platform == RuntimePlatform.WindowsPlayer) {
			Application.OpenURL(htmlPath);
		} else {
			Application.OpenURL("file:" + Application.dataPath + "/" + htmlPath);

			Debug.Log ("Trying to open: file:" + Application.dataPath + "/" + htmlPath);
		}

		Debug.Log (Application.dataPath);
		Debug.Log (Application.persistentDataPath);
	}

	/// <summary>
	/// Data for one toast; Id keys replacement and removal, and Icon is compared to tell a changed
	/// toast from an unchanged one.
	/// </summary>
	class Toast
	{
		public string Id;
		public string Title;
		public string Text;
		public Texture Icon;
		public AudioClip Sound;
	}

	/// <summary>
	/// Regenerates one widget per toast; each starts hidden, and a toast whose id and icon match
	/// the previous build is placed at rest at once, while new or changed ones slide in with their
	/// sound. The snapshot is then refreshed for the next comparison.
	/// </summary>
	void MakeToast()
	{
		ui.GetWidget("Toast").ExpandDown(toasts, 4, (w, t, widgets) => {
			w.Visible = false;
			widgets["ToastTitle"].Text = t.Title;
			widgets["ToastText"].Text = t.Text;
			((Crucible.UI.Widgets.Image)widgets["ToastIcon"]).Texture = t.Icon;

			if(!lastToasts.Any(o => o.Id == t.Id && o.Icon == t.Icon)) {
				new Task(PopToast(w, 0.2f, t.Sound));
			} else {
				w.LocalRect = w.LocalRect.WithLeft(0);
				w.Visible = true;
			}
		});

		lastToasts = toasts.ToList();
	}

	/// <summary>
	/// Waits until the generic popup and the incident, employee and turn reports are all hidden,
	/// then plays the sound and slides the widget from one width left of its place to zero, easing
	/// in with t squared: halfway through it sits at -0.75 width. The last assignment lands it
	/// exactly at 0.
	/// </summary>
	IEnumerator PopToast(Widget w, float duration, AudioClip sound)
	{		
		IncidentReport ir = GameObjectExtensions.FindObjectOfType<IncidentReport>();
		EmployeeReport er = GameObjectExtensions.FindObjectOfType<EmployeeReport>();
		TurnReport et = GameObjectExtensions.FindObjectOfType<TurnReport>();		
	
		while(ModalManager.GenericPopup.Visible || ir.Visible || er.Visible || et.Visible) {
			yield return null;
		}
		
		float width = w.LocalRect.width;
		float startTime = Time.time;

		if(sound != null) {
			audio_source.PlayOneShot(sound);
		}
		
		w.LocalRect = w.LocalRect.WithLeft(-width);
		w.Visible = true;
		while(Time.time - startTime < duration) {
			float t = (Time.time - startTime) / duration;
			w.LocalRect = w.LocalRect.WithLeft(width * t * t - width);
			yield return null;
		}
		w.LocalRect = w.LocalRect.WithLeft(0);
	}

	/// <summary>
	/// Drops any toast with the same id before appending, so each id appears once and a replaced
	/// toast moves to the end of the list.
	/// </summary>
	void addToast(string id, string title, string text, Texture icon, AudioClip sound)
	{
		if(toasts.Any(t => t.Id == id)) {
			toasts = toasts.Where(t => t.Id != id).ToList();
		}
		toasts.Add(new Toast {
			Id = id,
			Title = title,
			Text = text,
			Icon = icon,
			Sound = sound
		});
		MakeToast();
	}

	void removeToast(string id)
	{
		toasts = toasts.Where(t => t.Id != id).ToList();
		MakeToast();
	}

	/// <summary>
	/// Set in Start; the static wrappers below go through it, so a StatusBar must have started
	/// before they are called.
	/// </summary>
	static StatusBar instance;
	public static void AddToast(string id, string title, string text, Texture icon, AudioClip sound = null)
	{
		instance.addToast(id, title, text, icon, sound);
	}

	public static void RemoveToast(string id) {
		instance.removeToast(id);
	}

}
