/*
 * Holds tunable game settings as serialised fields, some with defaults, which other components
 * read through game.Config.
 */
using System;
using UnityEngine;

[Serializable]
public class Config
{
	public bool PlayAsWorker;
	
    public int StartingMaxEnergy;
    public int StartingCash;
    public int CashEarnedPerTurn;
    public int CashEarnedPerEnergyPerTurn;
    public int CashSpentPerTurn;
    public int CashSavedPerEnergyPerTurn;
    public int CashPerEnergy;

    public int MaxTurns;
    public int CashGoal;
    public int MinimumCash;
    public int BasicActionEnergyCost;
    public int EngagementCap;
    public int EngagementFromInvolveAction;
    public int EngagementFromInvestigation;
    public int EngagementFromVisualInspection;
    public int EngagementFromObserveOperation;
    public int EngagementFromAreaInspection;
    public int EngagementFromAreaObservation;
    public int EngagementFromMitigation;
    public int InvolvementBonusThreshold;
    /// <summary>
    /// Employee compares this with the turn's starting engagement to decide whether risk colours
    /// are shown.
    /// </summary>
    public int EnergyBonusThreshold;

    public int EngagementDecayPerTurn;
    public int EngagementDecayPerPhase;

    public int EngagementPenaltyTier1;
    public int EngagementPenaltyTier2;

    public float VoluntaryInvolvementChance;

    public float HazardDensity = 1f;
    public float IncidentFrequencyScale = 1f;
    public int[] IncidentInvestigationCosts = new [] { 1, 2, 3 };
    public int MaxHazardRevealPerAction = 3;

    /// <summary>
    /// Colours are RGBA. The pickers apply the highlight colours, and the defaults are translucent
    /// blues at 0.4 alpha. Area, Employee and Equipment push the mouseover colours while hovered.
    /// </summary>
    public Color AreaHighlightColor = new Color(0, 0, 0.5f, 0.4f);
    public Color EmployeeHighlightColor = new Color(0, 0, 0.85f, 0.4f);
    public Color EquipmentHighlightColor = new Color(0, 0, 0.5f, 0.4f);
    public Color AreaMouseoverColor = Color.white;
    public Color EmployeeMouseoverColor = Color.white;
    public Color EquipmentMouseoverColor = Color.white;

    public Texture PlaceholderTexture;
    public string PlaceholderString;

    public string HazardLogHelpURL;

    public int InitialManagementInvolvement = 90;
    public int MaxManagementInvolvement = 100;

    public int ManagementLowAP = 25;
    public int ManagementHighAP = 50;
    public int ManagementScoreTier1Fail = 50;
    public int ManagementScoreTier2Fail = 25;
    public float ManagementScoreTier1Scale = 2;
    public float ManagementScoreTier2Scale = 3;
    public int ManagementScoreTier1Incidents = 2;
    public int ManagementScoreTier2Incidents = 3;
    public int ManagementLowAPLoss = 10;
    public int ManagementHighAPGain = 10;

    public int FirstIncidentTurn = 3;

    public Hazard.MitigationData[] CustomMitigationParameters;

    public int MinigameHazardsPerNode = 6;

    public int MaxIncidentsPerTurn = 1;
	
	public string TurnLabelSpec = "weeks"; //"shift", "day", etc.
	public string EnergyLabelSpec = "hours";
	public int TalkActionCost = 1;
	public int DefaultActionCost = 2;
    public int MitigationCostScale = 1;
	
	public int MaxVoluntaryReveals = 3;
	
	/// <summary>
	/// MemberwiseClone makes a shallow copy: value fields are separate, but the arrays, the texture
	/// and the strings are shared references, so changing an array element shows in both configs.
	/// </summary>
	public Config Clone()
	{
		return (Config)MemberwiseClone();
	}
}
