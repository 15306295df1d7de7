/*
 * Makes an employee figure clickable: hovering shows a tooltip with its label and title, and a
 * click opens the action popup for its hazard source unless it is disabled or a camera drag is
 * ending. Game events for energy upgrade and involvement bonus turn its outline highlight on, and
 * their counterparts turn it off. While the turn's starting engagement reaches the involvement
 * threshold, Update colours it by risk rating and hover leaves the highlight alone.
 */
using System;
using Crucible;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;

[RequireComponent(typeof(SmartMeshCollider))]
[RequireComponent(typeof(Highlighter))]
[RequireComponent(typeof(HazardSource))]
public class Employee : MonoBehaviour
{
	public string Title = string.Empty;
	public int TimesTalked;
	public float RiskRating;
	public float BaseRiskRating;
	public int ActivePhase;
	public Texture HeadTexture;
	public Texture BodyTexture;
	public Texture HandTexture;
	public Texture HairTexture;

	private HazardSource hazardSource;
	private Game game;
	private Tooltip tooltip;

    void Awake()
    {
        this.GetComponent<Highlighter>().OutlineOnly = true;
    }
	
	/// <summary>
	/// Sets texture t on each material of each child renderer whose material name contains match.
	/// </summary>
	private void ReplaceTexture(string match, Texture t)
	{
		foreach (var r in this.GetComponentsInChildren<Renderer>())
		{
			var mats = r.materials;
			for (int i = 0; i < mats.Length; i++)
			{
				if (mats[i].name.Contains(match))
				{
					var rmat = r.materials;
					rmat[i].mainTexture = t;
				}
			}
		}
	}

	// Use this for initialization
	void Start ()
    {
        this.hazardSource = this.GetComponent<HazardSource>();
        this.game = (Game)FindObjectOfType(typeof(Game));
        this.tooltip = (Tooltip)FindObjectOfType(typeof(Tooltip));

        Action showHighlight = () =>
            {
                this.GetComponent<Highlighter>().On = true;
            };

        Action hideHighlight = () =>
            {
                var hl = this.GetComponent<Highlighter>();

                hl.On = false;
            };

        this.game.EnergyUpgraded += showHighlight;
        this.game.InvolvementBonusActivated += showHighlight;
        this.game.EnergyDowngraded += hideHighlight;
        this.game.InvolvementBonusDeactivated += hideHighlight;
	}

    // Update is called once per frame
    void Update()
    {
        if (ShowRisk)
        {
            var colors = new [] { Color.green, Color.yellow, Color.red };

            // RiskRating is truncated to an index into green, yellow and red, so it must lie in
            // [0, 3); 1.7 gives yellow, and 3 or more would throw IndexOutOfRangeException.
            this.GetComponent<Highlighter>().HighlightColor
                = colors[(int)this.RiskRating];
        }
    }

    private bool ShowRisk
    {
        get
        {
            return game.TurnLog.StartingEngagement >= game.Config.InvolvementBonusThreshold;
        }
    }

    void OnMouseEnter()
    {
        // While risk colours are shown, hover leaves the highlight alone so the risk colour stays
        // visible.
        if (!ShowRisk)
        {
            this.GetComponent<Highlighter>().On = true;
            this.GetComponent<Highlighter>().PushColor(Color.white);
        }

        tooltip.Show(this, hazardSource.Label, Title);
    }

    void OnMouseExit()
    {
        if (!ShowRisk)
        {
            this.GetComponent<Highlighter>().On = false;
            this.GetComponent<Highlighter>().PopColor();
        }
        tooltip.Hide(this);
    }

    void OnMouseUpAsButton()
    {
        if (!this.enabled || CameraControl.Active) return;

        this.Involve();
    }

    public void Involve()
    {
        ModalManager.ActionPopup.Show(hazardSource, ok => { });
    }
}
