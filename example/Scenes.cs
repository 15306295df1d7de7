/*
 * Builds each level in code and registers one builder per level name with Host. A builder creates
 * its objects through the shared helpers, which parent, place and model them. It then adds the
 * level's components and links them to one another through their fields. RegisterAll has to run
 * before any of these names is loaded. Both DangerZone names share one plant builder and pass it a
 * flag. The tutorial helpers return a panel and a disabled Tutorial, and the builder then links
 * the steps and sets FirstStep on that Tutorial.
 */
using System.Collections.Generic;
using Crucible.UI;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host's scenes. Unity keeps a scene as a file its editor wrote; here each level is built in
    /// code, the way Unity would load it: objects, their components, and the fields the editor would
    /// have set. Content is small and made up; assets are the engine stand-in's blank placeholders.
    /// Levels: MainMenu (0), DangerZone, DangerZone_Worker, Inspection (Scenes.Plant.cs holds the plant).
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Only delegates are handed over here, so no objects exist until Host invokes a builder;
        /// the names given must match the level strings that LevelChoice and streamingLoaded are
        /// set to further down.
        /// </summary>
        public static void RegisterAll()
        {
            Host.RegisterLevel("MainMenu", BuildMainMenu);
            // Both plant levels run the same builder, and only the captured flag (false here, true
            // for the worker level) tells them apart.
            Host.RegisterLevel("DangerZone", () => BuildPlant(false));
            Host.RegisterLevel("DangerZone_Worker", () => BuildPlant(true));
            Host.RegisterLevel("Inspection", BuildInspection);
        }

        // ------------------------------------------------------------------ helpers

        static GameObject Obj(string name, Transform parent)
        {
            var go = new GameObject(name);
            // With a null parent the object stays at the scene root, as a new GameObject does.
            if (parent != null)
            {
                go.transform.parent = parent;
            }
            return go;
        }

        static GameObject Obj(string name, Transform parent, Vector3 position)
        {
            var go = Obj(name, parent);
            // The position is set after parenting, so it is relative to the parent; at the root,
            // local and world position are the same.
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>
        /// The object's UserInterface (added unless a [RequireComponent] already did), showing the view.
        /// </summary>
        static UserInterface Ui(GameObject go, string view, bool enabled, int layer)
        {
            // Reuse a UserInterface that is already on the object rather than adding a second one.
            var ui = go.GetComponent<UserInterface>();
            if (ui == null)
            {
                ui = go.AddComponent<UserInterface>();
            }
            ui.View = view;
            ui.Layer = layer;
            // Objects built with enabled false, such as popups and the tutorial panel, start
            // hidden until their own code switches ui.enabled on.
            ui.enabled = enabled;
            return ui;
        }

        /// <summary>
        /// A child object under parent with its own UserInterface.
        /// </summary>
        static GameObject UiObj(string name, Transform parent, string view, bool enabled, int layer)
        {
            var go = Obj(name, parent);
            Ui(go, view, enabled, layer);
            return go;
        }

        /// <summary>
        /// A visible shape for the object: a child with a square mesh and a renderer, which the
        /// highlighter tints and the tutorial measures.
        /// </summary>
        static GameObject Model(GameObject owner, float size)
        {
            // The shape sits on a child named "Model", so colliders and behaviours added to the
            // owner stay separate from the mesh and renderer.
            var model = Obj("Model", owner.transform);
            var filter = model.AddComponent<MeshFilter>();
            filter.mesh = Square(size);
            model.AddComponent<MeshRenderer>();
            return model;
        }

        static Mesh Square(float size)
        {
            // h is half the side and the four corners lie flat on the XZ plane at y 0; for
            // example, size 2 gives corners from (-1, 0, -1) to (1, 0, 1).
            var h = size / 2;
            var mesh = new Mesh();
            mesh.vertices = new[]
            {
                new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(h, 0, h), new Vector3(-h, 0, h),
            };
            return mesh;
        }

        static Texture Tex(string name)
        {
            return new Texture(name);
        }

        static AudioClip Clip(string name)
        {
            return new AudioClip(name);
        }

        static WidgetReference Ref(GameObject owner, string widget)
        {
            return new WidgetReference { Owner = owner, WidgetName = widget };
        }

        /// <summary>
        /// Called with no arguments, it returns a new empty list; Step uses this for every widget
        /// list.
        /// </summary>
        static List<WidgetReference> Refs(params WidgetReference[] refs)
        {
            return new List<WidgetReference>(refs);
        }

        /// <summary>
        /// A tutorial step with every list empty (as the editor saves them), centred, with a Continue button.
        /// </summary>
        static TutorialStep Step(Transform parent, string name, string text)
        {
            // Each list gets its own empty instance rather than null, and callers overwrite fields
            // such as WidgetsReferenced or RelativePosition after this returns.
            var step = Obj(name, parent).AddComponent<TutorialStep>();
            step.Text = text;
            step.HasContinue = true;
            step.RelativePosition = TutorialOrientation.Centered;
            step.Width = 450;
            step.WidgetsReferenced = Refs();
            step.WidgetsHidden = Refs();
            step.WidgetsRevealed = Refs();
            step.WidgetsClickedBefore = Refs();
            step.WidgetsClickedAfter = Refs();
            step.WidgetsAllowed = Refs();
            step.RefreshWidgets = Refs();
            return step;
        }

        static TutorialPanel TutorialUi(Transform parent, Camera camera, bool minigame, out Tutorial tutorial)
        {
            // The panel's UI starts disabled on layer 80, above the other UIs built here (10 to
            // 40).
            var go = UiObj("TutorialPanel", parent, "TutorialPanel", false, 80);
            var panel = go.AddComponent<TutorialPanel>();
            panel.Camera = camera;
            panel.Minigame = minigame;
            panel.UpArrow = Tex("Arrow_Up");
            panel.DownArrow = Tex("Arrow_Down");
            panel.LeftArrow = Tex("Arrow_Left");
            panel.RightArrow = Tex("Arrow_Right");
            // The Tutorial sits on the panel's object and starts disabled; enabling it shows
            // FirstStep, so the caller must set FirstStep through the out parameter first.
            tutorial = go.AddComponent<Tutorial>();
            tutorial.enabled = false;
            return panel;
        }

        static Camera CameraObj(string name, Vector3 position, Vector3 euler)
        {
            var go = Obj(name, null, position);
            // The rotation is set as world Euler angles in degrees, which works because camera
            // objects have no parent.
            go.transform.rotation = Quaternion.Euler(euler);
            var camera = go.AddComponent<Camera>();
            camera.fov = 45;
            return camera;
        }

        static void ApplicationObj()
        {
            // Every builder here creates this object first: a root object that holds only an
            // AudioSource.
            Obj("Application", null).AddComponent<AudioSource>();
        }

        // ------------------------------------------------------------------ MainMenu

        static void BuildMainMenu()
        {
            ApplicationObj();
            CameraObj("Main Camera", new Vector3(0, 0, -10), Vector3.zero);

            var ui = Obj("UI", null);

            var intro = UiObj("MainMenuIntro", ui.transform, "MainMenuIntro", true, 10);
            intro.AddComponent<MainMenuIntro>();

            var disclaimer = UiObj("Disclaimer", ui.transform, "Disclaimer", true, 20);
            // UiObj has already added the intro's UserInterface, so this GetComponent finds it and
            // the disclaimer holds a reference to the intro UI.
            disclaimer.AddComponent<Disclaimer>().IntroUI = intro.GetComponent<UserInterface>();

            var loading = UiObj("LoadingPopup", ui.transform, "LoadingPopup", false, 30);
            loading.AddComponent<LoadingPopup>();

            // the bar grows with the DangerZone level's stream progress
            var loadingBar = Obj("Loading Bar", null, new Vector3(0, -3, 0));
            // streamingLoaded is given the "Bar" object, not its "Fill" model child.
            var bar = Obj("Bar", loadingBar.transform);
            Model(bar, 1).name = "Fill";
            var streaming = loadingBar.AddComponent<streamingLoaded>();
            streaming.level = "DangerZone";
            streaming.loadingBar = bar;

            // a click on the logo plays the secret animation
            var dope = Obj("Dope", null, new Vector3(3, 2, 0));
            dope.AddComponent<Animation>();
            Model(dope, 1);
            var logo = Obj("Logo", null, new Vector3(0, 2, 0));
            Model(logo, 4);
            logo.AddComponent<MeshCollider>();
            // The logo gets a MeshCollider so it can be clicked, and supersecret holds the Dope
            // object that carries the Animation.
            logo.AddComponent<supersecret>().dope = dope;

            // the menu's three choices, each loading its level
            Choice("Play as Manager", -3, "DangerZone");
            Choice("Play as Worker", 0, "DangerZone_Worker");
            Choice("Inspection Minigame", 3, "Inspection");
        }

        static void Choice(string name, float x, string level)
        {
            // The collider goes on the choice object itself, and its level string must match one
            // of the names registered in RegisterAll.
            var choice = Obj(name, null, new Vector3(x, -1, 0));
            Model(choice, 2);
            choice.AddComponent<MeshCollider>();
            choice.AddComponent<LevelChoice>().level = level;
        }

        // ------------------------------------------------------------------ Inspection

        static void BuildInspection()
        {
            ApplicationObj();
            // The camera sits 1.5 units up and 3 units back from the origin, tilted 15 degrees
            // down toward the grinder.
            var camera = CameraObj("Main Camera", new Vector3(0, 1.5f, -3), new Vector3(15, 0, 0));

            // the model: a bench grinder on a stand, its operator, the shop floor
            var root = Obj("Bench Grinder", null);
            Model(Obj("Grinder", root.transform, new Vector3(0, 1, 0)), 0.6f);
            Model(Obj("Stand", root.transform), 0.5f);
            var operatorModel = Obj("Operator", root.transform, new Vector3(0, 0, -0.8f));
            Model(operatorModel, 0.5f);
            operatorModel.AddComponent<Animation>();
            var sparks = Obj("Sparks", root.transform, new Vector3(0, 1, 0.2f));
            Model(sparks, 0.1f);
            var dust = Obj("Dust", root.transform, new Vector3(0, 1.2f, 0));
            dust.AddComponent<ParticleSystem>();

            // the conditions that can be made hazards, each shown by its child objects
            var conditions = Obj("Conditions", root.transform);
            // The flags are, in order, always, inspectable, observable and involvable; the goggles
            // condition is always activated and can be observed and involved but not inspected.
            var goggles = Cond(conditions.transform, "Missing Goggles", "Bare Eyes", true, false, true, true);
            var respirator = Cond(conditions.transform, "No Respirator", "Bare Face", true, false, true, true);
            var cord = Cond(conditions.transform, "Frayed Cord", "Frayed Insulation", false, true, false, false);
            // The split driver sits on the Frayed Cord condition, while the two cord models it
            // swaps are children of the root, not of the condition.
            var split = cord.gameObject.AddComponent<ModelStateSplitDriver>();
            var wholeCord = Obj("Whole Cord", root.transform);
            Model(wholeCord, 0.05f);
            var frayedCord = Obj("Frayed Cord Model", root.transform);
            Model(frayedCord, 0.05f);
            frayedCord.SetActive(false); // the model shows the whole cord unless the condition is a hazard
            split.NormalObjects = new[] { wholeCord };
            split.HazardObjects = new[] { frayedCord };
            var spill = Cond(conditions.transform, "Oil Spill", "Oil Puddle", false, true, true, false);
            // The oil spill condition carries a SequenceState that plays a one-second "slip" clip
            // on the operator model.
            var sequence = spill.gameObject.AddComponent<SequenceState>();
            sequence.Target = operatorModel;
            sequence.Clip = new AnimationClip("slip", 1);
            Cond(conditions.transform, "Missing Guard", "Open Wheel", false, true, true, false);
            Cond(conditions.transform, "Blocked Exit", "Boxes", false, true, false, true);

            // what plays while observing
            var sequencer = Obj("Sequencer", root.transform);
            // The step sequence, the sparks appearance (delay 1) and the dust particles (delay
            // 0.5) all sit on one Sequencer object, which the minigame reaches through
            // minigame.Sequencer.
            var work = sequencer.AddComponent<AnimationSequence>();
            work.Target = operatorModel;
            work.Steps = new[]
            {
                new AnimationSequence.Step { Clip = new AnimationClip("pick up part", 1) },
                new AnimationSequence.Step { PauseClip = new AnimationClip("pause", 0.5f) },
                new AnimationSequence.Step { Clip = new AnimationClip("grind part", 2) },
            };
            var appear = sequencer.AddComponent<AnimationObjectAppearSequence>();
            appear.Target = sparks;
            appear.delay = 1;
            var particles = sequencer.AddComponent<AnimationParticleSequence>();
            particles.Target = dust;
            particles.delay = 0.5f;

            var talkTargets = Obj("TalkTargets", root.transform);
            // Each TalkTarget under TalkTargets is a separate object; there is one here, for the
            // operator.
            Obj("Grinder Operator", talkTargets.transform).AddComponent<TalkTarget>();

            // where the camera watches from, and the two stops it makes
            var observation = Obj("Observation", root.transform);
            // The Snapshot on Observation itself holds the watching pose, and the two keys are
            // child objects with their own Snapshots at times 1 and 2.
            Snap(observation, new Vector3(1.5f, 1.5f, -1.5f), new Vector3(20, -45, 0));
            Key(observation.transform, "Key 1", 1, new Vector3(0.5f, 1.3f, -0.8f), new Vector3(30, 0, 0));
            Key(observation.transform, "Key 2", 2, new Vector3(-1, 1.4f, 0), new Vector3(20, 90, 0));

            var ui = Obj("UI", null);
            // The minigame UI starts enabled on layer 10, beneath the popup on layer 40 and the
            // tutorial panel on layer 80.
            var minigameObj = UiObj("Minigame", ui.transform, "Minigame", true, 10);
            var minigame = minigameObj.AddComponent<Minigame>();
            minigame.Title = "Bench Grinder";
            minigame.Intro = "A worker sharpens tools on this bench grinder every day. Inspect it, watch it run and talk "
                + "to the operator, then tick the hazards you found on the checklist.";
            minigame.LevelId = "Grinder";
            // MaxHazards is 3, and the five filler strings are wrong answers the game can put on
            // the checklist.
            minigame.MaxHazards = 3;
            minigame.FillerHazards = new[]
            {
                "The grinder is painted the wrong colour",
                "The bench is too tidy",
                "The operator is left-handed",
                "The wall clock is slow",
                "The radio is off",
            };
            minigame.Camera = camera;
            minigame.ObjectRoot = root.transform;
            minigame.Sequencer = sequencer.transform;
            minigame.Conditions = conditions.transform;
            minigame.TalkTargets = talkTargets.transform;
            minigame.Observation = observation.transform;

            // This popup starts hidden; ModalManager.GenericPopup finds it by type when it is
            // first needed.
            UiObj("GenericPopup", ui.transform, "GenericPopup", false, 40).AddComponent<GenericPopup>();

            Tutorial tutorial;
            // true marks the panel as a minigame panel; the two steps below are created as its
            // children.
            var panel = TutorialUi(ui.transform, camera, true, out tutorial);
            var first = Step(panel.transform, "Step 1 Welcome",
                "Look the grinder over: drag to turn around it, and use the action bar to inspect, observe and talk.");
            first.HasSkip = true;
            var last = Step(panel.transform, "Step 2 Checklist",
                "Tick each hazard you find on the checklist, then press Finish to review your answers.");
            // This step points at the FinishButton widget of the minigame UI, not of the panel.
            last.WidgetsReferenced = Refs(Ref(minigameObj, "FinishButton"));
            last.RelativePosition = TutorialOrientation.Left;
            first.NextStep = last;
            // The Tutorial stays disabled here, so the tutorial only runs once something enables
            // it.
            tutorial.FirstStep = first;
        }

        static Condition Cond(Transform parent, string name, string shownBy,
            bool always, bool inspectable, bool observable, bool involvable)
        {
            var go = Obj(name, parent);
            // The child named by shownBy carries the condition's 0.2-size model.
            Model(Obj(shownBy, go.transform), 0.2f);
            var c = go.AddComponent<Condition>();
            c.AlwaysActivate = always;
            c.Inspectable = inspectable;
            c.Observable = observable;
            c.Involvable = involvable;
            // Image names are built from the condition name; for example, "Missing Goggles" gives
            // "Hazard_Missing Goggles" and "Fixed_Missing Goggles".
            c.HazardImage = Tex("Hazard_" + name);
            c.FixedImage = Tex("Fixed_" + name);
            return c;
        }

        static Snapshot Snap(GameObject go, Vector3 position, Vector3 euler)
        {
            var snap = go.AddComponent<Snapshot>();
            snap.LocalPosition = position;
            // The Euler angles are turned into a quaternion once and stored as a local rotation;
            // for example, (20, -45, 0) gives a 20 degree tilt and a 45 degree turn.
            snap.LocalRotation = Quaternion.Euler(euler);
            return snap;
        }

        static void Key(Transform parent, string name, float time, Vector3 position, Vector3 euler)
        {
            var go = Obj(name, parent);
            // Each key's Time orders the camera's stops, and every key uses the same 0.5
            // transition length.
            var key = go.AddComponent<ObservationKey>();
            key.Time = time;
            key.TransitionLength = 0.5f;
            Snap(go, position, euler);
        }
    }
}
