/*
 * Static helpers that fly a copy of a widget across the screen. Start stores this object's
 * interface and layout in static fields that ExtractClone and DoTransition use, so an Effects
 * instance must have started first. TransitionRect runs DoTransition as a task, which clones the
 * widget onto a root, moves and resizes it toward the target while fading it out, then removes it.
 */
using System.Collections.Generic;
using Crucible.UI;
using Crucible.UI.Widgets;
using Crucible.Collections;
using UnityEngine;
using Crucible;
using Crucible.Extensions;

[RequireComponent(typeof(UserInterface))]
public class Effects : MonoBehaviour {
    public GUISkin Skin;
    static Layout layout;
    static UserInterface ui;

    void Start() {
        ui = GetComponent<UserInterface>();
        ui.Layer = 500;
        layout = ui.Layout;
        layout.Skin = Skin;
    }

    public static Widget ExtractClone(Widget source) {
        Widget clone = source.CloneRecursively();
        // The clone is added as a root widget, so its local rect takes the source's screen
        // position.
        clone.LocalRect = source.ScreenRect;
        clone.Visible = false;
        layout.AddRootWidget(clone);
        return clone;
    }

    public static void TransitionRect(Widget source, Rect target, float time) {
        new Crucible.Task(DoTransition(source, target, time));
    }

    static System.Collections.IEnumerator DoTransition(Widget o, Rect target, float time) {
        yield return null;
        yield return null;
        yield return null;
        var w = ExtractClone(o);
        w.LocalRect = o.ScreenRect;
        yield return null;
        w.Visible = true;
        Dictionary<Widget, Pair<float, float>> alphaDict = new Dictionary<Widget,Pair<float,float>>();
        foreach(var i in w.Hierarchy) {
            // Original alphas are kept so each frame fades from them rather than from an already
            // faded value.
            alphaDict[i] = new Pair<float, float>(i.FGColor.a, i.BGColor.a);
        }
        var xy = w.LocalRect.GetTopLeft();
        var wh = w.LocalRect.GetSize();
        var xyDelta = target.GetTopLeft() - xy;
        var whDelta = target.GetSize() - wh;
        var xyMag = xyDelta.magnitude;
        var whMag = whDelta.magnitude;
        // Dividing by 1 when a delta is zero avoids a division by zero; the direction is then zero
        // and that part stays put.
        var xyDir = xyDelta / (xyMag == 0 ? 1 : xyMag);
        var whDir = whDelta / (whMag == 0 ? 1 : whMag);
        var start = Time.time;

        while(true) {
            var dt = Time.time - start;
            if(time <= dt) break;
            // With time 1 and dt 0.5, p = 0.25, so the clone is a quarter of the way there and at
            // 75% of its alpha.
            var p = dt * dt / time / time;

            var topLeft = xy + (xyDir * xyMag * p);
            var size = wh + (whDir * whMag * p);

            w.LocalRect = new Rect(topLeft.x, topLeft.y, size.x, size.y);
            foreach(var kvp in alphaDict) {
                kvp.Key.FGColor = kvp.Key.FGColor.WithA(kvp.Value.First * (1 - p));
                kvp.Key.BGColor = kvp.Key.BGColor.WithA(kvp.Value.Second * (1 - p));
            }
            yield return null;
        }

        w.LocalRect = target;

        layout.DetachRootWidget(w);
        Destroy(w);
    }
}
