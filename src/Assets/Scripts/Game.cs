using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using Crucible.Collections;
using Crucible.Extensions;

using Pair = Crucible.Collections.Pair<string, string>;

/// <summary>
/// This the main Script for the MIG. It handles most of the state for the gameplay including:
/// - keeping track of all the hazards identified and mitigated
/// - raising events for the player to respond to (incidents, phase changes, etc.)
/// - activating and progressing through mitigations and investigations
/// - recording a log of events that occured during play
/// </summary>
public class Game : MonoBehaviour
{
    /// <summary>
    /// All of the balancing data, game vitals, and player settings
    /// </summary>
    public Config Config;

    /// <summary>
    /// The player's current state
    /// </summary>
    public Player Player;

    /// <summary>
    /// If this is true, the next level cheat is enabled
    /// </summary>
    public bool DebugMode;

    /// <summary>
    /// If this is true, no external interactions should occur and most events should not be raised since this is only a simulation.
    ///
    /// Right now this is in place for an ai simulation created to help balance the numbers in the game.
    /// </summary>
    public static bool SimulationMode = false;

    /// <summary>
    /// An audio source on the Application object for playing sounds
    /// </summary>
    AudioSource audio_source;

    /// <summary>
    /// The sound to play when a hazard is mitigated.
    /// </summary>
    public AudioClip MitigationSound;

    /// <summary>
    /// The sound to play when a mitigation expires.
    /// </summary>
    public AudioClip MitigationExpiredSound;

    /// <summary>
    /// The sound to play when a worker reports a hazard.
    /// </summary>
    public AudioClip WorkerReportedHazardSound;

    /// <summary>
    /// An array of turn numbers when a phase transition happens.
    /// </summary>
    public int[] PhaseTransitions;

    /// <summary>
    /// The current Active Phase starting at 0.
    /// </summary>
    int activePhase;

    /// <summary>
    /// The current turn number starting at 1.
    /// </summary>
    int turn;

    /// <summary>
    /// The gameobject with all the environment objects under it. (Areas, HazardSources, Equipment, Employees)
    /// </summary>
    GameObject environment;

    /// <summary>
    /// The gameobject with the all the Hazards for this level.
    /// </summary>
    GameObject hazards;

    /// <summary>
    /// The gameobject with all the incidents for this level.
    /// </summary>
    GameObject incidents;

    /// <summary>
    /// The complete log of this game (containing all turn logs).
    /// </summary>
    GameLog gameLog;

    /// <summary>
    /// The log for the current turn.
    /// </summary>
    TurnLog turnLog;

    /// <summary>
    /// The maximum number of new incidents allowed for this turn.
    /// </summary>
    int maxIncidents;

    //
    // Temporary Vitals
    //

    /// <summary>
    /// Hazard probability is scaled by this number at the start of the next turn if Management Failure is active
    /// </summary>
    float hazardProbabilityScale = 1;

    /// <summary>
    /// Management Failure is active if true.
    /// </summary>
    bool managementFailure = false;

    /// <summary>
    /// Engagement Bonus is active if true.
    /// </summary>
    bool engagementBonus = false;

    /// <summary>
    /// If Play as Worker play mode is active, contains the id of the presentation area for the one area this player can interact with.
    /// </summary>
    string playAsWorkerArea;


    /// <summary>
    /// If Play as Worker play mode is active, contains the display name of the presentation area for the one area this player can interact with.
    /// </summary>
    public string PlayAsWorkerAreaName { get; set; }

    //
    // Events
    //

    /// <summary>
    /// Raised at the start of every turn.
    /// </summary>
    public event System.Action TurnStarted;

    /// <summary>
    /// Raised at the end of turn if Player Engagement crosses the threshold for Energy Bonus activation.
    /// </summary>
    public event System.Action EnergyUpgraded;

    /// <summary>
    /// [Unused] Raised at the end of turn if Player Engagement crosses the penalty threshold for Energy Bonus deactivation.
    /// </summary>
    public event System.Action EnergyDowngraded;

    /// <summary>
    /// Raised at the end of turn if Player Engagement crosses the threshold for Involvement Bonus activation.
    /// </summary>
    public event System.Action InvolvementBonusActivated;

    /// <summary>
    /// Raised at the end of turn if Player Engagement crosses the penalty threshold for Involvement Bonus deactivation.
    /// </summary>
    public event System.Action InvolvementBonusDeactivated;

    /// <summary>
    /// Raised at the end of turn if Player Engagement crosses the penalty threshold for Management Failure activation with int tier 1 or 2 and bool whether penalty was already active.
    /// </summary>
    public event System.Action<int, bool> ManagementFailureActivated;

    /// <summary>
    /// Raised at the end of turn if Player Engagement crosses the penalty threshold for Management Failure deactivation.
    /// </summary>
    public event System.Action ManagementFailureDeactivated;

    /// <summary>
    /// Raised when the player reveals a hazard through actions and/or investigation.
    /// </summary>
    public event System.Action<Hazard> HazardRevealed;

    /// <summary>
    /// Raised when the player successfully mitigates a hazard.
    /// </summary>
    public event System.Action<Hazard> HazardMitigated;

    /// <summary>
    /// Raised when the player investigates an incident
    /// </summary>
    public event System.Action<Incident> IncidentInvestigated;

    /// <summary>
    /// Raised when an incident occurs
    /// </summary>
    public event System.Action<Incident> IncidentReported;

    /// <summary>
    /// Raised when an employee voluntarily reveals a hazard.
    /// </summary>
    public event System.Action<Employee,Hazard> HazardReportedByEmployee;

    /// <summary>
    /// The number of the current turn.
    /// </summary>
    public int Turn
    {
        get { return turn; }
    }

    public void EnableDebug()
    {
        DebugMode = true;
    }

    /// <summary>
    /// Returns a collection of all the hazards in the current phase of this scenario.
    /// </summary>
    public IEnumerable<Hazard> Hazards
    {
        // This depends on activePhase, so the set changes when EnterPhase runs.
        get { return hazards.GetComponentsInChildren<Hazard>().Where(h => h.Phase == activePhase); }
    }

    /// <summary>
    /// Returns a collection of all the incidents in this scenario.
    /// </summary>
    public IEnumerable<Incident> Incidents
    {
        get
        {
            foreach (var i in incidents.GetComponentsInChildren<Incident>())
                yield return i;
        }
    }

    /// <summary>
    /// Returns a collection of all the employees in the current phase of play.
    /// </summary>
    public IEnumerable<Employee> Employees
    {
        get
        {
            foreach (var e in environment.GetComponentsInChildren<Employee>())
                yield return e;
        }
    }

    /// <summary>
    /// Returns a collection of all the equipment in the current phase of play.
    /// </summary>
    public IEnumerable<Equipment> Equipment
    {
        get
        {
            foreach (var e in environment.GetComponentsInChildren<Equipment>())
                yield return e;
        }
    }

    /// <summary>
    /// Returns a collection of all the places in the current presentation.
    /// </summary>
    public IEnumerable<Area> Areas
    {
        get
        {
            foreach (var a in environment.GetComponentsInChildren<Area>())
                yield return a;
        }
    }

    /// <summary>
    /// Returns a collection of all the hazard sources in the current presentation.
    /// </summary>
    public IEnumerable<HazardSource> HazardSources
    {
        get
        {
            foreach (var s in environment.GetComponentsInChildren<HazardSource>())
                yield return s;
        }
    }

    /// <summary>
    /// Returns a collection of all the mesh colliders used for this current presention.
    /// </summary>
    public IEnumerable<SmartMeshCollider> MeshColliders
    {
        get
        {
            foreach (var s in environment.GetComponentsInChildren<SmartMeshCollider>())
                yield return s;
        }
    }

    /// <summary>
    /// Returns a back reference to the game log to which this scenario belongs.
    /// </summary>
    public GameLog Log
    {
        get { return gameLog; }
    }

    /// <summary>
    /// Returns the log of the current turn.
    /// </summary>
    public TurnLog TurnLog
    {
        get { return turnLog; }
    }

    /// <summary>
    /// Returns a reference to the Environment GameObject.
    /// </summary>
    public GameObject Environment
    {
        get { return environment; }
    }

    /// <summary>
    /// Returns a collection of all the hazards ever revealed up to this point.
    /// </summary>
    public IEnumerable<Hazard> HazardsIdentified
    {
        get { return Log.Turns.SelectMany(t => t.RevealedHazards); }
    }

    /// <summary>
    /// Returns a collection of all the hazards ever mitigated up to this point.
    /// </summary>
    public IEnumerable<Hazard> HazardsMitigated
    {
        get { return Log.Turns.SelectMany(t => t.MitigatedHazards); }
    }

    /// <summary>
    /// Returns all the cash the player has earned up to this point.
    /// </summary>
    public int CashEarned
    {
        get { return Log.Turns.Select(t => t.CashEarned).Sum(); }
    }

    /// <summary>
    /// Returns all the cash the player has spent up to this point.
    /// </summary>
    public int CashSpent
    {
        get { return Log.Turns.Select(t => t.CashSpent).Sum(); }
    }

    /// <summary>
    /// Returns all the cash the player has spent doing mitigations.
    /// </summary>
    public int CashSpentOnMitigations
    {
        get { return Log.Turns.SelectMany(t => t.MitigatedHazards).Select(h => h.CashSpent).Sum(); }
    }

    /// <summary>
    /// Return how much cash has been lost due to incidents this far.
    /// </summary>
    public int CashLostToIncidents
    {
        get
        {
            // Indirect costs are charged at the start of BeginNextTurn, before new incidents
            // spawn, while ActiveIncidents is captured afterwards. New incidents are therefore
            // removed so they count only their DirectCost in the turn they occur.
            return Log.Turns.Select(t =>
                t.ActiveIncidents.Except(t.NewIncidents).Sum(i => i.IndirectCostPerTurn) +
                t.NewIncidents.Select(i => i.DirectCost).Sum()
            ).Sum();
        }
    }

    /// <summary>
    /// Returns a collection of all the incidents that have actually occurred so far.
    /// </summary>
    public IEnumerable<Incident> IncidentsOccurred
    {
        get { return Log.Turns.SelectMany(t => t.NewIncidents); }
    }

    /// <summary>
    /// Returns a collection of all the player actions that have been performed so far.
    /// </summary>
    public IEnumerable<PlayerActionType> ActionsPerformed
    {
        get { return Log.Turns.SelectMany(t => t.ActionsPerformed); }
    }

    /// <summary>
    /// Returns the amount of money the player would earn by converting all energy and nothing else.
    /// </summary>
    public int EarningsAvailable
    {
        // Example: 3 energy at 10 per energy plus 50 per turn gives 80.
        get { return Player.Energy * Config.CashEarnedPerEnergyPerTurn + Config.CashEarnedPerTurn; }
    }

    /// <summary>
    /// Returns the current phase number
    /// </summary>
    public int ActivePhase
    {
        get { return activePhase; }
    }

    /// <summary>
    /// Returns the current safety score according to the formula in the design document.
    /// </summary>
    /// <value>The safety score.</value>
    public float SafetyScore
    {
        get
        {
            // Mitigated hazards score 2 and identified but unmitigated ones score 1, over 2 per
            // active hazard of the current phase. Example: 4 active hazards and 2 identified, 1 of
            // them mitigated, give (2 + 1) / 8 = 0.375. With no active hazards the divisor is zero
            // and the float result is infinite or NaN.
            return
                (float)((HazardsMitigated.Count() * 2) + (HazardsIdentified.Except(HazardsMitigated).Count())) /
                (Hazards.Count(h => h.Active) * 2);
        }
    }

    /// <summary>
    /// Returns the current Safety Culture vital according to the formula in the design document.
    /// </summary>
    /// <value>The safety culture.</value>
    public float SafetyCulture
    {
        // This is 1 when engagement equals EnergyBonusThreshold.
        get { return (float)Player.EmployeeEngagement / Config.EnergyBonusThreshold; }
    }

    public bool ManagementFailure
    {   get { return managementFailure; }    }
    public bool EngagementBonus
    {   get { return engagementBonus;   }   }
    public string PlayAsWorkerArea
    {   get { return playAsWorkerArea;  }   }

    /// <summary>
    /// Unity pre-initialization hook
    /// </summary>
    void Awake()
    {
        environment = GameObject.Find("Environment");
        hazards = GameObject.Find("Hazards");
        incidents = GameObject.Find("Incidents");

        Shader.WarmupAllShaders();

        // This is set before Reset, which reads HazardDensity and clones Config into the log. With
        // density 1 every hazard is active because the roll never exceeds 1.
        if(Config.PlayAsWorker)
        {
            Config.HazardDensity = 1;
        }

        Reset();
    }

    /// <summary>
    /// Unity initialization hook
    /// </summary>
    void Start()
    {
        UnityEngine.Random.seed = (int) System.DateTime.Now.Ticks;

        Crucible.Localization.Localizer.Specialize("turns", Config.TurnLabelSpec);
        Crucible.Localization.Localizer.Specialize("energy", Config.EnergyLabelSpec);

        audio_source = GameObject.Find("Application").audio;
        // Only the first turn uses the config value; EndTurn sets the cap for later turns.
        maxIncidents = Config.MaxIncidentsPerTurn;

        if (Config.PlayAsWorker)
        {
            LimitToOneArea();
        }

        BeginNextTurn();
    }

    /// <summary>
    /// Returns true if the game is over.
    /// </summary>
    public bool Over
    {
        get
        {
            // A MaxTurns of 0 or less removes the turn limit.
            return
                Player.Cash < Config.MinimumCash ||
                Player.Cash >= Config.CashGoal ||
                (Config.MaxTurns > 0 && turn >= Config.MaxTurns);
        }
    }

    /// <summary>
    /// Reveal a hazard as discovered.
    /// </summary>
    /// <param name="h">The hazard that has been revealed</param>
    public void RevealHazard(Hazard h)
    {
        RevealHazard(h, null);
    }

    /// <summary>
    /// Reveal a hazard.
    /// </summary>
    /// <param name="h">The hazard that has been revealed</param>
    /// <param name="revealedBy">The HazardSource that revealed this hazard</param>
    public void RevealHazard(Hazard h, HazardSource revealedBy)
    {
        // Revealing again does nothing, so HazardsFound and the turn log count each reveal once.
        if (h.Revealed)
            return;

        // A hazard without a LinkedSource is never marked revealed.
        if (h.LinkedSource != null)
        {
            h.Revealed = true;
            h.LinkedSource.HazardsFound++;
            h.RevealedTurn = Turn;

            turnLog.RevealedHazards.Add(h);
            h.RevealSource = revealedBy;

            if (HazardRevealed != null && !SimulationMode)
            {
                HazardRevealed(h);
            }
        }
    }

    /// <summary>
    /// Tries to perform the specified player action on the target. The player must have enough energy to afford the action.
    /// </summary>
    /// <param name="action">The action to try (Visual Inspection, Observe Operation, Inspect Area, Involve Employee, Observe Area)</param>
    /// <param name="target">The target of the action</param>
    /// <param name="revealedHazards">The hazards that have been newly revealed (stored as an out parameter of type Hazard[])</param>
    /// <returns>True if the action was successful</returns>
    public bool TryPerformAction(PlayerActionType action, HazardSource target, out Hazard[] revealedHazards)
    {
        // On failure nothing is changed and revealedHazards is null.
        if (!Player.TrySpendEnergy(target.GetActionCost(action)))
        {
            revealedHazards = null;
            return false;
        }

        switch (action)
        {
            case PlayerActionType.VisualInspection:
                target.GetComponent<Equipment>().TimesInspected++;
                Player.EmployeeEngagement += Config.EngagementFromVisualInspection;
                break;
            case PlayerActionType.ObserveOperation:
                target.GetComponent<Equipment>().TimesObserved++;
                Player.EmployeeEngagement += Config.EngagementFromObserveOperation;
                break;
            case PlayerActionType.InspectArea:
                target.GetComponent<Area>().TimesInspected++;
                Player.EmployeeEngagement += Config.EngagementFromAreaInspection;
                break;
            case PlayerActionType.InvolveEmployee:
                target.GetComponent<Employee>().TimesTalked++;
                Player.EmployeeEngagement += Config.EngagementFromInvolveAction;
                break;

            case PlayerActionType.ObserveArea:
                Player.EmployeeEngagement += Config.EngagementFromAreaObservation;
                break;
        }

        target.TimesUsed++;

        // At most MaxHazardRevealPerAction hazards are revealed per action.
        revealedHazards = target.GetRevealableHazards(action).Take(Config.MaxHazardRevealPerAction).ToArray();

        foreach(var h in revealedHazards)
        {
            if(action == PlayerActionType.InvolveEmployee)
            {
                // The reporter is set before RevealHazard so HazardRevealed listeners can read it.
                h.Reporter = target.GetComponent<Employee>();
            }

            RevealHazard(h);
        }

        // ManagementAPSpent weighs energy by source: actions at 0.9, mitigations at 1.4 and
        // investigations at 0.5. EndTurn compares it with ManagementLowAP and ManagementHighAP to
        // set next turn's incident cap.
        turnLog.ManagementAPSpent += action.GetCost() * .9f;

        turnLog.ActionsPerformed.Add(action);

        return true;
    }

    /// <summary>
    /// Tries to activate a mitigation against a hazard.
    /// </summary>
    /// <param name="h">The hazard to mitigate</param>
    /// <param name="m">The mitigation to activate</param>
    /// <returns>True if successful</returns>
    public bool TryMitigateHazard(Hazard h, Hazard.MitigationData m)
    {
        // Only energy gates the mitigation; cash is not checked here.
        if (!Player.TrySpendEnergy(m.EnergyCost))
        {
            return false;
        }

        Player.SpendCash(m.CashCost);
        turnLog.CashSpent += m.CashCost;

        h.Mitigated = true;
        h.ChosenMitigation = m;
        h.CashSpent = m.CashCost;
        h.LinkedSource.HazardsMitigated++;

        /* NOTE: Enforcing >= 1 for simplicity both here and in the spreadsheet.
           This is a case where the data editor shouldn't be able to use 0. */
        h.MitigationTurnsLeft = Mathf.Max(1, m.Duration + UnityEngine.Random.Range(0, m.NegativeDurationVariance + m.PositiveDurationVariance + 1) - m.NegativeDurationVariance);
        Player.EmployeeEngagement += Config.EngagementFromMitigation;
        turnLog.MitigatedHazards.Add(h);

        // Ratings are recomputed now because mitigated hazards drop out of each employee's risk
        // score.
        ComputeRiskRatings();

        // Boost the mitigation AP a little bit
        turnLog.ManagementAPSpent += m.EnergyCost * 1.4f;

        if (HazardMitigated != null && !SimulationMode)
        {
            audio.PlayOneShot(MitigationSound);
            HazardMitigated(h);
        }

        return true;
    }

    /// <summary>
    /// Tries to investigate an incident to reveal the next step of causes.
    /// </summary>
    /// <param name="i">The incident to try investigating</param>
    /// <returns>True if successful</returns>
    public bool TryInvestigateIncident(Incident i)
    {
        if (!Player.TrySpendEnergy(i.NextEnergyCost))
        {
            return false;
        }

        // NextEnergyCost is read before AdvanceInvestigationLevel, so both the charge and the AP
        // credit are for the step being paid for.
        turnLog.ManagementAPSpent += i.NextEnergyCost / 2f;

        i.AdvanceInvestigationLevel();
        turnLog.IncidentInvestigations.Add(i);

        foreach (var h in i.CurrentRevealedHazards)
        {
            RevealHazard(h);
        }

        if (IncidentInvestigated != null && !SimulationMode)
        {
            IncidentInvestigated(i);
        }

        return true;
    }

    /// <summary>
    /// Converts a specifed amount of energy into cash.
    /// 
    /// NOTE: All energy coming from the player should route through this function to properly track the extra cash.
    /// </summary>
    /// <param name="energy">The amount of energy to convert to cash</param>
    public void ConvertEnergyToCash(int energy)
    {
        // Converting more energy than the player has throws rather than clamping. Example: 3
        // energy at a CashPerEnergy of 10 adds 30 cash.
        if(energy > Player.Energy)
            throw new System.Exception("Energy underflow!");

        var moneygained = energy * Config.CashPerEnergy;

        Player.Energy -= energy;
        Player.Cash += moneygained;

        turnLog.CashEarned += moneygained;
    }

    /// <summary>
    /// Restores the game object to its initial state.
    /// </summary>
    public void Reset()
    {
        gameLog = new GameLog();
        // The config is cloned so the log keeps the settings in force at Reset even if Config
        // changes later.
        gameLog.Config = Config.Clone();

        //Set up the for start with correct initial state.
        Player.Energy = Config.StartingMaxEnergy;
        Player.MaxEnergy = Config.StartingMaxEnergy;
        Player.Cash = Config.StartingCash;
        Player.ManagementInvolvement = Config.InitialManagementInvolvement;
        // Engagement starts at half the cap, the same midpoint used for maxSeverity, so early
        // incidents are limited to severity 1 or below.
        Player.EmployeeEngagement = Config.EngagementCap / 2;

        // This is zero so that the BeginNextTurn called from Start makes the first turn 1.
        turn = 0;
        hazardProbabilityScale = 1;

        // Hazards is filtered by activePhase, so only the current phase's hazards are reset here.
        foreach (var h in Hazards)
        {
            // HazardDensity is the chance that each hazard is active this game.
            h.Active = UnityEngine.Random.Range(0f, 1f) <= Config.HazardDensity;
            h.Revealed = false;
            h.Mitigated = false;
        }

        // Clones made by ActivateIncident carry a Cause, so destroying those leaves the incident
        // templates.
        Incidents.Where(i => i.Cause != null).Select(i => i.gameObject).Each(Destroy);

        foreach (var e in Employees)
        {
            e.RiskRating = e.BaseRiskRating;
            e.TimesTalked = 0;
        }

        foreach (var a in Areas)
        {
            a.TimesInspected = 0;
        }

        foreach (var m in Equipment)
        {
            m.TimesInspected = 0;
            m.TimesObserved = 0;
        }

        foreach (var s in HazardSources)
        {
            s.HazardsFound = 0;
            s.HazardsMitigated = 0;
            s.TimesUsed = 0;
        }
    }

    /// <summary>
    /// Activates an incident with the specified hazard as the cause.
    /// 
    /// This method also sets up the resultant investigation data as well.
    /// </summary>
    /// <param name="incident">The incident to occur.</param>
    /// <param name="cause">The hazard that caused the incident.</param>
    /// <param name="managmentFail">Whether the incident was caused by management failure</param>
    public void ActivateIncident(Incident incident, Hazard cause, bool managmentFail)
    {
        // The incident is cloned under the template's parent so Incidents finds the copy while the
        // template stays unchanged.
        var newincidentgobj = Instantiate(incident.gameObject) as GameObject;
        newincidentgobj.transform.parent = incident.transform.parent;

        var newincident = newincidentgobj.GetComponent<Incident>();
        newincident.Active = true;
        newincident.TurnsLeftToInvestigate = newincident.TurnsToInvestigate;
        newincident.TurnsLeft = newincident.ActiveDuration;
        newincident.ResetInvestigationLevel();

        newincident.Cause = cause;
        newincident.ManagementFail = managmentFail;

        // The victim is the first employee exposed to the cause, or a random employee if none is
        // exposed.
        newincident.Victim =
            Employees.Where(e => GetEmployeeHazards(e).Contains(cause)).DefaultIfEmpty(Employees.Random()).First();

        // The cause is revealed at once, so step 1 of the investigation names an already revealed
        // hazard.
        RevealHazard(cause);

        var investigations = new List<Incident.InvestigationResult>();
        investigations.Add(new Incident.InvestigationResult() {
            Explanation = "${Incident_Investigation/Step1}",
            RevealedHazards = new[] {  newincident.Cause, }
        });

        // Later steps reveal unrevealed active hazards at the cause's location, with
        // same-equipment ones first and each group shuffled.
        var samesource = Hazards.Where(h =>
            h.Active && !h.Revealed && h.Location == cause.Location && h.Equipment == cause.Equipment).Shuffle();
        var samearea = Hazards.Where(h =>
            h.Active && !h.Revealed && h.Location == cause.Location).Except(samesource).Shuffle();

        var others = samesource.Concat(samearea);

        // Steps 2 and 3 take up to 3 hazards each, and a step with none ends the list. Example: 4
        // candidates give step 2 three hazards and step 3 one, while none gives only step 1.
        for (int i = 2; i <= 3; i++)
        {
            var result = new Incident.InvestigationResult();
            result.Explanation = "${Incident_Investigation/Step" + i + "}";
            var hazardsToTake = Mathf.Min(others.Count(), 3);
            result.RevealedHazards = others.Take(hazardsToTake).ToArray();
            others = others.Skip(hazardsToTake);

            if (hazardsToTake > 0)
            {
                investigations.Add(result);
            }
            else
            {
                break;
            }
        }

        newincident.InvestigationResults = investigations.ToArray();

        Player.SpendCash(newincident.DirectCost);
        turnLog.CashSpent += newincident.DirectCost;

        turnLog.NewIncidents.Add(newincident);

        if (IncidentReported != null && !SimulationMode)
        {
            IncidentReported(newincident);
        }
    }

    /// <summary>
    /// Updates all vitals and advances the current turn.
    /// </summary>
    public void BeginNextTurn()
    {
        // The turn is incremented before the log is created, so the new TurnLog belongs to the new
        // turn number and records values from before incident costs.
        ++turn;

        turnLog = new TurnLog()
        {
            StartingEnergy = this.Player.Energy,
            StartingCash = this.Player.Cash,
            StartingEngagement = this.Player.EmployeeEngagement
        };

        gameLog.Turns.Add(turnLog);

        // deduct incident costs
        foreach (var i in Incidents.Where(x => x.Active))
        {
            // Only incidents still active from earlier turns are charged here. Ones spawned below
            // are first charged next turn.
            this.Player.Cash -= i.IndirectCostPerTurn;
            this.turnLog.CashSpent += i.IndirectCostPerTurn;
        }

        // transition phases
        if (PhaseTransitions.Contains(turn))
        {
            // incidents from the last scenario expire when we change phases
            foreach (var i in Incidents)
                i.Active = false;
        }

        // A turn listed in PhaseTransitions spawns no incidents.
        var incidentsremaining = PhaseTransitions.Contains(turn) ? 0 : maxIncidents;

        // Each pass uses up one slot whether or not an incident fires, so maxIncidents bounds
        // attempts, not outcomes. No incidents happen before FirstIncidentTurn.
        while (turn >= Config.FirstIncidentTurn && incidentsremaining > 0)
        {
            // We can't spawn hazards that are worse than the level of trust the employees have in the player to handle the situation
            int maxSeverity = Mathf.Max(0, (Config.EngagementCap / 2 - Player.EmployeeEngagement) / 10) + 1;
            // maxSeverity above uses integer division. With EngagementCap 100 and engagement 20,
            // (50 - 20) / 10 + 1 = 4, and any engagement above 40 gives 1. Hazards whose source
            // already caused an active incident are excluded, so a source has at most one active
            // incident at a time.
            var all_hazards_to_spawn = Hazards.Where(x => x.Active && !x.Mitigated && (int)x.Severity <= maxSeverity && !Incidents.Any(i => i.Active && i.Cause != null && i.Cause.LinkedSource == x.LinkedSource));

            // The chance that no hazard fires is the product of each (1 - p × scale). It is then
            // normalised together with the raw weights so that all outcomes sum to 1. Example:
            // weights 0.1 and 0.2 give 0.72 for nothing and a total of 1.02, so nothing is about
            // 0.706 and the hazards about 0.098 and 0.196. With no candidates, nothing has weight
            // 1.
            var nothappen = all_hazards_to_spawn.Aggregate(1f, (p, h) => p * (1 - h.Probability * hazardProbabilityScale));
            var total = nothappen + all_hazards_to_spawn.Sum(h => h.Probability * hazardProbabilityScale);

            nothappen /= total;

            var roll = UnityEngine.Random.Range(0f, 1f);

            if (roll < nothappen)
            {
                // Nothing happens
                incidentsremaining--;
                continue;
            }
            roll -= nothappen;

            Hazard choosen_hazard = null;
            var possible_hazards = all_hazards_to_spawn;
            
            // Walks the candidates, subtracting each normalised weight. The chosen hazard is the
            // one whose weight takes roll below zero, or the last one if rounding leaves roll at
            // or above zero.
            while(roll >= 0 && possible_hazards.FirstOrDefault() != null)
            {
                choosen_hazard = possible_hazards.FirstOrDefault();
                roll -= choosen_hazard.Probability * hazardProbabilityScale / total;
                possible_hazards = possible_hazards.Skip(1);
            }

            if (choosen_hazard != null)
            {
                //We got an incident, now lets pick which specific incident it will be

                var incidentchoice = UnityEngine.Random.Range(0f, 1f);

                // PossibleIncidents probabilities are read as a cumulative table. If they sum to
                // less than 1 and the roll lands past them, the hazard fires but no incident is
                // created.
                foreach (var i in choosen_hazard.PossibleIncidents)
                {
                    if (incidentchoice <= i.Probability)
                    {
                        ActivateIncident(i.Incident, choosen_hazard, managementFailure);
                        break;
                    }
                    else
                    {
                        incidentchoice -= i.Probability;
                    }
                }
            }
            incidentsremaining--;
        }

        // The phase changes after incident spawning and before voluntary reveals and risk ratings,
        // which then see the new phase's hazards and employees.
        for (int i = 0; i < PhaseTransitions.Length; i++)
        {
            if (PhaseTransitions[i] == turn)
            {
                EnterPhase(i);
            }
        }

        // This snapshot is read by CashLostToIncidents.
        turnLog.ActiveIncidents = Incidents.Where(x => x.Active).ToList();

        // check to see if player is awesome enough to get employees to come to us
        if (Player.EmployeeEngagement >= Config.InvolvementBonusThreshold)
        {
            // Only current-phase employees take part. Each employee–hazard pair is rolled once
            // with VoluntaryInvolvementChance, in order, until MaxVoluntaryReveals reveals
            // succeed.
            var revelable = Employees.Where(e => e.ActivePhase == activePhase)
                .Select(x => x.GetComponent<HazardSource>().GetRevealableHazards(PlayerActionType.InvolveEmployee).Select(y => new Pair<Employee, Hazard>(x, y))).Flatten();
            var maxvoluntaryleft = Config.MaxVoluntaryReveals;

            foreach (var combo in revelable)
            {
                if(maxvoluntaryleft <= 0) { break; }

                if (UnityEngine.Random.Range(0f, 1f) < Config.VoluntaryInvolvementChance)
                {
                    turnLog.VoluntaryInvolvements.Add(combo);
                    RevealHazard(combo.Second);
                    combo.Second.Reporter = combo.First;
                    audio.PlayOneShot(WorkerReportedHazardSound);
                    if (HazardReportedByEmployee != null && !SimulationMode)
                    {
                        HazardReportedByEmployee(combo.First, combo.Second);
                    }
                    --maxvoluntaryleft;
                }
            }
        }

        ComputeRiskRatings();

        turnLog.StartingMIScore = Player.ManagementInvolvement;

        if (TurnStarted != null && !SimulationMode)
        {
            TurnStarted();
        }
    }

    /// <summary>
    /// Adjust internal state to handle a change between the current phase and the specified one.
    /// </summary>
    /// <param name="phase">The phase to move to</param>
    void EnterPhase(int phase)
    {
        activePhase = phase;
    }

    /// <summary>
    /// Returns a collection of all the hazards that could affect the specified employee if not mitigated.
    /// </summary>
    /// <param name="e">The employee to check against.</param>
    /// <returns>The hazards</returns>
    IEnumerable<Hazard> GetEmployeeHazards(Employee e)
    {
        // Employee names are expected as "area\object". Without a backslash objectName is empty,
        // and since every string ends with the empty string, all operator hazards in that area
        // then match.
        var pieces = e.name.Split('\\');

        var areaName = pieces[0];
        var objectName = pieces.Length > 1 ? pieces[1] : string.Empty;

        return Hazards.Where(h => h.Active && !h.Mitigated)
            .Where(h => h.AffectGlobal ||
				        (h.AffectOperator && h.name.EndsWith(objectName) && h.name.StartsWith(areaName)) ||
				        (h.AffectArea && h.name.StartsWith(areaName)));
    }

    /// <summary>
    /// Computes the current risk rating (0, 1, 2) for all the employees in the current phase.
    /// </summary>
    void ComputeRiskRatings()
    {
        var RiskScores = new Dictionary<Employee, int>();

        var currentEmployees = Employees.Where(e => e.ActivePhase == activePhase);

        foreach (var employee in currentEmployees)
        {
            RiskScores[employee] = GetEmployeeHazards(employee).Sum(h => (int)h.Severity * (int)h.Exposure);
        }

        // Thresholds come from distinct scores, not from employees. Example: distinct scores 0, 4,
        // 6, 9, 12 give index 1, medium 4 and high 6, so 0–4 rate 0, 5–6 rate 1 and anything above
        // 6 rates 2. With one or two distinct scores both thresholds are the lowest score, so
        // everyone above it rates 2. With no current employees, ratings are left as they were.
        int[] SortedRisks = RiskScores.Select(p => p.Value).Distinct().OrderBy(x => x).ToArray();

        if (SortedRisks.Length > 0)
        {
            int index = SortedRisks.Length / 3;
            int mediumRisk = SortedRisks[index];
            int highRisk = SortedRisks[index * 2];

            foreach (var employee in currentEmployees)
            {
                if (RiskScores[employee] <= mediumRisk)
                {
                    employee.RiskRating = 0;
                }
                else if (RiskScores[employee] <= highRisk)
                {
                    employee.RiskRating = 1;
                }
                else
                {
                    employee.RiskRating = 2;
                }
            }
        }
    }

    /// <summary>
    /// Updates vitals and state to match the end of the current turn.
    /// </summary>
    public void EndTurn()
    {
        // Earnings use the energy left before the refill below. They are logged now but added to
        // cash only at the end, after upkeep.
        var EarningsAvailableTemp = EarningsAvailable;

        turnLog.CashEarned += EarningsAvailableTemp;

        // Each unspent energy lowers upkeep. Example: with 5 energy left and 4 saved per energy,
        // an upkeep of 100 becomes 100 - 5 × 4 = 80.
        var upkeepCost = Config.CashSpentPerTurn - Config.CashSavedPerEnergyPerTurn*Player.Energy;
        Player.SpendCash(upkeepCost);
        turnLog.CashSpent += upkeepCost;

        turnLog.EnergySpent = turnLog.StartingEnergy - Player.Energy;
        turnLog.EndingEnergy = Player.Energy;

        // First determine max incidents for next turn
        maxIncidents = Config.ManagementScoreTier1Incidents;
        if(turnLog.ManagementAPSpent <= Config.ManagementLowAP)
        {
            maxIncidents = Config.ManagementScoreTier2Incidents;
            Player.ManagementInvolvement -= Config.ManagementLowAPLoss;
        }
        if(turnLog.ManagementAPSpent >= Config.ManagementHighAP)
        {
            maxIncidents = 1;
            Player.ManagementInvolvement += Config.ManagementHighAPGain;
        }
        // Management involvement is kept within 0..MaxManagementInvolvement.
        Player.ManagementInvolvement = Mathf.Clamp(Player.ManagementInvolvement, 0, Config.MaxManagementInvolvement);
        turnLog.EndingMIScore = Player.ManagementInvolvement;

        //Then apply end of turn rule for management failure
        if(Player.EmployeeEngagement <= Config.EngagementPenaltyTier2)
        {
            hazardProbabilityScale = Config.ManagementScoreTier2Scale;
            bool alreadyactive = managementFailure;
            managementFailure = true;
            if (ManagementFailureActivated != null && !SimulationMode)
            {
                ManagementFailureActivated(2, alreadyactive);
            }
        }
        else if (Player.EmployeeEngagement <= Config.EngagementPenaltyTier1)
        {
            hazardProbabilityScale = Config.ManagementScoreTier1Scale;
            bool alreadyactive = managementFailure;
            managementFailure = true;
            if (ManagementFailureActivated != null && !SimulationMode)
            {
                ManagementFailureActivated(1, alreadyactive);
            }
        }
        else if(turnLog.StartingEngagement <= Config.EngagementPenaltyTier1)
        {
            hazardProbabilityScale = 1;
            managementFailure = false;
            if (ManagementFailureDeactivated != null && !SimulationMode)
            {
                ManagementFailureDeactivated();
            }
        }

        //Then other end of turn rules
        foreach (var incident in Incidents.Where(x => x.Active))
        {
            incident.TurnsLeftToInvestigate--;
            // TurnsLeft is set when the incident occurs in BeginNextTurn, so an incident is
            // charged indirect cost for ActiveDuration - 1 later turns. With ActiveDuration 1 it
            // goes inactive before any indirect charge.
            if (--incident.TurnsLeft < 1)
            {
                incident.Active = false;
            }
        }

        foreach(var h in Hazards.Where(x => x.Active && x.Mitigated))
        {
            // The value is compared before it is decremented. A mitigation with
            // MitigationTurnsLeft 1 survives this EndTurn at 0 and expires at the next one. Expiry
            // also clears Revealed, so the hazard must be found again and can be logged as
            // revealed a second time.
            if(h.MitigationTurnsLeft-- < 1)
            {
                turnLog.ExpiredMitigations.Add(h);
                h.Mitigated = false;
                h.Revealed = false;
            }
        }
        if(turnLog.ExpiredMitigations.Count > 0)
        {
            audio_source.PlayOneShot(MitigationExpiredSound);
        }

        // Decay scales with next turn's maxIncidents, so a decay of 2 with 3 incidents removes 6.
        // The result is kept within 0..EngagementCap.
        Player.EmployeeEngagement = Mathf.Min(Mathf.Max(0, Player.EmployeeEngagement - Config.EngagementDecayPerTurn*maxIncidents), Config.EngagementCap);

        for(int i = 0; i < PhaseTransitions.Length; i++)
        {
            // Extra decay applies when the next turn starts a new phase.
            if (PhaseTransitions[i] == turn + 1)
            {
                Player.EmployeeEngagement = Mathf.Min(Mathf.Max(0, Player.EmployeeEngagement - Config.EngagementDecayPerPhase*maxIncidents), Config.EngagementCap);
            }
        }
        
        // EnergyUpgraded fires on every EndTurn while engagement is at or above the threshold, not
        // only when it is crossed, and it does not change engagementBonus. Bonus deactivation is
        // raised only when the turn started at or above the involvement threshold.
        if(Player.EmployeeEngagement >= Config.EnergyBonusThreshold)
        {
            if(EnergyUpgraded != null && !SimulationMode)
            {
                EnergyUpgraded();
            }
        }
        else if(Player.EmployeeEngagement >= Config.InvolvementBonusThreshold)
        {
            engagementBonus = true;
            if(InvolvementBonusActivated != null && !SimulationMode)
            {
                InvolvementBonusActivated();
            }
        }
        else if(turnLog.StartingEngagement >= Config.InvolvementBonusThreshold)
        {
            engagementBonus = false;
            if(InvolvementBonusDeactivated != null && !SimulationMode)
            {
                InvolvementBonusDeactivated();
            }
        }
        
        turnLog.EndingEngagement = Player.EmployeeEngagement;

        Player.Cash += EarningsAvailableTemp;
        turnLog.EndingCash = Player.Cash;

        // Energy refills only after earnings and upkeep have used the leftover amount.
        Player.Energy = Player.MaxEnergy;
    }

    // This function changes all of the settings of a level so that it functions for play as worker play mode.
    private void LimitToOneArea()
    {
        // List all possible areas.
        HashSet<Pair> possible_areas = new HashSet<Pair>();
        foreach (var h in Hazards)
        {
            possible_areas.Add(new Pair(h.RawLocation, h.Location));
        }

        // Pick one area at random and record it for future reference.
        var selectedarea = possible_areas.Random();
        // The RawLocation is the key that the collider filter and camera presets below match on.
        playAsWorkerArea = selectedarea.First;
        PlayAsWorkerAreaName = selectedarea.Second;

        // Disable all mesh colliders except for the ones in the chosen zone
        foreach (var c in MeshColliders)
        {
            c.enabled = false;
            var source = c.GetComponent<HazardSource>();
            if (source != null)
            {
                // A collider stays enabled only if its source offers a hazard in the chosen area.
                foreach (var h in source.AvailableHazards)
                {
                    if (h.Hazard.RawLocation == playAsWorkerArea)
                    {
                        c.enabled = true;
                    }
                }
            }
        }

        // Reposition the camera to match the area
        var campos = GetComponent<CameraPan>();
        if (playAsWorkerArea == "receiving")
        {
            campos.X = -.1f;
            campos.Y = -13.2f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(0);
        }
        else if (playAsWorkerArea == "shipping")
        {
            campos.X = 9.7f;
            campos.Y = -2.9f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(0);
        }
        else if (playAsWorkerArea == "stamping")
        {
            campos.X = -5.6f;
            campos.Y = 4.2f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(0);
        }
        else if (playAsWorkerArea == "shearing")
        {
            campos.X = -13.1f;
            campos.Y = -1.6f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(0);
        }
        else if (playAsWorkerArea == "finishing")
        {
            campos.X = 0.7f;
            campos.Y = 10;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(0);
        }
        else if (playAsWorkerArea == "triage")
        {
            campos.X = 13.3f;
            campos.Y = -20.1f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(17, 0);
        }
        else if (playAsWorkerArea == "trauma room")
        {
            campos.X = -6.9f;
            campos.Y = -11.28f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(23, 0);
        }
        else if (playAsWorkerArea == "treatment room")
        {
            campos.X = -19.47f;
            campos.Y = 3.6f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(22f, 0);
        }
        else if (playAsWorkerArea == "isolation room")
        {
            campos.X = -6.19f;
            campos.Y = 19.02f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(22f, 0);
        }
        else if (playAsWorkerArea == "nurse station")
        {
            campos.X = -2.7f;
            campos.Y = 1.01f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(22f, 0);
        }
        else if (playAsWorkerArea == "waiting area")
        {
            campos.X = 17.57f;
            campos.Y = -11.94f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(22f, 0);
        }
        else if (playAsWorkerArea == "ambulance entrance")
        {
            campos.X = 5.8f;
            campos.Y = -23.86f;
            GameObjectExtensions.FindObjectOfType<CameraControl>().ZoomIn(23f, 0);
        }
        // Areas without a preset keep the current camera position, but Apply still runs.
        campos.Apply(0);
    }
}
