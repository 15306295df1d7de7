using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Crucible.Extensions;

/// <summary>
/// Lights up a scene object: while on, the materials of its renderers (those of Targets, or of its
/// object and children) are tinted with the highlight colour; when off, their own colours come back.
/// </summary>
public class Highlighter : MonoBehaviour
{
	// the shader the game's highlight is drawn with (set by the EmployeePicker)
	public static Shader HighlightShader;

	public Transform[] Targets = new Transform[0];

	// the game drew only an outline for these (people); the tint here is the same
	public bool OutlineOnly;

	static readonly Color warningColor = new Color(1, 0, 0, 0.5f);

	bool on;
	bool glowyOn;
	bool warningOn;
	Color highlightColor = new Color(1, 1, 1, 0.4f);
	Stack<Color> colors = new Stack<Color>();
	Dictionary<Material, Color> originalColors = new Dictionary<Material, Color>();

	public bool On
	{
		get { return on; }
		set { on = value; refresh(); }
	}

	public bool GlowyOn
	{
		get { return glowyOn; }
		set { glowyOn = value; refresh(); }
	}

	public bool WarningOn
	{
		get { return warningOn; }
		set { warningOn = value; refresh(); }
	}

	public Color HighlightColor
	{
		get { return highlightColor; }
		set { highlightColor = value; refresh(); }
	}

	public void PushColor(Color color)
	{
		colors.Push(highlightColor);
		HighlightColor = color;
	}

	public void PopColor()
	{
		if (colors.Count > 0)
			HighlightColor = colors.Pop();
	}

	public void ApplyHighlight(bool highlight)
	{
		Color tint = warningOn ? warningColor : highlightColor;

		foreach (Renderer r in renderers())
		{
			foreach (Material m in r.materials)
			{
				if (!originalColors.ContainsKey(m))
					originalColors[m] = m.color;

				Color original = originalColors[m];
				m.color = highlight ? (original * (1 - tint.a) + tint * tint.a).WithA(original.a) : original;
			}
		}

		if (!highlight)
			originalColors.Clear();
	}

	void refresh()
	{
		if (on || glowyOn || warningOn || originalColors.Count > 0)
			ApplyHighlight(on || glowyOn || warningOn);
	}

	IEnumerable<Renderer> renderers()
	{
		if (Targets.Length == 0)
			return GetComponentsInChildren<Renderer>();

		return Targets.SelectMany(t => t.GetComponentsInChildren<Renderer>());
	}
}
