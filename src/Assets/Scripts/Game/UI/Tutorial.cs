using UnityEngine;

using Crucible.Extensions;

/// <summary>
/// Enabling it runs the tutorial: the scene's tutorial panel, from the first step. It is Active until
/// the panel hides again, then disables itself.
/// </summary>
public class Tutorial : MonoBehaviour
{
	public static bool Active;

	public TutorialStep FirstStep;

	TutorialPanel panel;
	bool started;
	bool panelShown;

	void OnEnable()
	{
		panel = GameObjectExtensions.FindObjectOfType<TutorialPanel>();
		started = false;
		panelShown = false;
		Active = true;

		if (panel.Root != null)
			start();
	}

	void OnDisable()
	{
		Active = false;
	}

	// the panel can only show once it has started (a tutorial enabled with its scene waits for that)
	void start()
	{
		started = true;
		panel.Show(FirstStep);
	}

	void Update()
	{
		if (!started)
		{
			if (panel.Root != null)
				start();
		}
		else if (panel.Visible)
		{
			panelShown = true;
		}
		else if (panelShown)
		{
			enabled = false;
		}
	}
}
