/*
 * Runs a step-by-step tutorial overlay, where each TutorialStep in the scene sets the text, which
 * widgets to hide, reveal, click or let through, and where the frame and arrows go. Show first
 * waits for an optional trigger, such as an energy drop, enough hazard reveals or a mitigation
 * popup closing. ShowDelayed then applies the step's delay, and DoShow builds the display. User
 * clicks reach the real widgets through label-styled proxy buttons on the top layer, and Continue
 * either moves to NextStep or calls Hide. Update calls Show again with onUpdate set when the
 * screen or camera changes, so the layout is redone without repeating one-time clicks, hooks or
 * delays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crucible;
using Crucible.Extensions;
using Crucible.UI.Widgets;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Names a widget inside the UserInterface on Owner, and each property read looks it up again.
/// Widget returns one match and Widgets returns every widget sharing WidgetName.
/// </summary>
[Serializable]
public class WidgetReference
{
	public GameObject Owner;
	public string WidgetName;

	public Crucible.UI.Widget Widget
	{
		get
		{
			return Owner.GetComponent<Crucible.UI.UserInterface>().GetWidget(WidgetName);
		}
	}

	public IEnumerable<Crucible.UI.Widget> Widgets
	{
		get
		{
			return Owner.GetComponent<Crucible.UI.UserInterface>().GetWidgets(WidgetName);
		}
	}
}

/// <summary>
/// Holds the settings for one tutorial step, and steps chain through NextStep. A null NextStep
/// marks the last step: its Continue button reads "Begin Playing" and Continue calls Hide.
/// </summary>
public class TutorialStep : MonoBehaviour
{
	public List<WidgetReference> WidgetsReferenced;
	public TutorialOrientation RelativePosition;
	public List<WidgetReference> WidgetsHidden;
	public List<WidgetReference> WidgetsRevealed;
	public List<WidgetReference> WidgetsClickedBefore;
	public List<WidgetReference> WidgetsClickedAfter;
	public GameObject ObjectToClick;
	public string Text;
	/// <summary>
	/// A value below 1 is replaced by 450 in SizePanel, and that value is written back into this
	/// field.
	/// </summary>
	public int Width;
	public int BottomMargin;
	public bool CenterFrameOnArrows;
	public bool HasSkip;
	public bool HasContinue;
	public bool ContinueOnPopupOK;
	public List<WidgetReference> WidgetsAllowed;
	public bool AllowedWidgetsContinue;
	public bool AllowMovement;
	public List<WidgetReference> RefreshWidgets;
	public TutorialStep NextStep;
	/// <summary>
	/// An axis strictly between 0 and 1 is a screen fraction for the frame's centre; any other
	/// value is a pixel position for its top-left corner.
	/// </summary>
	public Vector2 AbsolutePosition;
	/// <summary>
	/// Used both as the camera pan delay and as the deferral before the first display.
	/// </summary>
	public float ActivationDelay;

	/// <summary>
	/// Show checks these triggers in this order and uses only the first one that is set.
	/// </summary>
	public bool ActivateOnEnergySpent;
	public bool ActivateOnHazardReveals;
	public bool ActivateOnMitigationClose;
}

public class TutorialPanel : MonoBehaviour
{
	private Crucible.UI.UserInterface ui;
	private Game game;
	public Camera Camera;

	/// <summary>
	/// The delegates are kept so TrashHooks can unsubscribe the same instances.
	/// </summary>
	private Action<int> energyWatchdog;
	private Action<Hazard> hazardWatchdog;

	TutorialStep currentStep;

	Crucible.UI.Widgets.Label textLabel;
	Crucible.UI.Widgets.Button continueButton;
	Crucible.UI.Widgets.Button skipButton;
	Crucible.UI.Widget frame;
	Crucible.UI.Widgets.Image arrow;
	/// <summary>
	/// Overlay buttons added under Root; TrashProxies removes them on every Show and Hide.
	/// </summary>
	List<Crucible.UI.Widget> proxies = new List<Crucible.UI.Widget>();
	/// <summary>
	/// Every widget hidden by any step so far, shown again by Hide unless a later step revealed it.
	/// </summary>
	List<Crucible.UI.Widget> hiddenWidgets = new List<Crucible.UI.Widget>();
	List<Crucible.UI.Widgets.Image> extraArrows = new List<Crucible.UI.Widgets.Image>();

	public Texture UpArrow;
	public Texture DownArrow;
	public Texture LeftArrow;
	public Texture RightArrow;
	public bool Minigame;

	public Crucible.UI.Widget Root { get; private set; }

	public bool Visible
	{
		get
		{
			return ui.enabled;
		}
	}

	/// <summary>
	/// Caches the UserInterface on this object and the scene's Game before Start runs.
	/// </summary>
	void Awake()
	{
		ui = GetComponent<Crucible.UI.UserInterface>();
		game = GameObjectExtensions.FindObjectOfType<Game>();
	}

	/// <summary>
	/// Looks up the frame parts by widget name, so the UI must define Text, Continue, Skip, Frame
	/// and Arrow. Minigame mode has no CameraControl, so its pan is not read.
	/// </summary>
	void Start()
	{
		Root = ui.RootWidgets.First();
		textLabel = ui.GetWidget<Crucible.UI.Widgets.Label>("Text");
		continueButton = ui.GetWidget<Crucible.UI.Widgets.Button>("Continue");
		skipButton = ui.GetWidget<Crucible.UI.Widgets.Button>("Skip");
		frame = ui.GetWidget("Frame");
		arrow = ui.GetWidget<Crucible.UI.Widgets.Image>("Arrow");

		lastScreenSize = new Vector2(Screen.width, Screen.height);
		if(!Minigame)lastCameraPos = GameObjectExtensions.FindObjectOfType<CameraControl>().CurrentPan;
	}

	private Vector2 lastScreenSize;
	private Vector2 lastCameraPos;

	/// <summary>
	/// The stored size and pan only change after a relayout, so any change made while the panel was
	/// hidden triggers one on the first visible frame. Camera movement counts only for steps that
	/// allow movement.
	/// </summary>
	void Update()
	{
		Vector2 curScreenSize = new Vector2(Screen.width, Screen.height);
		Vector2 curCameraPos = Vector2.zero;
		if(!Minigame)
		curCameraPos = GameObjectExtensions.FindObjectOfType<CameraControl>().CurrentPan;

		if(ui.enabled && currentStep != null)
		{
			if(curScreenSize != lastScreenSize ||
				(currentStep.AllowMovement && curCameraPos != lastCameraPos)) 
			{
				Show(currentStep, true);
				lastScreenSize = curScreenSize;
				lastCameraPos = curCameraPos;
			}
		}
	}

	public void Show(TutorialStep step)
	{
		Show(step, false);
	}

	/// <summary>
	/// When onUpdate is true, this only redoes the layout. It skips the previous step's
	/// after-clicks, the popup hook, triggers, delay and before-clicks. While the tutorial shows,
	/// MaxHazardRevealPerAction is 2, and Hide sets it back to 3.
	/// </summary>
	public void Show(TutorialStep step, bool onUpdate)
	{
		if(!Minigame)
			game.Config.MaxHazardRevealPerAction = 2;

		if(currentStep != null && !onUpdate)
			ClickWidgets(currentStep.WidgetsClickedAfter);

		if(step.ContinueOnPopupOK && !onUpdate)
			GenericPopup.GlobalOKHook += Continue;

		frame.Visible = false;

		// If the component has a camera pan component, apply it!
		if(!Minigame)
		{
			CameraPan pan = step.GetComponent<CameraPan>();
			if(pan != null)
				pan.Apply(step.ActivationDelay);
		}

		// Drops any trigger still waiting from a previous step, so at most one energy or hazard
		// watchdog is live.
		TrashHooks();
		TrashProxies();

		if(step.ActivateOnEnergySpent && !onUpdate)
		{
			// The step fires the first time EnergyChanged reports 75 or less; TrashHooks
			// unsubscribes this handler before it shows the step.
			energyWatchdog = (e) =>
			{
				if(e <= 75)
				{
					TrashHooks();
					ShowDelayed(step, onUpdate);
				}
			};
			game.Player.EnergyChanged += energyWatchdog;
		}
		else if(step.ActivateOnHazardReveals && !onUpdate)
		{
			HazardDiscovery hd = GameObjectExtensions.FindObjectOfType<HazardDiscovery>();

			// Each reveal recounts hazards that are revealed and active. At 9 or more, the hook is
			// removed and the step waits for the next close of HazardDiscovery.
			hazardWatchdog = (h) =>
			{
				if(game.Hazards.Count(z => z.Revealed && z.Active) >= 9)
				{
					TrashHooks();
					hd.OnNextClose(() =>
					{
						ShowDelayed(step, onUpdate);
					});
				}	
			};
			game.HazardRevealed += hazardWatchdog;
		}
		else if(step.ActivateOnMitigationClose && !onUpdate)
		{
			// This close callback is not stored in a field, so TrashHooks does not cancel it.
			MitigationPopup mitigationPopup = GameObjectExtensions.FindObjectOfType<MitigationPopup>();
			mitigationPopup.OnNextClose(() =>
			{
				ShowDelayed(step, onUpdate);
			}); 
		}
		else
		{
			ShowDelayed(step, onUpdate);
		}
	}

	/// <summary>
	/// The delay applies only to a first display; relayouts from Update or proxies happen at once.
	/// </summary>
	private void ShowDelayed(TutorialStep step, bool onUpdate)
	{
		if(step.ActivationDelay > 0 && !onUpdate)
		{
			Task.DeferredCall(step.ActivationDelay, () => {
				DoShow(step, onUpdate);
			});
		}
		else
		{
			DoShow(step, onUpdate);
		}
	}

	private void DoShow(TutorialStep step, bool onUpdate)
	{
		currentStep = step;
		continueButton.Visible = step.HasContinue;
		skipButton.Visible = step.HasSkip;
		textLabel.Text = step.Text;
		continueButton.Text = step.NextStep == null ? "Begin Playing" : "Continue";

		frame.Visible = false;

		// Sizing waits two draws so the new text is applied. Positioning waits one more draw
		// because PositionPanel reads the frame size that SizePanel just set.
		frame.OnNextDraw(() => {
			frame.OnNextDraw(() => {
				SizePanel(step);
				frame.ForceRecursiveUpdate();
				frame.OnNextDraw(() => {
					PositionPanel(step);
					frame.ForceRecursiveUpdate();
				});
			});
		});

		Root.OnNextDraw(() => {
			frame.Visible = true;
		});

		// The list check avoids duplicates when several steps hide the same widget.
		foreach(var reference in step.WidgetsHidden)
		{
			Crucible.UI.Widget widg = reference.Widget;
			widg.Visible = false;

			if(!hiddenWidgets.Contains(widg))
				hiddenWidgets.Add(widg);
		}

		foreach(var reference in step.WidgetsRevealed)
		{
			Crucible.UI.Widget widg = reference.Widget;
			widg.Visible = true;

			hiddenWidgets.Remove(widg);
		}

		if(!onUpdate)
			ClickWidgets(step.WidgetsClickedBefore);

		// Proxies for WidgetsAllowed may advance the step, while those for RefreshWidgets only
		// trigger a relayout.
		CreateProxies(step.WidgetsAllowed, true);
		CreateProxies(step.RefreshWidgets, false);

		if(step.AllowMovement)
			GameObjectExtensions.FindObjectOfType<CameraControl>().ForceActive = true;

		// Builds a screen-space bounding box of the object's opaque meshes and covers it with a
		// hover button that forwards mouse messages to the object.
		if(step.ObjectToClick != null)
		{
			float minX = 10000000000f;
			float minY = 10000000000f;
			float maxX = -10000000000f;
			float maxY = -10000000000f;

			Transform[] targets = step.ObjectToClick.GetComponent<Highlighter>().Targets;

			IEnumerable<MeshFilter> meshes;

			// When the Highlighter has no targets, the object's own child meshes are used.
			if(targets.Length == 0)
				meshes = step.ObjectToClick.GetComponentsInChildren<MeshFilter>();
			else
				meshes = targets.SelectMany(t => t.GetComponentsInChildren<MeshFilter>());

			foreach(MeshFilter filter in meshes.Where(o => o.renderer != null && !o.renderer.material.shader.name.Contains("Transparent")))
			{
				// Only every third vertex is sampled for the bounds.
				for(int i = 0; i < filter.mesh.vertexCount; i += 3)
				{
					// Maps the vertex to world space by rotation, lossy scale and position instead
					// of the full transform matrix.
					Vector3 worldPoint = filter.transform.rotation * Vector3.Scale(filter.mesh.vertices[i], filter.transform.lossyScale) + filter.transform.position;

					Vector3 screenPoint = Camera.WorldToScreenPoint(worldPoint);
					// WorldToScreenPoint puts y = 0 at the bottom, while the GUI rect needs it at
					// the top.
					screenPoint.y = Screen.height - screenPoint.y;

					if(screenPoint.x < minX)
						minX = screenPoint.x;
					
					if(screenPoint.x > maxX)
						maxX = screenPoint.x;

					if(screenPoint.y < minY)
						minY = screenPoint.y;
					
					if(screenPoint.y > maxY)
						maxY = screenPoint.y;
				}
			}

			// A click sends OnMouseUpAsButton to the object and then advances. Enter and exit
			// events are forwarded so hover effects still run.
			HoverButton button = ScriptableObject.CreateInstance<HoverButton>();
			Rect pos = new Rect(minX, minY, maxX - minX, maxY - minY);
			button.Style = "label";
			button.LocalRect = pos;
			button.Layer = "top";
			button.Clicked += () => {
				step.ObjectToClick.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
				Continue();
			};
			button.MouseEntered += () => {
				step.ObjectToClick.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
			};
			button.MouseExited += () => {
				step.ObjectToClick.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
			};
			Root.AddChild(button);
			proxies.Add(button);
		}

		ui.enabled = true;
		frame.Visible = true;
	}

	/// <summary>
	/// Only Button and Toggle widgets are clicked; other widget types are skipped.
	/// </summary>
	private void ClickWidgets(IEnumerable<WidgetReference> e)
	{
		foreach(var r in e)
		{
			Crucible.UI.Widget w = r.Widget;
			if(w is Button)
				((Button)w).Click();
			else if (w is Toggle)
				((Toggle)w).Click();
		}
	}

	/// <summary>
	/// Frees the camera and turns off every highlight flag on the clicked object, which must then
	/// carry a Highlighter. It removes the popup hook before showing the next step or hiding.
	/// </summary>
	void Continue()
	{
		if(!Minigame)
			GameObjectExtensions.FindObjectOfType<CameraControl>().ForceActive = false;
		
		if(currentStep.ObjectToClick != null) 
		{
			Highlighter highlighter = currentStep.ObjectToClick.GetComponent<Highlighter>();

			highlighter.On = false;
			highlighter.GlowyOn = false;
			highlighter.WarningOn = false;
			highlighter.ApplyHighlight(false);
		}

		if(currentStep.ContinueOnPopupOK)
			GenericPopup.GlobalOKHook -= Continue;

		if(currentStep.NextStep == null)
			Hide();
		else
			Show(currentStep.NextStep);
	}

	/// <summary>
	/// Undoes what the steps set up: it restores the hazard limit, camera control, after-clicks,
	/// hooks, proxies and hidden widgets.
	/// </summary>
	public void Hide()
	{
		if(!Minigame)
		{
			game.Config.MaxHazardRevealPerAction = 3;
			GameObjectExtensions.FindObjectOfType<CameraControl>().ForceActive = false;
		}

		if(currentStep != null)
			ClickWidgets(currentStep.WidgetsClickedAfter);

		GenericPopup.GlobalOKHook -= Continue;

		TrashHooks();
		TrashProxies();
		ui.enabled = false;

		foreach(var w in hiddenWidgets)
			w.Visible = true;
		hiddenWidgets.Clear();
	}

	/// <summary>
	/// For each visible matching widget, waits one draw so ScreenRect is current, then places a
	/// top-layer button over it. The button's rect is offset by the nearest ScrollView ancestor's
	/// top-left.
	/// </summary>
	void CreateProxies(IEnumerable<WidgetReference> widgets, bool allowContinue)
	{
		IEnumerable<Crucible.UI.Widget> allowed = widgets.SelectMany(r => r.Widgets);
		foreach(var w in allowed)
		{
			if(!w.Visible)
				continue;
			w.OnNextDraw(() =>
				{
					Rect r = w.ScreenRect;
				
					Button button = ScriptableObject.CreateInstance<Button>();
					button.LocalRect = r;
					button.Style = "label";
					button.Layer = "top";

					ScrollView sv = w.Ancestors.OfType<ScrollView>().FirstOrDefault();
					if(sv != null)
					{
						button.LocalRect = button.LocalRect.WithOffset(sv.ScreenRect.GetTopLeft());
					}

					Button b = w as Button;
					Toggle t = w as Toggle;

					// Clicking forwards to the real widget, then either advances or calls
					// Show(currentStep, true), which rebuilds all proxies. Widgets that are
					// neither buttons nor toggles get a proxy with no click handler.
					if(b != null)
						button.Clicked += () => {
							b.Click();

							if(currentStep.AllowedWidgetsContinue && allowContinue)
								Continue();
							else
								Show(currentStep, true);
						};

					if(t != null)
						button.Clicked += () => {
							t.Click();

							if(currentStep.AllowedWidgetsContinue && allowContinue)
								Continue();
							else
								Show(currentStep, true);
						};
					
					Root.AddChild(button);
					proxies.Add(button);
				
				});
		}
	}

	void TrashHooks()
	{
		if(energyWatchdog != null)
		{
			game.Player.EnergyChanged -= energyWatchdog;
			energyWatchdog = null;
		}

		if(hazardWatchdog != null)
		{
			game.HazardRevealed -= hazardWatchdog;
			hazardWatchdog = null;
		}
	}

	void TrashProxies()
	{
		proxies.Each(p => Root.RemoveChild(p));
		proxies.Clear();
	}

	/// <summary>
	/// Clears the extra arrows from the last layout and places the frame. Centered ends here;
	/// Absolute sets a position but still goes on to arrows if widgets are referenced. For example,
	/// x = 0.5 on a 1920-pixel screen with a 450-pixel frame gives 960 - 225 = 735.
	/// </summary>
	void PositionPanel(TutorialStep step)
	{
		// Remove extra arrows.
		foreach(Crucible.UI.Widgets.Image img in extraArrows)
			frame.RemoveChild(img);
		extraArrows.Clear();
		arrow.Visible = false;

		if(step.RelativePosition == TutorialOrientation.Centered)
		{
			frame.HAlign = Crucible.UI.HorizontalAlignment.Center;
			frame.VAlign = Crucible.UI.VerticalAlignment.Middle;
			arrow.Visible = false;
			return;
		}

		if(step.RelativePosition == TutorialOrientation.Absolute)
		{
			Vector2 pos = step.AbsolutePosition;
			if(pos.x > 0 && pos.x < 1)
			{
				float x = pos.x * Screen.width;
				pos.x = x - frame.LocalRect.width / 2;
			}

			if(pos.y > 0 && pos.y < 1)
			{
				float y = pos.y * Screen.height;
				pos.y = y - frame.LocalRect.height / 2;
			}

			frame.LocalRect = frame.LocalRect.WithPosition(pos);
		}

		// The first referenced widget uses the shared arrow and decides where the frame goes, and
		// the others only get extra arrows.
		IEnumerable<Crucible.UI.Widget> widgets = step.WidgetsReferenced.Select(r => r.Widget);
		Crucible.UI.Widget target = widgets.FirstOrDefault();
		
		if(target == null)
			return;

		frame.HAlign = Crucible.UI.HorizontalAlignment.Left;
		frame.VAlign = Crucible.UI.VerticalAlignment.Top;
		arrow.Visible = true;

		SetupWidgetArrow(target, step.RelativePosition, true);

		foreach(Crucible.UI.Widget t in widgets.Skip(1))
		{
			SetupWidgetArrow(t, step.RelativePosition, false);
		}

		// Moves the frame so its centre sits at the average centre of its visible images. Each
		// image is then shifted back by diff so it points at the same spot on screen. With xMin
		// 100, width 400 and an average of 300, the new xMin is 200 and diff.x is -100.
		if(step.CenterFrameOnArrows)
		{
			IEnumerable<Crucible.UI.Widgets.Image> images = frame.Children.OfType<Crucible.UI.Widgets.Image>().Where(i => i.Visible);

			Vector2 diff = Vector2.zero;

			if(step.RelativePosition == TutorialOrientation.Above || step.RelativePosition == TutorialOrientation.Below)
			{
				var avg = images.Sum(a => a.LocalRect.center.x) / images.Count();

				diff = new Vector2(frame.LocalRect.xMin, 0);
				frame.LocalRect = frame.LocalRect.WithLeft(avg + frame.LocalRect.xMin - frame.LocalRect.width / 2);
				diff.x -= frame.LocalRect.xMin;

			}
			else
			{
				var avg = images.Sum(a => a.LocalRect.center.y) / images.Count();

				diff = new Vector2(0, frame.LocalRect.yMin);
				frame.LocalRect = frame.LocalRect.WithTop(avg + frame.LocalRect.yMin - frame.LocalRect.height / 2);
				diff.y -= frame.LocalRect.yMin;

			}

			images.Each(a =>
				a.LocalRect = a.LocalRect.WithPosition(a.LocalRect.GetTopLeft() + diff)
			);
		}
	}

	/// <summary>
	/// The arrow texture points toward the target, so Left uses RightArrow. The arrow's local rect
	/// centres it on the target's midpoint relative to the frame. For Left, a target at xMin 500, a
	/// 450-pixel frame and a 32-pixel arrow put the frame at x = 500 - 450 - 32 + 8 = 26.
	/// </summary>
	private void SetupWidgetArrow(Crucible.UI.Widget target, TutorialOrientation orientation, bool primary)
	{
		Crucible.UI.Widgets.Image img = arrow;
		if(!primary)
		{
			img = ScriptableObject.CreateInstance<Crucible.UI.Widgets.Image>();
			extraArrows.Add(img);
			frame.AddChild(img);
		}

		switch(orientation)
		{
			case TutorialOrientation.Left:
				img.Texture = RightArrow;
				// Only the primary arrow moves the frame. Side placements keep y at 0 or more, and
				// above or below placements keep the frame's right edge on screen.
				if(primary)
				{
					frame.LocalRect = frame.LocalRect.WithPosition(
						target.ScreenRect.xMin - frame.LocalRect.width - img.TextureSize.x + 8,
						Mathf.Max(0, target.ScreenRect.yMin + (target.ScreenRect.height - frame.LocalRect.height) / 2)
					);
				}
				img.LocalRect = new Rect(
					frame.LocalRect.width - 21,
					target.ScreenRect.yMin + target.ScreenRect.height / 2 - frame.LocalRect.yMin - img.TextureSize.y / 2,
					img.TextureSize.x,
					img.TextureSize.y
				);
				break;
			case TutorialOrientation.Right:
				img.Texture = LeftArrow;
				if(primary)
				{
					frame.LocalRect = frame.LocalRect.WithPosition(
						target.ScreenRect.xMax + img.TextureSize.x - 8,
						Mathf.Max(0, target.ScreenRect.yMin + target.ScreenRect.height / 2 - frame.LocalRect.height / 2)
					);
				}
				img.LocalRect = new Rect(
					19 - img.TextureSize.x,
					target.ScreenRect.yMin + target.ScreenRect.height / 2 - frame.LocalRect.yMin - img.TextureSize.y / 2,
					img.TextureSize.x,
					img.TextureSize.y
				);
				break;
			case TutorialOrientation.Above:
				img.Texture = DownArrow;
				if(primary)
				{
					frame.LocalRect = frame.LocalRect.WithPosition(
						Mathf.Min(Screen.width - frame.LocalRect.width, target.ScreenRect.xMin + (target.ScreenRect.width - frame.LocalRect.width) / 2),
						target.ScreenRect.yMin - frame.LocalRect.height - img.TextureSize.y + 4
					);
				}
				img.LocalRect = new Rect(
					target.ScreenRect.xMin + target.ScreenRect.width / 2 - frame.LocalRect.xMin - img.TextureSize.x / 2, 
					frame.LocalRect.height - 19,
					img.TextureSize.x,
					img.TextureSize.y
				);
				break;
			case TutorialOrientation.Below:
				img.Texture = UpArrow;
				if(primary)
				{
					frame.LocalRect = frame.LocalRect.WithPosition(
						Mathf.Min(Screen.width - frame.LocalRect.width, target.ScreenRect.xMin + (target.ScreenRect.width - frame.LocalRect.width) / 2),
						target.ScreenRect.yMax + img.TextureSize.y - 4
					);
				}
				img.LocalRect = new Rect(
					target.ScreenRect.xMin + target.ScreenRect.width / 2 - frame.LocalRect.xMin - img.TextureSize.x / 2, 
					19 - img.TextureSize.y,
					img.TextureSize.x,
					img.TextureSize.y
				);
				break;
		}

	}

	/// <summary>
	/// The label is measured 75 pixels narrower than the frame, and the height adds BottomMargin
	/// plus 70. For example, Width 0 becomes 450, the label is measured at 375, and a 100-pixel
	/// text with margin 10 gives a height of 180.
	/// </summary>
	void SizePanel(TutorialStep step)
	{
		if(step.Width < 1)
			step.Width = 450;

		int w = step.Width - 75;

		float height = textLabel.ComputeHeight(w);

		frame.LocalRect = frame.LocalRect.WithSize(step.Width, height + step.BottomMargin + 70);
	}

	void Continue_Clicked()
	{
		Continue();
	}
	
	/// <summary>
	/// Ends the whole tutorial whatever steps remain.
	/// </summary>
	void Skip_Clicked()
	{
		Hide();
	}
}
