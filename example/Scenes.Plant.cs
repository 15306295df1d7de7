/*
 * Builds the two plant levels entirely in code: areas, equipment, workers and documents become
 * HazardSource objects. Incident templates and hazards are then created and tied to those sources
 * through Reveals entries, each naming the player actions that uncover a hazard. The UI components
 * are created next and wired to one another and to the status bar. The Game receives its Config
 * from PlantConfig, and the tutorial receives its step chain from PlantTutorial. A static spot
 * counter, reset at the start of BuildPlant, is shared by EquipmentObj and WorkerObj through
 * NextSpot. The asWorker flag is read in three places: the config, an extra results UI and the
 * intro text.
 */
using System.Collections.Generic;
using Crucible.Math;
using Crucible.UI;
using UnityEngine;

using Act = PlayerActionType;

namespace Example
{
    /// <summary>
    /// The plant levels, DangerZone (as manager) and DangerZone_Worker (as worker): a small made-up
    /// bracket factory with a receiving dock, a stamping line and a shipping area.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Creation order matters as it does in Unity, where scripts start in load order: the workplace,
        /// the camera and the UIs that listen to the game start before the Game (whose Start begins
        /// turn 1), and the Intro after it (it shows the worker's area, which the Game picks in Start).
        /// </summary>
        static void BuildPlant(bool asWorker)
        {
            // The spot counter is static and survives between builds, so it is reset here; without
            // this, a second build would start placing equipment and workers at whatever slot the
            // previous level stopped on.
            spot = 0;
            ApplicationObj();

            // ---------------------------------------------------------- workplace
            var env = Obj("Environment", null).transform;

            // The three areas are placed at x from -6 to 10 and z from -13 to 4, all inside the
            // ±16 square given to the camera bounds further down.
            var receiving = AreaObj(env, "receiving", "Receiving Dock",
                "Trucks unload coil steel here, and forklifts carry it to the stamping line.", new Vector3(0, 0, -13));
            var stamping = AreaObj(env, "stamping", "Stamping",
                "Presses stamp steel blanks into brackets.", new Vector3(-6, 0, 4));
            var shipping = AreaObj(env, "shipping", "Shipping",
                "Finished brackets are boxed and loaded onto trucks.", new Vector3(10, 0, -3));

            // The backslash names are the object names. Source turns each into a popup texture
            // name, so this forklift asks for Tex("Popup_receiving\\forklift"). Several hazards
            // reuse the same string as their own object name.
            var forklift = EquipmentObj(receiving, "receiving\\forklift", "Forklift",
                "An electric forklift that moves coils from the trucks to the line.");
            // WorkerObj builds the description from the title and the area label, so this worker's
            // description reads "Forklift Driver in Receiving Dock.".
            var driver = WorkerObj(receiving, "receiving\\forklift driver", "Dana Ortiz", "Forklift Driver");
            // The spot counter runs across all areas, not per area. Forklift took slot 0 (x -2.5)
            // and the driver slot 1 (x 0), so the press gets slot 2 (x 2.5), the degreaser wraps
            // to slot 0 and the press operator lands in the middle.
            var press = EquipmentObj(stamping, "stamping\\press", "Stamping Press",
                "A 200-ton mechanical press, fed by hand.");
            var degreaser = EquipmentObj(stamping, "stamping\\degreaser", "Parts Degreaser",
                "An open tank of solvent for cleaning oil off the brackets.");
            var pressOperator = WorkerObj(stamping, "stamping\\press operator", "Luis Chen", "Press Operator");
            var conveyor = EquipmentObj(shipping, "shipping\\conveyor", "Conveyor",
                "Carries boxed brackets to the packing table.");
            var packer = WorkerObj(shipping, "shipping\\packer", "Kim Novak", "Packer");
            var office = EquipmentObj(shipping, "shipping\\office", "Shipping Office",
                "Where the plant keeps its records and its copy of the OSHA data.");
            // The office, the company records and the OSHA data each get a GlobalDataSource, in
            // addition to the HazardSource that Source gives them.
            office.gameObject.AddComponent<GlobalDataSource>();

            // documents: the SDS are named as the equipment they cover, the manuals as its label
            var docs = Obj("Documents", env).transform;
            var sdsList = Obj("SDS List", docs);
            // Because this SDS shares its name with the degreaser, Source requests the same popup
            // texture, "Popup_stamping\\degreaser", for both objects.
            var sdsDegreaser = Doc(sdsList.transform, "stamping\\degreaser", "Degreaser Solvent",
                "Safety data sheet of the solvent in the parts degreaser.");
            var sdsBattery = Doc(sdsList.transform, "receiving\\forklift", "Forklift Battery Acid",
                "Safety data sheet of the forklift battery's electrolyte.");
            var manuals = Obj("Manuals", docs);
            // Manuals are named by the equipment's label, so this one asks for the texture
            // "Popup_Stamping Press", unlike the path-style names of the SDS.
            var pressManual = Doc(manuals.transform, "Stamping Press", "Stamping Press Manual",
                "The maker's manual for the stamping press.");
            var conveyorManual = Doc(manuals.transform, "Conveyor", "Conveyor Manual",
                "The maker's manual for the conveyor.");
            // Company Records hangs directly under Documents rather than under a group object, and
            // later goes to the ActionPopup as its CompanyRecords field.
            var records = Doc(docs, "Company Records", "Company Records",
                "The plant's own records: injury logs, maintenance logs and inspections.");
            records.gameObject.AddComponent<GlobalDataSource>();
            var osha = Doc(docs, "OSHA Data", "OSHA Data",
                "OSHA's statistics on injuries in metal stamping plants.");
            osha.gameObject.AddComponent<GlobalDataSource>();
            var reports = Obj("Reports", docs);
            var injuryLog = Doc(reports.transform, "Injury Log", "Injury and Illness Log",
                "Last year's log of injuries and illnesses at the plant.");
            var maintenanceLog = Doc(reports.transform, "Maintenance Log", "Maintenance Log",
                "Repairs made to the plant's equipment.");
            var incidentReports = Obj("Incident Reports", docs);
            var nearMiss = Doc(incidentReports.transform, "Dock Near Miss", "Near Miss at the Dock",
                "A forklift nearly hit a truck driver walking across the dock.");

            // ---------------------------------------------------------- incident templates
            var incidents = Obj("Incidents", null).transform;
            // Arguments in order: direct cost 800, indirect cost 200 per turn, active for 2 turns,
            // 2 turns to investigate. The three trailing strings go through params into
            // InjuryResultStrings in the order written.
            var handInjury = IncidentObj(incidents, "Hand Injury", "Hand injury: treatment and lost time",
                800, 200, 2, 2,
                "needed first aid and went back to work.",
                "needed stitches and missed two days of work.",
                "was taken to the hospital and will be out for weeks.");
            // Same layout as the hand injury, with a lower direct cost (600), a higher cost per
            // turn (300) and a longer active duration (3).
            var backStrain = IncidentObj(incidents, "Back Strain", "Back strain: treatment and lost time",
                600, 300, 3, 2,
                "felt a twinge and rested for the afternoon.",
                "strained a back muscle and is on light duty.",
                "hurt a back badly and will be out for weeks.");

            // ---------------------------------------------------------- hazards
            var hazards = Obj("Hazards", null).transform;

            // Severity 3 and exposure 2 are cast straight to the enums, with probability 0.05. The
            // two incident chances, 0.9 and 0.1, add up to 1.
            var pointOfOperation = Haz(hazards, "stamping\\press", Hazard.HazardType.Machine, 3, 2, 0.05f, press,
                "The press has no guard at the point of operation.", handInjury, 0.9f, backStrain, 0.1f);
            // Mit arguments are energy, cash and duration. The PPE control costs 1 energy and 100
            // cash and lasts 2; the engineering control costs 3 and 2000 and lasts 6. Each higher
            // control costs more in both energy and cash and lasts longer.
            pointOfOperation.PPEMitigation = Mit("Give the operator cut-resistant gloves", 1, 100, 2);
            pointOfOperation.AdministrativeMitigation = Mit("Train operators to keep hands out of the die", 2, 200, 3);
            pointOfOperation.EngineeringMitigation = Mit("Install a light curtain on the press", 3, 2000, 6);
            // One entry on the press lists two actions, so either action reveals the hazard there.
            // The next two calls make the same hazard reachable from the operator and from the
            // manual as well.
            Reveals(pointOfOperation, press, Act.VisualInspection, Act.ObserveOperation);
            Reveals(pointOfOperation, pressOperator, Act.InvolveEmployee);
            Reveals(pointOfOperation, pressManual, Act.CollectInfo);

            // The noise hazard is linked to the press but revealed from the stamping area object,
            // not from the press itself. Its incident chances are split 0.5 and 0.5.
            var noise = Haz(hazards, "stamping\\press", Hazard.HazardType.Noise, 2, 3, 0.05f, press,
                "The press is loud enough to damage hearing over a shift.", handInjury, 0.5f, backStrain, 0.5f);
            noise.PPEMitigation = Mit("Hand out hearing protection", 1, 50, 2);
            noise.EngineeringMitigation = Mit("Build a sound enclosure around the press", 4, 1500, 6);
            Reveals(noise, stamping, Act.InspectArea, Act.ObserveArea);
            Reveals(noise, pressOperator, Act.InvolveEmployee);
            Reveals(noise, osha, Act.CollectInfo);

            // With a null second incident, Haz builds a one-entry incident list, so the hand
            // injury carries the whole chance of 1.
            var vapour = Haz(hazards, "stamping\\degreaser", Hazard.HazardType.Chemical, 2, 2, 0.1f, degreaser,
                "Solvent vapour builds up around the open degreaser tank.", handInjury, 1, null, 0);
            vapour.PPEMitigation = Mit("Provide chemical gloves and goggles", 1, 80, 2);
            // Only this hazard sets a substitution control, giving it three controls at rising
            // cash cost: 80, 600 and 1200.
            vapour.SubstitutionMitigation = Mit("Switch to a water-based cleaner", 2, 600, 8);
            vapour.EngineeringMitigation = Mit("Fit a lid and local exhaust to the tank", 3, 1200, 6);
            Reveals(vapour, degreaser, Act.VisualInspection);
            Reveals(vapour, sdsDegreaser, Act.CollectInfo);

            // Back strain is the likelier incident here (0.6 against 0.4), the reverse of the
            // press hazard's split.
            var walkways = Haz(hazards, "receiving\\forklift", Hazard.HazardType.StruckBy, 3, 2, 0.05f, forklift,
                "Forklifts and people share the dock with no marked walkways.", backStrain, 0.6f, handInjury, 0.4f);
            walkways.AdministrativeMitigation = Mit("Mark walkways and set a speed limit", 2, 300, 4);
            walkways.EngineeringMitigation = Mit("Put up barriers between aisles and walkways", 3, 1000, 6);
            Reveals(walkways, forklift, Act.ObserveOperation);
            Reveals(walkways, driver, Act.InvolveEmployee);
            Reveals(walkways, receiving, Act.ObserveArea);
            Reveals(walkways, nearMiss, Act.CollectInfo);

            // This hazard has the lowest severity and exposure (1 and 1) but the highest
            // probability set in this level, 0.3.
            var charger = Haz(hazards, "receiving\\forklift", Hazard.HazardType.Fire, 1, 1, 0.3f, forklift,
                "The battery charger sits next to a stack of cardboard.", handInjury, 1, null, 0);
            // A generic control with zero cash cost: it costs only 1 energy and lasts 3.
            charger.GenericMitigation = Mit("Move the cardboard away from the charger", 1, 0, 3);
            Reveals(charger, forklift, Act.VisualInspection);
            Reveals(charger, sdsBattery, Act.CollectInfo);

            // The linked source here is the area itself, so area actions and two documents reveal
            // it, rather than a machine or a worker.
            var dockEdge = Haz(hazards, "receiving", Hazard.HazardType.Fall, 2, 3, 0.1f, receiving,
                "The dock edge has no guard rail where the doors stand open.", backStrain, 0.7f, handInjury, 0.3f);
            dockEdge.AdministrativeMitigation = Mit("Hang chains across open dock doors", 1, 100, 3);
            dockEdge.EngineeringMitigation = Mit("Install guard rails along the dock edge", 3, 1800, 8);
            Reveals(dockEdge, receiving, Act.InspectArea, Act.ObserveArea);
            Reveals(dockEdge, records, Act.CollectInfo);
            Reveals(dockEdge, injuryLog, Act.CollectInfo);

            // the shipping area reveals this one hazard only, so a second look finds nothing
            var lifting = Haz(hazards, "shipping\\packer", Hazard.HazardType.Ergonomic, 1, 3, 0.25f, packer,
                "Kim lifts heavy boxes off a low conveyor all shift.", backStrain, 1, null, 0);
            // Haz sets AffectArea on every hazard; this is the only hazard that also sets
            // AffectOperator.
            lifting.AffectOperator = true;
            lifting.AdministrativeMitigation = Mit("Rotate packers every two hours", 1, 0, 2);
            lifting.EngineeringMitigation = Mit("Raise the conveyor to waist height", 2, 700, 6);
            Reveals(lifting, packer, Act.InvolveEmployee);
            Reveals(lifting, conveyor, Act.ObserveOperation);
            Reveals(lifting, shipping, Act.InspectArea, Act.ObserveArea);

            // Severity 3 with exposure 1. The lockout control is free in cash but lasts only 1,
            // while the cover replacement costs 150 cash and lasts 8.
            var controlBox = Haz(hazards, "shipping\\conveyor", Hazard.HazardType.Electrical, 3, 1, 0.05f, conveyor,
                "The conveyor's control box is missing its cover.", handInjury, 1, null, 0);
            // The two controls cost the same 1 energy, so their cash cost and duration are the
            // only difference between them.
            controlBox.AdministrativeMitigation = Mit("Lock out the control box until it is repaired", 1, 0, 1);
            controlBox.EngineeringMitigation = Mit("Replace the cover on the control box", 1, 150, 8);
            Reveals(controlBox, conveyor, Act.VisualInspection);
            Reveals(controlBox, conveyorManual, Act.CollectInfo);
            Reveals(controlBox, maintenanceLog, Act.CollectInfo);

            // nine hazards, so the tutorial's step that waits for nine found can be reached
            var floorPlate = Haz(hazards, "shipping\\office", Hazard.HazardType.Fall, 1, 1, 0, office,
                "A floor plate in the shipping office is loose.", handInjury, 1, null, 0);
            // A generic control with zero cash cost, lasting 4.
            floorPlate.GenericMitigation = Mit("Fasten the loose floor plate", 1, 0, 4);
            Reveals(floorPlate, maintenanceLog, Act.CollectInfo);

            // ---------------------------------------------------------- camera
            var camera = CameraObj("Main Camera", new Vector3(0, 30, -20), new Vector3(55, 0, 0));
            // CameraControl is added to the camera's own object and also points at that object's
            // transform.
            var cameraControl = camera.gameObject.AddComponent<CameraControl>();
            cameraControl.Camera = camera.transform;
            // Square2d(16) gives corners from (-16, -16) to (16, 16), a 32-unit square centred on
            // the origin.
            cameraControl.Bounds = Square2d(16);
            cameraControl.ConstrainCamera = true;
            cameraControl.HandCursorTexture = Tex("Cursor_Hand");

            // ---------------------------------------------------------- user interfaces
            var ui = Obj("UI", null);
            // UIStateManager sits on the root UI object that every UiObj below is parented to.
            ui.AddComponent<UIStateManager>();
            var u = ui.transform;

            var backdrop = UiObj("ModalManager", u, "Backdrop", false, 20);
            backdrop.AddComponent<ModalManager>();

            // This one HazardDisplay is shared: the hazard log, the discovery popup, the
            // mitigation popup and the investigation UI each receive a reference to it.
            var hazardDisplay = UiObj("HazardDisplay", u, "HazardDisplay", false, 0).AddComponent<HazardDisplay>();

            var statusBarObj = UiObj("StatusBar", u, "StatusBar", true, 10);
            var statusBar = statusBarObj.AddComponent<StatusBar>();
            statusBarObj.AddComponent<DevButton>();

            var actionBarObj = UiObj("ActionBar", u, "ActionBar", true, 10);
            // One action-bar object carries the ActionBar together with the three pickers and the
            // two menus, so they share its UserInterface.
            var actionBar = actionBarObj.AddComponent<ActionBar>();
            actionBarObj.AddComponent<EmployeePicker>().HighlightShader = new Shader("Highlight");
            actionBarObj.AddComponent<AreaPicker>();
            actionBarObj.AddComponent<EquipmentPicker>();
            var collectInfo = actionBarObj.AddComponent<CollectInfoMenu>();
            // The same SDS list and manuals group are also handed to the ActionPopup below. This
            // menu gets the OSHA object as a GameObject, while the popup gets its HazardSource.
            collectInfo.MSDSList = sdsList;
            collectInfo.Manuals = manuals;
            collectInfo.Reports = reports;
            collectInfo.OSHAData = osha.gameObject;
            collectInfo.Incidents = incidentReports;
            actionBarObj.AddComponent<ObserveMenu>();
            // Looks up the UserInterface on the action-bar object after all its components are
            // added. GetComponent returns null if no such component is present.
            cameraControl.ActionBarUI = actionBarObj.GetComponent<UserInterface>();

            var detailsPanel = UiObj("DetailsPanel", u, "DetailsPanel", true, 11);
            detailsPanel.AddComponent<DetailsPanel>();
            var documentsPanel = UiObj("DocumentsPanel", u, "DocumentsPanel", true, 11);
            documentsPanel.AddComponent<DocumentsPanel>();

            var mitigationSelect = UiObj("MitigationSelect", u, "MitigationSelect", false, 30)
                .AddComponent<MitigationSelect>();
            // The hazard log is wired to the shared display and to the mitigation selector created
            // just above, so both must exist before this point.
            var hazardLog = UiObj("HazardLogPanel", u, "HazardLogPanel", true, 12).AddComponent<HazardLogPanel>();
            hazardLog.HazardDisplay = hazardDisplay;
            hazardLog.MitigationSelect = mitigationSelect;
            // Three numbered icons, loaded by texture name.
            hazardLog.NumericIcons = new[] { Tex("Icon_1"), Tex("Icon_2"), Tex("Icon_3") };

            var tooltip = UiObj("Tooltip", u, "Tooltip", true, 90);
            tooltip.AddComponent<Tooltip>();

            var actionPopupObj = UiObj("ActionPopup", u, "ActionPopup", false, 25);
            var actionPopup = actionPopupObj.AddComponent<ActionPopup>();
            actionPopup.SDSList = sdsList;
            actionPopup.ManualList = manuals;
            actionPopup.CompanyRecords = records;
            actionPopup.OSHAData = osha;

            var hazardDiscovery = UiObj("HazardDiscovery", u, "HazardDiscovery", false, 30);
            hazardDiscovery.AddComponent<HazardDiscovery>().HazardDisplay = hazardDisplay;
            var mitigationPopup = UiObj("MitigationPopup", u, "MitigationPopup", false, 32);
            mitigationPopup.AddComponent<MitigationPopup>().HazardDisplay = hazardDisplay;
            var turnReport = UiObj("TurnReport", u, "TurnReport", false, 30);
            turnReport.AddComponent<TurnReport>();
            var incidentReport = UiObj("IncidentReport", u, "IncidentReport", false, 32);
            incidentReport.AddComponent<IncidentReport>();
            var investigation = UiObj("IncidentInvestigation", u, "IncidentInvestigation", false, 30);
            investigation.AddComponent<IncidentInvestigation>().HazardDisplay = hazardDisplay;
            var employeeReport = UiObj("EmployeeReport", u, "EmployeeReport", false, 32);
            employeeReport.AddComponent<EmployeeReport>();
            var earnMoney = UiObj("EarnMoneyPopup", u, "EarnMoneyPopup", false, 30);
            earnMoney.AddComponent<EarnMoneyPopup>();

            // The results object carries both GameResults and a Stats component configured below.
            var results = UiObj("GameResults", u, "GameResults", false, 35);
            results.AddComponent<GameResults>();
            var stats = results.AddComponent<Stats>();
            // Stats spans x from 1 to 2 and y from 0 to 1, with a single starting point at (1, 0).
            stats.XRange = new Range(1, 2);
            stats.YRange = new Range(0, 1);
            stats.LeftMargin = 40;
            stats.BottomMargin = 30;
            stats.XSpacing = 1;
            stats.Data = new List<Vector2> { new Vector2(1, 0) };
            // Only the worker build adds a second results UI; the manager build has GameResults
            // alone.
            if (asWorker)
            {
                UiObj("GameResultsWorker", u, "GameResultsWorker", false, 35).AddComponent<GameResultsWorker>();
            }

            var genericPopup = UiObj("GenericPopup", u, "GenericPopup", false, 40);
            genericPopup.AddComponent<GenericPopup>();

            // Both help popups use the same "HelpPopup" argument and the same MainMenuIntro
            // component. Only the status bar's BasicHelpPopup and TipsPopup fields tell them
            // apart.
            var basicHelp = UiObj("BasicHelp", u, "HelpPopup", false, 36);
            basicHelp.AddComponent<MainMenuIntro>();
            var tips = UiObj("Tips", u, "HelpPopup", false, 36);
            tips.AddComponent<MainMenuIntro>();

            var intro2Obj = UiObj("Intro2", u, "Intro2", false, 45);
            var intro2 = intro2Obj.AddComponent<Intro2>();

            Tutorial tutorial;
            // TutorialUi returns the panel and hands back the Tutorial through out. Intro2
            // receives that tutorial, and the tutorial's FirstStep becomes the welcome step
            // returned by PlantTutorial.
            var tutorialPanel = TutorialUi(u, camera, false, out tutorial);
            intro2.Tutorial = tutorial;
            // The press's GameObject is passed in so the second tutorial step can wait for a click
            // on it.
            tutorial.FirstStep = PlantTutorial(tutorialPanel.transform, statusBarObj, actionBarObj,
                hazardLog.gameObject, press.gameObject);

            var effects = Obj("Effects", u);
            Ui(effects, null, true, 500);
            effects.AddComponent<Effects>();

            statusBar.ActionBar = actionBar;
            statusBar.HazardLog = hazardLog;
            // Eight UIs are listed here. The turn report, incident report, employee report,
            // generic popup and game results are created above but left out of this list.
            statusBar.Popups = new List<UserInterface>
            {
                actionPopupObj.GetComponent<UserInterface>(),
                hazardDiscovery.GetComponent<UserInterface>(),
                mitigationSelect.GetComponent<UserInterface>(),
                mitigationPopup.GetComponent<UserInterface>(),
                investigation.GetComponent<UserInterface>(),
                earnMoney.GetComponent<UserInterface>(),
                basicHelp.GetComponent<UserInterface>(),
                tips.GetComponent<UserInterface>(),
            };
            statusBar.BasicHelpPopup = basicHelp.GetComponent<UserInterface>();
            statusBar.TipsPopup = tips.GetComponent<UserInterface>();
            // These help strings talk about hours and weeks, matching the EnergyLabelSpec and
            // TurnLabelSpec set in PlantConfig.
            statusBar.BasicHelpText = "Click an area, a machine or a worker to act on it. Each action costs hours "
                + "and may reveal hazards, which go to the hazard log at the bottom. Fix them from the log, "
                + "then end the week.";
            statusBar.TipsText = "Talk to the workers: they know hazards no inspection finds. "
                + "Cheap controls wear off sooner. Hours you don't spend become cash at the end of the week.";
            // Intro2 is referenced three times: as the status bar's tools popup, as the Intro's
            // PartTwo, and as holder of the tutorial.
            statusBar.ToolsPopup = intro2;
            statusBar.EngagementBonusIcon = Tex("Icon_EngagementBonus");
            statusBar.EngagementBonus2Icon = Tex("Icon_EngagementBonus2");
            statusBar.ManagementFailureIcon = Tex("Icon_ManagementFailure");
            statusBar.ManagementFailure2Icon = Tex("Icon_ManagementFailure2");
            statusBar.EngagementBonusGoldSound = Clip("engagement bonus gold");
            statusBar.EngagementBonusSilverSound = Clip("engagement bonus silver");
            statusBar.ManagementFailureRedSound = Clip("management failure red");
            statusBar.ManagementFailureYellowSound = Clip("management failure yellow");
            statusBar.EndOfTurnSound = Clip("end of turn");
            statusBar.EndOfGameSound = Clip("end of game");
            statusBar.EndOfTurnSoundHospital = Clip("end of turn (hospital)");
            statusBar.EndOfGameSoundHospital = Clip("end of game (hospital)");

            // ---------------------------------------------------------- the game
            var gameObj = Obj("Game", null);
            gameObj.AddComponent<AudioSource>();
            gameObj.AddComponent<CameraPan>();
            // The Game is added after AudioSource and CameraPan on the same object, and is
            // configured from PlantConfig with the same asWorker flag.
            var game = gameObj.AddComponent<Game>();
            game.Config = PlantConfig(asWorker);
            game.Player = new Player();
            // An empty array, so no phase transitions are listed for this level.
            game.PhaseTransitions = new int[0];
            game.MitigationSound = Clip("hazard fixed");
            game.MitigationExpiredSound = Clip("fix expired");
            game.WorkerReportedHazardSound = Clip("worker reported a hazard");

            var introObj = UiObj("Intro", u, "Intro", true, 45);
            var intro = introObj.AddComponent<Intro>();
            intro.PartTwo = intro2;
            intro.Image = Tex("Intro_Plant");
            // Title and Text are paired page by page, so both arrays have the same length in each
            // branch: two pages for the worker, three for the manager.
            if (asWorker)
            {
                intro.Title = new[] { "Welcome to the Plant", "Your Job Today" };
                // The {0} in the second worker page is a format slot filled elsewhere.
                intro.Text = new[]
                {
                    "You work at a small plant that stamps steel brackets.",
                    "Today you work in {0}. Use your hours to find as many hazards there as you can.",
                };
            }
            else
            {
                intro.Title = new[] { "Welcome to the Plant", "Your Job", "Keeping the Business Running" };
                intro.Text = new[]
                {
                    "You manage a small plant that stamps steel brackets: a receiving dock, a stamping line and shipping.",
                    "Find the hazards in your plant and fix them before they hurt someone.",
                    "Every week you have a few hours to spend. Hours you don't spend on safety earn cash.",
                };
            }
        }

        /// <summary>
        /// Returns a fresh Config on each call. Only PlayAsWorker depends on the argument, and
        /// every other value is the same in both builds.
        /// </summary>
        static Config PlantConfig(bool asWorker)
        {
            // Worked relations among the values: StartingCash 1000 must grow by 1500 to reach
            // CashGoal 2500 within MaxTurns 6, with MinimumCash set at -1000.
            // BasicActionEnergyCost and DefaultActionCost are both 2 and TalkActionCost is 1,
            // against StartingMaxEnergy 10. The engagement thresholds 70 and 90 and the penalty
            // tiers 30 and 15 all lie under EngagementCap 100. IncidentInvestigationCosts has
            // three entries, 1 to 3.
            return new Config
            {
                PlayAsWorker = asWorker,
                StartingMaxEnergy = 10,
                StartingCash = 1000,
                CashEarnedPerTurn = 500,
                CashEarnedPerEnergyPerTurn = 50,
                CashSpentPerTurn = 400,
                CashSavedPerEnergyPerTurn = 0,
                CashPerEnergy = 10,
                MaxTurns = 6,
                CashGoal = 2500,
                MinimumCash = -1000,
                BasicActionEnergyCost = 2,
                EngagementCap = 100,
                EngagementFromInvolveAction = 5,
                EngagementFromInvestigation = 3,
                EngagementFromVisualInspection = 2,
                EngagementFromObserveOperation = 3,
                EngagementFromAreaInspection = 2,
                EngagementFromAreaObservation = 2,
                EngagementFromMitigation = 5,
                InvolvementBonusThreshold = 70,
                EnergyBonusThreshold = 90,
                EngagementDecayPerTurn = 3,
                EngagementDecayPerPhase = 5,
                EngagementPenaltyTier1 = 30,
                EngagementPenaltyTier2 = 15,
                VoluntaryInvolvementChance = 0.3f,
                FirstIncidentTurn = 2,
                ManagementLowAP = 3,
                ManagementHighAP = 8,
                IncidentInvestigationCosts = new[] { 1, 2, 3 },
                MaxIncidentsPerTurn = 1,
                TalkActionCost = 1,
                DefaultActionCost = 2,
                HazardLogHelpURL = "manual.html",
                PlaceholderTexture = Tex("Placeholder"),
                PlaceholderString = "(none)",
                TurnLabelSpec = "weeks",
                EnergyLabelSpec = "hours",
                CustomMitigationParameters = new Hazard.MitigationData[0],
            };
        }

        /// <summary>
        /// The plant's tutorial: a welcome that hides the End Week button, a click on the press (the camera
        /// pans there before the step shows), a step that waits for hours spent and shows the button again,
        /// a look around (the player may pan; zooming in refreshes the step), one that opens the hazard log
        /// and goes on when a heading is clicked, closing the log, one that waits for a fix to be applied,
        /// one that goes on when a popup's OK is clicked, and one that waits for nine hazards found.
        /// </summary>
        static TutorialStep PlantTutorial(Transform parent, GameObject statusBar, GameObject actionBar,
            GameObject hazardLog, GameObject press)
        {
            // Step is called with the parent, an object name and the text. Each returned step is
            // configured by setting fields, and the steps are linked only at the end.
            var welcome = Step(parent, "Step 1 Welcome",
                "Welcome! This short tutorial shows you how to find and fix hazards in your plant.");
            welcome.HasSkip = true;
            // The End Turn button is hidden from the first step and shown again by the hours step,
            // so the player cannot end the week before reaching that step.
            welcome.WidgetsHidden = Refs(Ref(statusBar, "EndTurnButton"));

            var clickPress = Step(parent, "Step 2 Press",
                "Click the stamping press to see what you can do with it.");
            // With no continue button, this step can only move on through its ObjectToClick.
            clickPress.HasContinue = false;
            clickPress.ObjectToClick = press;
            // the camera pans to the stamping area, and the step shows once it is there
            var toStamping = clickPress.gameObject.AddComponent<CameraPan>();
            // These pan values lie close to the stamping area's position of (-6, 0, 4).
            toStamping.X = -5.6f;
            toStamping.Y = 4.2f;
            clickPress.ActivationDelay = 0.4f;

            var spend = Step(parent, "Step 3 Hours",
                "Each action costs hours. When your hours are spent, end the week to earn cash and see what happened.");
            // This step waits on energy spent rather than a button, then reveals the End Turn
            // button it also points at.
            spend.ActivateOnEnergySpent = true;
            spend.WidgetsRevealed = Refs(Ref(statusBar, "EndTurnButton"));
            spend.WidgetsReferenced = Refs(Ref(statusBar, "EndTurnButton"));
            spend.RelativePosition = TutorialOrientation.Below;

            var look = Step(parent, "Step 4 Look",
                "Drag the view to look around your plant, and click + to zoom in.");
            look.AllowMovement = true;
            look.RefreshWidgets = Refs(Ref(statusBar, "ZoomInButton"));
            look.WidgetsReferenced = Refs(Ref(statusBar, "ZoomInButton"));
            look.RelativePosition = TutorialOrientation.Below;

            var log = Step(parent, "Step 5 Log",
                "The hazards you find go to the hazard log. Click Severity to sort them by the harm they can do. "
                + "Then open the log, select a hazard and apply a control to fix it.");
            log.HasContinue = false;
            // The log toggle is listed for clicks both before and after the step, and only the
            // Severity heading is allowed. With AllowedWidgetsContinue set and HasContinue off,
            // clicking that heading is what moves the tutorial on.
            log.WidgetsClickedBefore = Refs(Ref(hazardLog, "LogToggle"));
            log.WidgetsClickedAfter = Refs(Ref(hazardLog, "LogToggle"));
            log.WidgetsAllowed = Refs(Ref(hazardLog, "SeverityHeading"));
            log.AllowedWidgetsContinue = true;
            log.WidgetsReferenced = Refs(Ref(hazardLog, "SeverityHeading"));
            log.RelativePosition = TutorialOrientation.Above;

            var fix = Step(parent, "Step 6 Fix",
                "Well done: that hazard is fixed for a while.");
            // This step has no widget settings; it is triggered by closing the mitigation UI.
            fix.ActivateOnMitigationClose = true;

            var keepLooking = Step(parent, "Step 7 Keep Looking",
                "Keep looking with the tools on the left. When an action finds nothing new, a popup tells you so: "
                + "click its OK to go on.");
            keepLooking.HasContinue = false;
            // With HasContinue off, a popup's OK is the only listed way to advance from here.
            keepLooking.ContinueOnPopupOK = true;
            keepLooking.WidgetsReferenced = Refs(Ref(actionBar, "ToggleBar"));
            keepLooking.RelativePosition = TutorialOrientation.Right;

            var found = Step(parent, "Step 8 Found",
                "You have found most of the plant's hazards. Fix the worst ones before they hurt someone.");
            // The last step is triggered by hazard reveals and never gets a NextStep, so the chain
            // ends here.
            found.ActivateOnHazardReveals = true;

            // The links are set after all eight steps exist, because each NextStep must refer to a
            // step that has already been created.
            welcome.NextStep = clickPress;
            clickPress.NextStep = spend;
            spend.NextStep = look;
            look.NextStep = log;
            log.NextStep = fix;
            fix.NextStep = keepLooking;
            keepLooking.NextStep = found;
            return welcome;
        }

        // ------------------------------------------------------------------ plant helpers

        static HazardSource Source(GameObject go, string label, string description)
        {
            // If the object already has a HazardSource, it is reused and its label, description
            // and image are overwritten, so the object never ends up with two.
            var source = go.GetComponent<HazardSource>();
            if (source == null)
            {
                source = go.AddComponent<HazardSource>();
            }
            source.Label = label;
            source.Description = description;
            // The popup texture name is derived from the object name, for example
            // "Popup_receiving" for the receiving area.
            source.PopupImage = Tex("Popup_" + go.name);
            return source;
        }

        static HazardSource AreaObj(Transform env, string name, string label, string description, Vector3 position)
        {
            // Areas get an explicit position and a Model argument of 8, while equipment uses 2 and
            // workers 1. The Area component is added before Source attaches the HazardSource.
            var go = Obj(name, env, position);
            Model(go, 8);
            go.AddComponent<Area>();
            return Source(go, label, description);
        }

        static HazardSource EquipmentObj(HazardSource area, string name, string label, string description)
        {
            // Equipment is parented to its area and positioned by NextSpot, so each call advances
            // the shared spot counter.
            var go = Obj(name, area.transform, NextSpot());
            Model(go, 2);
            go.AddComponent<Equipment>();
            return Source(go, label, description);
        }

        static HazardSource WorkerObj(HazardSource area, string name, string label, string title)
        {
            // Workers take a slot from the same counter as equipment, so the order of EquipmentObj
            // and WorkerObj calls decides where each one sits.
            var go = Obj(name, area.transform, NextSpot());
            Model(go, 1);
            // The job title is stored on the Employee and also used to build the source
            // description.
            go.AddComponent<Employee>().Title = title;
            return Source(go, label, title + " in " + area.Label + ".");
        }

        /// <summary>
        /// The shared slot counter, advanced by NextSpot and reset at the start of BuildPlant.
        /// </summary>
        static int spot;

        // places the things of an area side by side, in a row of three
        static Vector3 NextSpot()
        {
            // The counter cycles through i = 0, 1, 2, which gives x = -2.5, 0 and 2.5. For
            // example, spot 4 gives i 1 and x 0.
            var i = spot++ % 3;
            return new Vector3((i - 1) * 2.5f, 0, 0);
        }

        static HazardSource Doc(Transform parent, string name, string label, string description)
        {
            // Documents get no model and no Area or Equipment component, only a HazardSource built
            // from the name and parent.
            return Source(Obj(name, parent), label, description);
        }

        static Incident IncidentObj(Transform parent, string type, string description,
            int directCost, int indirectCost, int duration, int turnsToInvestigate, params string[] injuries)
        {
            // The incident's object name and its Type are the same string.
            var incident = Obj(type, parent).AddComponent<Incident>();
            incident.Type = type;
            incident.Description = description;
            incident.DirectCost = directCost;
            incident.IndirectCostPerTurn = indirectCost;
            incident.ActiveDuration = duration;
            incident.TurnsToInvestigate = turnsToInvestigate;
            incident.InjuryResultStrings = injuries;
            // Each incident starts with an empty investigation-results array.
            incident.InvestigationResults = new Incident.InvestigationResult[0];
            return incident;
        }

        /// <summary>
        /// A hazard of phase 0 on the linked source, hitting the workers of its area, with the incidents
        /// it can cause (their chances add up to 1; a null second incident is left out).
        /// </summary>
        static Hazard Haz(Transform parent, string name, Hazard.HazardType type, int severity, int exposure,
            float probability, HazardSource linked, string description,
            Incident first, float firstChance, Incident second, float secondChance)
        {
            // The severity and exposure integers are cast to the enums without range checks.
            var hazard = Obj(name, parent).AddComponent<Hazard>();
            hazard.Type = type;
            hazard.Severity = (Hazard.SeverityLevel)severity;
            hazard.Exposure = (Hazard.ExposureLevel)exposure;
            hazard.Probability = probability;
            hazard.LinkedSource = linked;
            hazard.Description = description;
            hazard.AffectArea = true;
            // The first incident is always included with its given chance, whatever that value is.
            var possible = new List<Hazard.PossibleIncident>
            {
                new Hazard.PossibleIncident { Incident = first, Probability = firstChance },
            };
            if (second != null)
            {
                possible.Add(new Hazard.PossibleIncident { Incident = second, Probability = secondChance });
            }
            // The list is copied to an array with one entry, or two when a second incident is
            // given.
            hazard.PossibleIncidents = possible.ToArray();
            return hazard;
        }

        static Hazard.MitigationData Mit(string text, int energy, int cash, int duration)
        {
            // Each control is marked available, with its duration varied by 1 in both directions.
            return new Hazard.MitigationData
            {
                Available = true,
                Text = text,
                EnergyCost = energy,
                CashCost = cash,
                Duration = duration,
                NegativeDurationVariance = 1,
                PositiveDurationVariance = 1,
            };
        }

        static void Reveals(Hazard hazard, HazardSource source, params PlayerActionType[] actions)
        {
            // Each call appends a new entry, so calling twice for the same hazard and source adds
            // two entries. Several actions in a single call share one entry.
            source.AvailableHazards.Add(new HazardSource.HazardEntry { Hazard = hazard, Actions = actions });
        }

        static ConvexHull2d Square2d(float half)
        {
            // The four corners are listed in order around the square, starting at (-half, -half).
            var hull = new ConvexHull2d();
            hull.Vertices = new List<Vector2>
            {
                new Vector2(-half, -half), new Vector2(half, -half), new Vector2(half, half), new Vector2(-half, half),
            };
            return hull;
        }
    }
}
