/*
 * Draws a filled line graph of Data into the "Graph" viewport widget, with axes, tick marks and
 * text labels. Start finds that viewport and gives it its own camera, so it must run before
 * Refresh or Graph_Render use the viewport. Graph_Render recomputes both ranges from Data, fills
 * the area under the line, then rebuilds every label. The label list carries the previous render's
 * widgets so they can be destroyed before new ones are added.
 */
using System;
using Crucible;
using Crucible.Math;
using Crucible.Extensions;
using Crucible.Collections;
using Crucible.Graphics;
using Crucible.UI;
using Crucible.UI.Widgets;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Color = UnityEngine.Color;
using Viewport = Crucible.UI.Widgets.Viewport;

public class
Stats : MonoBehaviour
{
public string XLabel;
public string YLabel;
/// <summary>
/// Both ranges are overwritten from Data on every render, so inspector values only matter until the
/// first render with data.
/// </summary>
public Range XRange;
public Range YRange;
public float XSpacing = 2.0f;
public float YSpacing = 2.0f;
public float LeftMargin;
public float BottomMargin;
public float XLabelSpacing = 2.0f;
public float YLabelSpacing = 2.0f;
public Color LineColor;
public Color FillColor;
public List<Vector2> Data;

private Viewport viewport;



private List<Widget> labels = new List<Widget>();

private void
Start()
{
	viewport = GetComponent<UserInterface>().GetWidget<Viewport>("Graph");
	viewport.UseOwnCamera();
	viewport.Repaint();
}

public void
Refresh()
{
	viewport.Repaint();
}

private void
Graph_Render(Vector2 size)
{
	// With no points, nothing is drawn and the previous render's labels are left in place.
	if (Data.Count == 0)
		return;

	XRange.Min = Data.Min(x => x.x);
	XRange.Max = Data.Max(x => x.x);

	YRange.Min = Data.Min(x => x.y);
	YRange.Max = Data.Max(x => x.y);

	Drawing.UseSimpleMaterial();
	Drawing.SetColor(Color.white);
	Drawing.FillRect(new Rect(0, 0, size.x, size.y));

	// Maps XRange linearly onto LeftMargin to size.x-2; with Min 0, Max 10, size.x 102 and
	// LeftMargin 0, x=5 gives 50. A zero-width range divides by 1 instead.
	Func<float, float> xMap = x => (x - XRange.Min) * (size.x - 2 - LeftMargin) / (XRange.Size > 0 ? XRange.Size : 1) + LeftMargin;
	// Y scales from zero, not YRange.Min, so y=0 sits on the BottomMargin baseline.
	Func<float, float> yMap = y => y * (size.y - 2 - BottomMargin) / (YRange.Max > 0 ? YRange.Max : 1) + BottomMargin;

	var mapped = Data.OrderBy(v => v.x)
		.Select(v => new Vector2(xMap(v.x), yMap(v.y)));

	// Alternates each point's baseline projection with the point itself, so the strip fills the
	// area under the line.
	var triangles = mapped
		.Zip(mapped.Select(v => new Vector2(v.x, BottomMargin)))
		.SelectMany(x => new Pair<Vector2>(x.Second, x.First));

	Drawing.SetColor(LineColor);
	Drawing.DrawLineStrip(mapped);

	Drawing.SetColor(FillColor);
	Drawing.DrawTriangleStrip(triangles);

	// Draw axes

	Drawing.SetColor(Color.black);
	Drawing.MoveTo(LeftMargin, size.y-1);
	Drawing.LineTo(LeftMargin, BottomMargin);
	Drawing.LineTo(size.x-1, BottomMargin);

	// Size 10 with spacing 2 gives 6 ticks at 0, 2, …, 10.
	var xJumps = Enumerable.Range(0, (int)(XRange.Size / XSpacing) + 1).ToList();
	var yJumps = Enumerable.Range(0, (int)(YRange.Max / YSpacing) + 1).ToList();

	var xAxis = xJumps.Select(i => new Vector2(xMap(i*XSpacing + XRange.Min), BottomMargin)).ToList();
	var yAxis = yJumps.Select(i => new Vector2(LeftMargin, yMap(i*YSpacing))).ToList();

	Drawing.DrawLines(xAxis.Select(x => new Pair<Vector3>(new Vector3(x.x, x.y - 4), new Vector3(x.x, x.y + 4))));
	Drawing.DrawLines(yAxis.Select(x => new Pair<Vector3>(new Vector3(x.x - 4, x.y), new Vector3(x.x + 4, x.y))));

	// Add labels
	foreach (var label in labels)
	{
		viewport.RemoveChild(label);
		Destroy(label);
	}

	labels.Clear();

	foreach (var x in xAxis.Zip(xJumps))
	{
		var label = ScriptableObject.CreateInstance<Label>();
		label.Style = "GraphXAxis";
		label.Text = string.Format("{0}", x.Second * XSpacing + XRange.Min);
		label.VAlign = VerticalAlignment.Middle;
		// Label rects negate y relative to the drawing coordinates used above.
		label.LocalRect = new Rect(x.First.x - 5, -BottomMargin + 6, 10, 20);
		label.ForceFormat();
		labels.Add(label);
		viewport.AddChild(label);
	}

	foreach (var y in yAxis.Zip(yJumps))
	{
		var label = ScriptableObject.CreateInstance<Label>();
		label.Style = "label";
		label.Text = string.Format("{0}", y.Second * YSpacing);
		label.VAlign = VerticalAlignment.Middle;
		// Width is estimated at 10 units per character, so the label's right edge sits at
		// LeftMargin/2.
		label.LocalRect = new Rect(LeftMargin/2 - label.Text.Length * 10, -y.First.y - 10, label.Text.Length * 10, 20);
		label.ForceFormat();
		labels.Add(label);
		viewport.AddChild(label);
	}

	var xlabel = ScriptableObject.CreateInstance<Label>();
	xlabel.Style = "label";
	xlabel.Text = XLabel;
	xlabel.VAlign = VerticalAlignment.Middle;
	xlabel.HAlign = HorizontalAlignment.Center;
	xlabel.LocalRect = new Rect(0, -30, xlabel.Text.Length * 10, 20);
	xlabel.FGColor = Color.black;
	xlabel.ForceFormat();
	labels.Add(xlabel);
	viewport.AddChild(xlabel);
}

private void
Bye_Clicked()
{
	Refresh();
}

}
