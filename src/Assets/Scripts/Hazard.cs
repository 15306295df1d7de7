using System;
using System.Linq;
using UnityEngine;

using Crucible.Extensions;

/// <summary>
/// A hazard of the workplace, kept under the "Hazards" object.
///
/// Its object name says where it stands: "area\object" (for example "stamping\press"), or just "area".
/// </summary>
public class Hazard : MonoBehaviour
{
    public enum HazardType
    {
        Chemical,
        Electrical,
        Ergonomic,
        Fall,
        Fire,
        Machine,
        Noise,
        StruckBy,
    }

    public enum SeverityLevel
    {
        Low = 1,
        Medium = 2,
        High = 3,
    }

    public enum ExposureLevel
    {
        Low = 1,
        Medium = 2,
        High = 3,
    }

    /// <summary>
    /// A control that fixes the hazard for a while.
    /// </summary>
    [Serializable]
    public class MitigationData
    {
        public bool Available;
        public string Text;
        public int EnergyCost;
        public int CashCost;
        public int Duration;
        public int NegativeDurationVariance;
        public int PositiveDurationVariance;
    }

    /// <summary>
    /// An incident this hazard can cause, with its chance once the hazard causes one.
    /// </summary>
    [Serializable]
    public class PossibleIncident
    {
        public Incident Incident;
        public float Probability;
    }

    /// <summary>
    /// The phase of play this hazard belongs to.
    /// </summary>
    public int Phase;

    public bool Active;
    public bool Revealed;
    public bool Mitigated;

    public int RevealedTurn;

    /// <summary>
    /// The source whose action revealed this hazard, if any.
    /// </summary>
    public HazardSource RevealSource;

    /// <summary>
    /// The employee who reported this hazard, if any.
    /// </summary>
    public Employee Reporter;

    /// <summary>
    /// The area, equipment or worker this hazard is on.
    /// </summary>
    public HazardSource LinkedSource;

    public HazardType Type;
    public SeverityLevel Severity = SeverityLevel.Low;
    public ExposureLevel Exposure = ExposureLevel.Low;

    /// <summary>
    /// The chance per turn that this hazard causes an incident.
    /// </summary>
    public float Probability;

    public PossibleIncident[] PossibleIncidents = new PossibleIncident[0];

    public bool AffectGlobal;
    public bool AffectOperator;
    public bool AffectArea;

    public MitigationData PPEMitigation = new MitigationData();
    public MitigationData AdministrativeMitigation = new MitigationData();
    public MitigationData EngineeringMitigation = new MitigationData();
    public MitigationData SubstitutionMitigation = new MitigationData();
    public MitigationData GenericMitigation = new MitigationData();

    /// <summary>
    /// The control applied last, if any.
    /// </summary>
    public MitigationData ChosenMitigation;

    public int CashSpent;
    public int MitigationTurnsLeft;

    public string Description;

    /// <summary>
    /// Unity pre-initialization hook: scales the controls' cash cost by the game's MitigationCostScale.
    /// </summary>
    void Awake()
    {
        var scale = GameObjectExtensions.FindObjectOfType<Game>().Config.MitigationCostScale;

        foreach (var m in new[] { PPEMitigation, AdministrativeMitigation, EngineeringMitigation, SubstitutionMitigation, GenericMitigation })
        {
            m.CashCost *= scale;
        }
    }

    /// <summary>
    /// The id of the area this hazard is in (the part of its name before '\').
    /// </summary>
    public string RawLocation
    {
        get { return name.Split('\\')[0]; }
    }

    /// <summary>
    /// The name of the object this hazard is on (the part of its name after '\'), or "" if it is on the area.
    /// </summary>
    public string Equipment
    {
        get
        {
            var pieces = name.Split('\\');
            return pieces.Length > 1 ? pieces[1] : string.Empty;
        }
    }

    /// <summary>
    /// The display name of the area this hazard is in: the label of the area named RawLocation, else RawLocation.
    /// </summary>
    public string Location
    {
        get
        {
            var raw = RawLocation;
            var environment = GameObject.Find("Environment");
            if (environment != null)
            {
                var area = environment.GetComponentsInChildren<Area>().FirstOrDefault(a => a.name == raw);
                if (area != null)
                {
                    var source = area.GetComponent<HazardSource>();
                    if (source != null && !string.IsNullOrEmpty(source.Label))
                        return source.Label;
                }
            }
            return raw;
        }
    }

    /// <summary>
    /// The location, followed by the equipment or worker the hazard is on.
    /// </summary>
    public string FullLocation
    {
        get
        {
            if (LinkedSource != null &&
                (LinkedSource.GetComponent<Equipment>() != null || LinkedSource.GetComponent<Employee>() != null))
            {
                return Location + " - " + LinkedSource.Label;
            }
            return Location;
        }
    }

    /// <summary>
    /// The text of the chosen control.
    /// </summary>
    public string MitigationText
    {
        get { return ChosenMitigation != null ? ChosenMitigation.Text : string.Empty; }
    }

    /// <summary>
    /// The cash cost of the chosen control.
    /// </summary>
    public int CashCost
    {
        get { return ChosenMitigation != null ? ChosenMitigation.CashCost : 0; }
    }

    /// <summary>
    /// The energy cost of the chosen control.
    /// </summary>
    public int EnergyCost
    {
        get { return ChosenMitigation != null ? ChosenMitigation.EnergyCost : 0; }
    }
}
