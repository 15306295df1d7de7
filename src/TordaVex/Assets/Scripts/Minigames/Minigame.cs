/*
 * Runs one hazard-inspection round. Start activates a random set of scene conditions as hazards
 * and builds a shuffled checklist of real and filler entries. The player then uses three modes
 * (orbiting the model, watching animations with scripted camera moves, or reading talk texts) to
 * decide which entries to tick. End slides the checklist back in and locks it, and SetupReview
 * colours each row and explains the hazards. Camera moves, widget slides and delayed calls all run
 * as Task coroutines, and each mode switch stops the ones it replaces.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Crucible;
using Crucible.Extensions;
using Crucible.UI;
using Crucible.UI.Widgets;
 
public class Minigame : MonoBehaviour
{
    public string Title;
    public string Intro;
    /// <summary>
    /// Upper limit on hazards chosen in Start. The rule that keeps only one SequenceState hazard
    /// can leave fewer.
    /// </summary>
    public int MaxHazards = 5;

    public Camera Camera;
    public Transform ObjectRoot;
    public Transform Sequencer;
    public Transform Conditions;
    public Transform TalkTargets;
    public Transform Observation;

    List<ChecklistOption> options;

    public string LevelId;
    public string[] FillerHazards;


    GenericPopup popup;
    UserInterface ui;
    /// <summary>
    /// Set by a mouse press outside the UI and cleared on release. Update orbits the camera only
    /// while this and enableOrbit are both true.
    /// </summary>
    bool isDragging;

    Toggle inspectToggle;
    Toggle observeToggle;
    Toggle talkToggle;
    /// <summary>
    /// Position in the first TalkTarget's Texts that DoTalk shows next. It wraps to 0 after the
    /// last text.
    /// </summary>
    int currentTalkTargetIndex;

    /// <summary>
    /// One checklist row: its text, whether it is an active hazard, the hazard's images and which
    /// of the three modes can reveal it, plus the row widgets bound when the checklist is built.
    /// </summary>
    public class ChecklistOption
    {
        public string Text;
        public bool Correct;
        public string CorrectReason;
        public Texture HazardImage;
        public Texture FixedImage;
        public bool Inspectable;
        public bool Observable;
        public bool Involvable;
        public Toggle Toggle;
        public Widget Highlight;
        public Button WhyButton;

        public ChecklistOption(string Text, bool Correct, string CorrectReason, Texture hazardImage, Texture fixedImage, bool inspectable, bool observable, bool involvable)
        {
            this.Text = Text;
            this.Correct = Correct;
            this.CorrectReason = CorrectReason;
            this.HazardImage = hazardImage;
            this.FixedImage = fixedImage;
            this.Inspectable = inspectable;
            this.Observable = observable;
            this.Involvable = involvable;
        }
    }

    Widget helpText;
    Widget talkPopup;
    Widget talkText;
    Image talkImage;
    Widget hazardInfo;
    Image hazardImage;
    Image fixedImage;
    Widget correctnessText;
    Widget reasonText;
    Image inspectImage;
    Image observeImage;
    Image involveImage;

    /// <summary>
    /// Camera pose captured in Start before any camera move. SwitchToInspection always slides back
    /// to it.
    /// </summary>
    TransformState inspectionCameraState;

    /// <summary>
    /// Caches the popup, tutorial and named widgets that the later handlers use, and wires the talk
    /// and close buttons.
    /// </summary>
    void Awake()
    {
        ui = GetComponent<UserInterface>();

        popup = FindObjectOfType<GenericPopup>();
		tutorial = FindObjectOfType<Tutorial>();

        inspectToggle = ui.GetWidget<Toggle>("InspectToggle");
        observeToggle = ui.GetWidget<Toggle>("ObserveToggle");
        talkToggle = ui.GetWidget<Toggle>("TalkToggle");
        ui.GetWidget<Button>("TalkButton").Clicked += DoTalk;
        // talkPopup is assigned a few lines below. This lambda reads it only when clicked, so the
        // order is harmless.
        ui.GetWidget<Button>("CloseButton").Clicked += () => talkPopup.Visible = false;

        talkPopup = ui.GetWidget("TalkPopup");
        talkText = ui.GetWidget("TalkText");
        talkImage = ui.GetWidget<Image>("TalkImage");
        hazardInfo = ui.GetWidget("HazardInfo");
        hazardImage = ui.GetWidget<Image>("HazardImage");
        fixedImage = ui.GetWidget<Image>("FixedImage");
        correctnessText = ui.GetWidget("CorrectnessText");
        reasonText = ui.GetWidget("ReasonText");
        inspectImage = ui.GetWidget<Image>("InspectImage");
        observeImage = ui.GetWidget<Image>("ObserveImage");
        involveImage = ui.GetWidget<Image>("InvolveImage");
    }

    // Hack: so the tutorial is only shown once between scenario loads
    private static bool tutorialShown = false;

    public void Start()
    {
		// the checklist always holds 10 entries.
		var checklistSize = 10;

		// designer configured hazards
		var designerMaxHazards = this.MaxHazards;

        ui.GetWidget("CorrectText").Visible = false;

		// set up conditions
        var conditions = Conditions.GetComponentsInChildren<Condition>();
        // Every condition is switched off first, so only the set chosen below ends up active.
        conditions.Each(c => c.Activate(false));

		// Conditions flagged AlwaysActivate come first, in child order, up to MaxHazards. For
		// example, with MaxHazards 5 and three flagged, all three are taken.
		Condition[] realHazards =
			conditions.Where(x => x.AlwaysActivate)
				.Take (designerMaxHazards)  // the number of configured hazards
				.ToArray ();

		if(realHazards.Length < designerMaxHazards)
			realHazards = realHazards.Concat (conditions.Except (realHazards).Shuffle ().Take (designerMaxHazards-realHazards.Length)).ToArray ();

		// keep at most one hazard that changes the model state
		while(realHazards.Count(x =>  (x.gameObject.GetComponent<SequenceState> () != null)) > 1)
		{
			// Each pass drops the first SequenceState hazard. Half the time it swaps in the first
			// unchosen condition without one, otherwise the hazard count shrinks by one. The loop
			// ends once at most one SequenceState hazard remains.
			var unsequencedConditions = conditions.Except (realHazards).Where(x => x.gameObject.GetComponent<SequenceState> () == null);
			var temphazards = realHazards.ToList ();
			temphazards.RemoveAt (temphazards.FindIndex(x => (x.gameObject.GetComponent<SequenceState> () != null)));
			if(unsequencedConditions.Count () > 0 && UnityEngine.Random.value < 0.5f)
			{
				temphazards.Add (unsequencedConditions.First ());
			}
			realHazards = temphazards.ToArray ();
		}

        // Every chosen hazard is activated before any PostActivate runs, so each PostActivate call
        // happens with the whole set already active.
        foreach (var c in realHazards)
            c.Activate(true);
        foreach (var c in realHazards)
            c.PostActivate();

		#region Set up the checklist

        // from the non-hazards , add enough to fill up the checklist
		var suspiciousStuff = conditions.Except (realHazards).Shuffle ().ToArray ();

		// build info for those user toggles
		var optionPrefix = "${Inspection/"+LevelId+"/";

        // Real hazards become checklist options marked Correct, with a matching Why key and the
        // condition's images and mode flags.
        var hazardOptions = realHazards.Select(c => new ChecklistOption(optionPrefix + "Hazard/" + c.name + "}", true, optionPrefix + "Why/" + c.name + "}", c.HazardImage, c.FixedImage, c.Inspectable, c.Observable, c.Involvable));
		// Fillers are drawn from the designer's FillerHazards plus the names of inactive
		// conditions, and there are only enough to bring the list to 10. With 5 hazards, 5 fillers
		// are taken.
		var fillerTexts = FillerHazards.Concat (suspiciousStuff.Select (c => optionPrefix + "Hazard/"+c.name+"}")).Shuffle ().Take (checklistSize - hazardOptions.Count());
        // Fillers are never correct and carry no reason, images or mode flags. SetupReview relies
        // on this when it marks them red and shows the "why not" popup.
        var fillerOptions = fillerTexts.Select(f => new ChecklistOption(f, false, string.Empty, null, null, false, false, false)).ToArray();

        // set targets for talking
        var targets = TalkTargets.GetComponentsInChildren<TalkTarget>();
        foreach (var target in targets) {
            // Every talk target gets its own shuffled list of talk keys for the active hazards
            // only, so talking hints only at real hazards.
            target.Texts = realHazards.Select (c => optionPrefix + "TalkText/" + c.name + "}").Shuffle ().ToArray();
        }

        options = hazardOptions.Concat(fillerOptions).Shuffle().ToList();
        // For each option, the callback gets the created widget, stored as the option's Toggle,
        // and a name lookup from which its WhyButton and ErrorHighlight are taken. SetupReview
        // later reads all three.
        ui.GetWidget("ChecklistItem").ExpandDown(options, 5f,
            (w, o, d) =>
            {
                o.Toggle = (w as Toggle);
                w.Text = o.Text;
                o.WhyButton = d["WhyButton"] as Button;
                o.Highlight = d["ErrorHighlight"];
            });

		ui.GetWidget("Title").Text = Title;
		#endregion

		#region Set up the 3d objects

        ui.enabled = true;
        inspectionCameraState = new TransformState(Camera.transform);
        // Each sequence is played and stepped once, then all are stopped without switching to the
        // observation view.
        foreach (var animSequence in Sequencer.GetComponents<AnimationSequenceClass>())
        {
            animSequence.Play();
            animSequence.Update();
        }
        StopAnimation(false);
        // Starts in inspection mode, with orbit on and the camera sliding to the pose captured
        // above.
        SwitchToInspection();
        #endregion


        // Copies the static flag before it is set below, so the popup callback sees its value at
        // load time. The tutorial is enabled after the first intro only.
        bool boundTutorialShown = tutorialShown;

        popup.Show("${Inspection/Intro/TitlePrefix}"+Title, Intro,
            () => { tutorial.enabled = !boundTutorialShown; });

		tutorialShown = true;
    }

    /// <summary>
    /// Moves the round into review. It hides the action bar, retitles the checklist, shifts it one
    /// screen width to the right and slides it to x = -12, running SetupReview when the slide ends.
    /// exitOnFinish makes the next Finish click leave the scene.
    /// </summary>
    public void End() {
        exitOnFinish = true;
        SwitchToInspection();

        ui.GetWidget("ActionBar").Visible = false;

        ui.GetWidget("Checklist").Text = "${Inspection/ChecklistReview/Title}";
        ui.GetWidget("ChecklistText").Text = "${Inspection/ChecklistReview/Text}";

        Widget checklist = ui.GetWidget("Checklist");
        checklist.HAlign = Crucible.UI.HorizontalAlignment.Left;
        checklist.LocalRect = checklist.LocalRect.WithLeft(checklist.LocalRect.xMin + Screen.width);
        SlideWidgetHorizontal(
            checklist, -12f, .5f, 
            SetupReview
        );
    }

    /// <summary>
    /// Clears every hazard from the model, locks the player's choices and marks each ticked or
    /// correct row for review.
    /// </summary>
    private void SetupReview() {
        //begin by removing the 3d hazards.
        Condition[] conditions = Conditions.GetComponentsInChildren<Condition>();
        conditions.Each(c => c.Activate(false));

        // Only conditions carrying a ModelStateSplitDriver get PostActivate again, now with
        // everything inactive.
        foreach (var o in Conditions.GetComponentsInChildren<ModelStateSplitDriver>()) {
            o.gameObject.GetComponent<Condition>().PostActivate();
        }

        //Highlight the chosen and the correct hazards, green where the user was right and red where not. Allow them to see the reason each is correct.
        ui.GetWidget("FinishButton").Text = "${Inspection/Finish_Review}";
        ui.GetWidget("CorrectText").Visible = true;

        foreach (var o in options) {
            var userOption = o.Toggle;
            bool oldState = userOption.State;
            // Any later change snaps the toggle back to the state it had when review began, so
            // answers cannot be edited.
            userOption.Changed += (s) => {
                if (s != oldState) {
                    userOption.State = oldState;
                }
            };

            // Rows that were neither ticked nor correct stay unmarked. A ticked hazard turns
            // green, while a ticked filler or an unticked hazard turns red, because the toggle
            // state differs from Correct.
            if (userOption.State || o.Correct) {
                // Values are copied into locals for the click handler below.
                var correct = o.Correct;
                var reason = o.CorrectReason;
                var hazardTexture = o.HazardImage;
                var fixedTexture = o.FixedImage;
                var inspectable = o.Inspectable;
                var observable = o.Observable;
                var involvable = o.Involvable;

                o.Highlight.Visible = true;
                o.Highlight.BGColor = userOption.State == correct ? new Color(0, 1, 0, 40f / 255f)
                                                        : new Color(1, 0, 0, 40f / 255f);

                o.WhyButton.Visible = true;
                o.WhyButton.Clicked += () => {
                    // Fillers have no reason or images, so they get a generic popup and the info
                    // panel is hidden.
                    if (!correct)
                    {
                        hazardInfo.Visible = false;
                        popup.Show("${Inspection/Why/Title}", "${Inspection/Why_Not}", () => { });
                    }
                    else
                    {
                        hazardImage.Texture = hazardTexture;
                        fixedImage.Texture = fixedTexture;
                        // Uses the state captured at review start, which the lock above keeps
                        // equal to the current one.
                        correctnessText.Text = oldState ? "${Inspection/HazardInfo/Correct}" : "${Inspection/HazardInfo/Incorrect}";
                        reasonText.Text = reason;
                        // Each mode icon is shown enabled or disabled, depending on whether that
                        // mode can reveal this hazard.
                        inspectImage.Texture = inspectable ? Resources.Load("UI/Textures/Button_InspectEquipment") as Texture : Resources.Load("UI/Textures/Button_InspectEquipment_Disabled") as Texture;
                        observeImage.Texture = observable ? Resources.Load("UI/Textures/Button_ObserveOperations") as Texture : Resources.Load("UI/Textures/Button_ObserveOperations_Disabled") as Texture;
                        involveImage.Texture = involvable ? Resources.Load("UI/Textures/Button_InvolveWorker") as Texture : Resources.Load("UI/Textures/Button_InvolveWorker_Disabled") as Texture;
                        hazardInfo.Visible = true;
                    }
                };
            }
        }
    }

    /// <summary>
    /// Handles camera orbit and the end of animation playback each frame.
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonUp(0))
            isDragging = false;
        if (isDragging && enableOrbit)
            Camera.transform.RotateAround(ObjectRoot.position, Vector3.up, Input.GetAxisRaw("Mouse X") * 8);

        // When playback was started and no sequence is still playing, animation has finished on
        // its own. The animation is stopped and the view returns to observation.
        if (!Sequencer.GetComponentsInChildren<AnimationSequenceClass>().Any(s => s.IsPlaying) && animPlaying)
        {
            animPlaying = false;
            StopAnimation(true);
        }

        // A press over the UI never starts an orbit drag. Release and orbit above still run.
        if (UserInterface.ContainsMouse())
            return;
        if (Input.GetMouseButtonDown(0))
            isDragging = true;
    }
	
	Tutorial tutorial;

    bool enableOrbit;
    bool exitOnFinish;

    /// <summary>
    /// Before review, it asks for confirmation and only the yes branch calls End. After End, it
    /// loads scene index 0.
    /// </summary>
    void FinishButton_Clicked() {
        if (!exitOnFinish) {
            popup.Show("${Inspection/Finish/Popup/Title}",
                "${Inspection/Finish/Popup/Text}",
                delegate {
                    this.End();
                },
                //No
                delegate {
                });
            return;
        }

        Application.LoadLevel(0);
    }

    void DoneButton_Clicked() {
        hazardInfo.Visible = false;
    }

	bool animPlaying = false;
	Task observeTask;

	/// <summary>
	/// Plays the scene's animation sequences and moves the camera through the
	/// observation keys in name order; stops them again if already playing.
	/// </summary>
    void WatchButton_Clicked() {
        if (talkMode) {
            DoTalk();
        } else {
            if (!animPlaying) {
                foreach (var animSequence in Sequencer.GetComponents<AnimationSequenceClass>()) {
                    animSequence.Play();
                }
                animPlaying = true;

                var keys = Observation.GetComponentsInChildren<ObservationKey>().OrderBy(k => k.name).Select(k => k);

                // nextKey is declared first so the lambda can call itself. Each call takes the
                // next key by name, waits its Time, then slides the camera to its Snapshot over
                // TransitionLength and passes nextKey as the completion. Each delay therefore
                // starts after the previous move ends. For example, with A (Time 2,
                // TransitionLength 1) and B (Time 3), B's move begins at about 6 seconds.
                Action nextKey = null;
                nextKey = () => {
                    var k = keys.FirstOrDefault();
                    if (k != null) {
                        // keys is rebound to skip the taken key, so the next call sees the rest.
                        // The chain ends when none remain.
                        keys = keys.Skip(1);
                        observeTask = Task.DeferredCall(k.Time, () => {
                            MoveCamera(k.GetComponent<Snapshot>(), nextKey, k.TransitionLength);
                        });
                    }
                };
                nextKey();
            } else {
                StopAnimation(true);
            }
        }
    }

    /// <summary>
    /// Halts sequences, the pending observation delay and any camera slide. Stopping the slide
    /// drops its completion, which also ends a running nextKey chain.
    /// </summary>
    void StopAnimation(bool switchToObservation) {
        animPlaying = false;
        foreach (var animSequence in Sequencer.GetComponents<AnimationSequenceClass>()) {
            animSequence.Stop();
        }
        if (observeTask != null) observeTask.Stop();
        if (cameraTask != null) cameraTask.Stop();

        observeTask = null;

        if (switchToObservation)
            SwitchToObservation();
    }

    IEnumerator PlayAnimationSequence(AnimationClip[] seq) {
        yield return null;
    }


    /// <summary>
    /// The three toggle handlers each set their own toggle on and the other two off, so the toggles
    /// act as one choice.
    /// </summary>
    void InspectToggle_Clicked() {
        inspectToggle.State = true;
        observeToggle.State = false;
        talkToggle.State = false;
        SwitchToInspection();
    }

    void ObserveToggle_Clicked() {
        observeToggle.State = true;
        inspectToggle.State = false;
        talkToggle.State = false;
        SwitchToObservation();

        // Starts playback right away, or stops it if it is already running, which switches the
        // view back to observation.
        WatchButton_Clicked();
    }

    void TalkToggle_Clicked() {
        talkToggle.State = true;
        inspectToggle.State = false;
        observeToggle.State = false;
        SwitchToTalk();
    }

    void InspectToggle_Changed(bool on) {
    }

    void ObserveToggle_Changed(bool on) {
    }

    void TalkToggle_Changed(bool on) {
    }

    void TalkOkButton_Clicked() {
        talkPopup.Visible = false;
    }

	bool talkMode;

    /// <summary>
    /// Turns orbit on, leaves talk mode and stops playback, then slides back to the start pose over
    /// 0.5 seconds. Dragging is reset so orbit needs a fresh press.
    /// </summary>
    void SwitchToInspection() {
        inspectToggle.State = true;
        ui.GetWidget("HelpText").Text = "${Inspection/Action/Inspect/Text}";

        enableOrbit = true;
        talkPopup.Visible = false;
		talkMode = false;

        StopAnimation(false);
        MoveCamera(inspectionCameraState, () => { }, .5f);

        isDragging = false;
    }

    void SwitchToObservation() {
        observeToggle.State = true;
        ui.GetWidget("HelpText").Text = "${Inspection/Action/Observe/Text}";
        enableOrbit = false;
		talkMode = false;

        talkPopup.Visible = false;
        // Slides to the Snapshot on the Observation root. Unlike inspection, it does not stop
        // playback.
        MoveCamera(Observation.GetComponent<Snapshot>(), () => { }, .5f);
    }

    void SwitchToTalk() {
        talkToggle.State = true;
        ui.GetWidget("HelpText").Text = "${Inspection/Action/Talk/Text}";
        enableOrbit = false;
		// With talkMode set, the Watch button advances the talk text instead of playing
		// animations.
		talkMode = true;

        DoTalk();
    }

    /// <summary>
    /// Only the first TalkTarget is read. Texts cycle: with 3 texts, the index goes 0, 1, 2, then
    /// back to 0.
    /// </summary>
    void DoTalk() {
        var target = TalkTargets.GetComponentsInChildren<TalkTarget>().First();
        talkText.Text = target.Texts[currentTalkTargetIndex++];
        if (currentTalkTargetIndex >= target.Texts.Length) currentTalkTargetIndex = 0;
        talkImage.Texture = GetTalkImage();
        talkPopup.Visible = false;

        // Stops playback and any camera slide without changing view, then shows the popup.
        StopAnimation(false);
        talkPopup.Visible = true;
    }

    /// <summary>
    /// Both overloads only pick the pose source and forward to MoveCameraTo.
    /// </summary>
    void MoveCamera(Snapshot snap, Action completion, float duration) {
        MoveCameraTo(snap.LocalPosition, snap.LocalRotation, completion, duration);
    }

    void MoveCamera(TransformState state, Action completion, float duration) {
        MoveCameraTo(state.Position, state.Rotation, completion, duration);
    }

    void MoveCameraTo(Vector3 position, Quaternion rotation, Action completion, float duration) {
        // Only one slide drives the camera at a time. The replaced slide's completion never runs.
        if (cameraTask != null) cameraTask.Stop();

        cameraTask = new Task(SlideTransform(Camera.transform, position, rotation, duration, completion));
    }

    private Task cameraTask;

    /// <summary>
    /// Moves linearly and slerps rotation by t = elapsed / duration. For example, at 0.25 seconds
    /// into a 0.5 second slide, t = 0.5 and the camera is halfway there. It stops early once within
    /// 0.01 of the target in squared distance, rotation axis and angle, then snaps to the exact
    /// pose and calls completion. A zero duration snaps at once.
    /// </summary>
    private IEnumerator SlideTransform(Transform o, Vector3 p1, Quaternion r1, float duration, Action completion) {
        var p0 = o.position;
        var r0 = o.rotation;
        var dx = p1 - p0;
        var t0 = Time.time;

        float r1angle;
        Vector3 r1axis;
        r1.ToAngleAxis(out r1angle, out r1axis);

        while (Time.time - t0 < duration) {
            float rangle;
            Vector3 raxis;
            o.rotation.ToAngleAxis(out rangle, out raxis);
            if (Vector3.SqrMagnitude(p1 - o.position) < .01f &&
               Vector3.SqrMagnitude(raxis - r1axis) < .01f &&
               Mathf.Abs(rangle - r1angle) < .01f) break;

            var t = (Time.time - t0) / duration;
            o.position = p0 + dx * t;
            o.rotation = Quaternion.Slerp(r0, r1, t);

            yield return null;
        }
        o.position = p1;
        o.rotation = r1;

        if (completion != null)
            completion();
    }

    /// <summary>
    /// Running interpolations keyed by their step delegate. Interpolate consults it when exclusive
    /// is set.
    /// </summary>
    private Dictionary<Action<float>, Task> tasks = new Dictionary<Action<float>, Task>();

    private void Interpolate(Action<float> f, float duration, bool exclusive, Action continuation) {
        if (exclusive && tasks.ContainsKey(f) && tasks[f] != null) tasks[f].Stop();
        tasks[f] = new Task(DoInterpolate(f, duration, continuation));
    }

    /// <summary>
    /// Calls f with t from 0 toward 1 each frame, then calls f(1) so the end state is exact even
    /// when the last frame's t is below 1.
    /// </summary>
    private IEnumerator DoInterpolate(Action<float> f, float duration, Action continuation) {
        var t0 = Time.time;
        while (Time.time - t0 < duration) {
            var t = (Time.time - t0) / duration;

            f(t);

            yield return null;
        }
        f(1f);

        if (continuation != null) continuation();
    }

    /// <summary>
    /// Eases in quadratically. For example, from x0 = 800 to x1 = -12 at t = 0.5, the left edge is
    /// 800 - 812 × 0.25 = 597.
    /// </summary>
    void SlideWidgetHorizontal(Widget w, float x1, float d, Action c) {
        var x0 = w.LocalRect.xMin;

        Interpolate(
            t => w.LocalRect = w.LocalRect.WithLeft(x0 + (x1 - x0) * t * t),
            d, true, c);
    }

    /// <summary>
    /// Picks the talk-popup picture from the scenario and from which named conditions are active.
    /// The scenario is found by the presence of a marker condition, or otherwise by LevelId.
    /// </summary>
    Texture GetTalkImage() {
        Texture image = null;
        var conditions = Conditions.GetComponentsInChildren<Condition>();

        // Active conditions only. The default branch below also checks the full list for
        // conditions that exist but are not active.
        var hazards = Conditions.GetComponentsInChildren<Condition>().Where(x => x.Active);

        if (IsFallProtectionScenario()) {
            bool missingGoggles = hazards.Where(x => x.gameObject.name == "Missing Goggles").Count() > 0;
            bool missingHat = hazards.Where(x => x.gameObject.name == "Missing Hat").Count() > 0;
            if (missingGoggles == true && missingHat == true) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_FP_NoPPE") as Texture;
            } else if (missingGoggles == true) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_FP_Plain") as Texture;
            } else if (missingHat == true) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_GogglesOnly") as Texture;
            } else {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_FP_Goggles") as Texture;
            }
        } else if (IsMixerScenario()) {
            bool missingGoggles = hazards.Where(x => x.gameObject.name == "Missing Goggles").Count() > 0;
            bool missingRespirator = hazards.Where(x => x.gameObject.name == "No Respirator").Count() > 0;
            bool missingMask = hazards.Where(x => x.gameObject.name == "No PPE").Count() > 0;
            // Three active conditions give eight cases. The all-missing case is checked first and
            // the pairs before the singles, so each combination maps to exactly one picture.
            if (missingGoggles && missingRespirator && missingMask) {
                // no stuff
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Plain") as Texture;
            } else if (missingGoggles && missingRespirator) {
                // just gear
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_FR") as Texture;
            } else if (missingGoggles && missingMask) {
                // just respirator
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Mask") as Texture;
            } else if (missingMask && missingRespirator) {
                // just goggles
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Goggles") as Texture;
            } else if (missingMask) {
                // goggles and respirator
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Goggles_Mask") as Texture;
            } else if (missingGoggles) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_FR_Mask") as Texture;
            } else if (missingRespirator) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_FR_Goggles") as Texture;
            } else {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_FR_Goggles_Mask") as Texture;
            }
        } else if (LevelId == "Housekeeping") {
            if (hazards.Where(x => x.gameObject.name == "PPE - Missing Mask").Count() > 0) {
                if (hazards.Where(x => x.gameObject.name == "PPE - Missing Gown").Count() > 0) {
                    image = Resources.Load("UI/Textures/Screens/Screen_Talk_HK_NoPPE") as Texture;
                } else {
                    image = Resources.Load("UI/Textures/Screens/Screen_Talk_HK_NoMask") as Texture;
                }
            } else if (hazards.Where(x => x.gameObject.name == "PPE - Missing Gown").Count() > 0) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_HK_NoGown") as Texture;
            } else {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_HK_Mask") as Texture;
            }
        } else if (LevelId == "Patient Lift") {
            image = Resources.Load("UI/Textures/Screens/Screen_Talk_Lift") as Texture;
        } else {
            // Whether these conditions exist in the scene at all, used only when neither is
            // active.
            bool hasGogglesCondition = conditions.Where(x => x.gameObject.name == "Missing Goggles").Count() > 0;
            bool hasRespiratorCondition = conditions.Where(x => x.gameObject.name == "No Respirator").Count() > 0;

            bool missingGoggles = hazards.Where(x => x.gameObject.name == "Missing Goggles").Count() > 0;
            bool missingRespirator = hazards.Where(x => x.gameObject.name == "No Respirator").Count() > 0;

            if (missingGoggles && missingRespirator) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Plain") as Texture;
            } else if (missingGoggles) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Mask") as Texture;
            } else if (missingRespirator) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Goggles") as Texture;
            } else if (hasRespiratorCondition) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Goggles_Mask") as Texture;
            } else if (hasGogglesCondition) {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Goggles") as Texture;
            } else {
                image = Resources.Load("UI/Textures/Screens/Screen_Talk_Plain") as Texture;
            }
        }

        return image;
    }

    /// <summary>
    /// Counts any condition with this name, active or not, so the result does not change with the
    /// hazards chosen.
    /// </summary>
    private bool IsFallProtectionScenario() {
        return Conditions.GetComponentsInChildren<Condition>().Where(x => x.gameObject.name == "Frayed Lanyard").Count() > 0;
    }

    private bool IsMixerScenario() {
        return Conditions.GetComponentsInChildren<Condition>().Where(x => x.gameObject.name == "Puddle").Count() > 0;
    }
}
