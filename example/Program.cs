// The host's part of the example: starts a level and turns typed commands into the player's input,
// running a few frames after each. What the screen would show is printed by `screen`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The level is the first argument that isn't "--editor", or "MainMenu" when there is
            // none; for example, the arguments "--editor 3" give level "3" with the editor flag
            // on, and Load then reads "3" as an index.
            Commands.Start(args.FirstOrDefault(a => a != "--editor") ?? "MainMenu", args.Contains("--editor"));

            string line;
            // The session ends at end of input (ReadLine gives null) or on "quit", even with
            // spaces around it.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Commands.Execute(line);
            }
        }
    }

    public static class Commands
    {
        /// <summary>
        /// After most commands the host runs this many frames, so what the command started has
        /// shown its effect before the next line is read.
        /// </summary>
        public const int FramesPerCommand = 10;

        /// <summary>
        /// The object that was last sent OnMouseEnter. Hover uses it to send OnMouseExit, and Load
        /// clears it so nothing is sent to an object of the previous level.
        /// </summary>
        static GameObject hovered;

        public static void Start(string level, bool editor)
        {
            // Both the current thread and threads made later get en-US, so numbers that `screen`
            // prints, such as slider values, always use a decimal point.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Host.IsEditor = editor;
            Host.ClearLevels();
            Scenes.RegisterAll();
            Load(level);
        }

        // A script's exception is printed, as the engine's console shows it, and the session goes on.
        public static void Execute(string line)
        {
            try
            {
                Dispatch(line);
            }
            catch (Exception e)
            {
                Host.Print("error: " + e);
            }
        }

        static void Dispatch(string line)
        {
            // A null separator splits on any whitespace, and empty entries are dropped, so "click
            // Start" and "click Start" are the same; `rest` rejoins the remaining words with
            // single spaces.
            var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            var rest = string.Join(" ", words.Skip(1));
            float x, y;

            // Cases that break end with FramesPerCommand frames run below. Cases that return have
            // run their own frames, or, like `screen`, run none and leave the game untouched.
            switch (words[0])
            {
                case "screen":
                    Screen();
                    return;
                case "click":
                    Click(rest);
                    break;
                case "slide":
                    // The last word is the value and the words between are the widget name, so
                    // names with spaces work: "slide Music Volume 0.5" slides "Music Volume" to
                    // 0.5.
                    if (words.Length < 3 || !float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                    {
                        Host.Print("usage: slide WIDGET VALUE");
                        return;
                    }
                    Slide(string.Join(" ", words.Skip(1).Take(words.Length - 2)), x);
                    break;
                case "hover":
                    Hover(Pickable(rest));
                    break;
                case "pick":
                    Pick(Pickable(rest));
                    break;
                case "drag":
                    if (TwoNumbers(words, "usage: drag DX DY", out x, out y))
                    {
                        Drag(x, y);
                    }
                    return;
                case "keys":
                    if (TwoNumbers(words, "usage: keys H V", out x, out y))
                    {
                        Keys(x, y);
                    }
                    return;
                case "frames":
                    int n;
                    // Zero is accepted and runs no frames; negative numbers and non-numbers print
                    // the usage.
                    if (!int.TryParse(rest, out n) || n < 0)
                    {
                        Host.Print("usage: frames N");
                        return;
                    }
                    Host.RunFrames(n);
                    return;
                case "send":
                    if (words.Length < 3)
                    {
                        Host.Print("usage: send OBJECT MESSAGE");
                        return;
                    }
                    // As with `slide`, the object name may contain spaces; only the last word is
                    // the message.
                    Send(string.Join(" ", words.Skip(1).Take(words.Length - 2)), words[words.Length - 1]);
                    break;
                case "load":
                    Load(rest);
                    return;
                default:
                    Host.Print("unknown command: " + words[0] + " (screen, click, slide, hover, pick, drag, keys, frames, send, load, quit)");
                    return;
            }
            Host.RunFrames(FramesPerCommand);
        }

        // The command's two numbers, or its usage printed.
        static bool TwoNumbers(string[] words, string usage, out float x, out float y)
        {
            // Both out values must be set on every path. The && may skip the second TryParse, so y
            // starts at 0, and x is zeroed on failure. Exactly two numbers are needed, e.g. "drag
            // 5 -2".
            y = 0;
            if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
                float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                return true;
            }
            x = 0;
            Host.Print(usage);
            return false;
        }

        static void Load(string level)
        {
            int index;
            try
            {
                // A name made only of digits loads the level by index, any other by name.
                if (int.TryParse(level, out index))
                {
                    Host.LoadLevel(index);
                }
                else
                {
                    Host.LoadLevel(level);
                }
            }
            catch (ArgumentException e)
            {
                // For an ArgumentException only its message is printed, and the method returns
                // without clearing `hovered` or running frames. Any other exception is printed
                // whole, and the level's frames still run.
                Host.Print(e.Message);
                return;
            }
            catch (Exception e)
            {
                Host.Print("error: " + e);
            }
            hovered = null;
            Host.RunFrames(FramesPerCommand);
        }

        /// <summary>
        /// The interfaces are sorted by Layer from lowest to highest. `screen` lists them in that
        /// order, and Find reverses it so the highest layer is searched first.
        /// </summary>
        static IEnumerable<UserInterface> EnabledInterfaces
        {
            get
            {
                return UnityEngine.Object.FindObjectsOfType(typeof(UserInterface)).Cast<UserInterface>()
                    .Where(ui => ui.enabled && ui.gameObject.activeInHierarchy)
                    .OrderBy(ui => ui.Layer);
            }
        }

        static void Screen()
        {
            foreach (var ui in EnabledInterfaces)
            {
                Host.Print(string.Format("[{0}] (layer {1})", ui.gameObject.name, ui.Layer));
                foreach (var root in ui.RootWidgets)
                {
                    Print(root, 1);
                }
            }
        }

        static void Print(Widget w, int depth)
        {
            // A hidden widget hides its whole subtree too, since its children are never visited.
            if (!w.Visible)
            {
                return;
            }
            // Two spaces per level, with roots at depth 1. A text's line breaks are shown as " / "
            // so each widget stays on one line.
            var line = new string(' ', depth * 2) + Label(w);
            var text = w.DisplayText;
            if (!string.IsNullOrEmpty(text))
            {
                line += ": " + text.Replace("\n", " / ");
            }
            if (w is Toggle)
            {
                line += ((Toggle)w).State ? " [x]" : " [ ]";
            }
            if (w is Image && ((Image)w).Texture != null)
            {
                line += " <" + ((Image)w).Texture.name + ">";
            }
            if (w is HorizontalSlider)
            {
                line += " = " + ((HorizontalSlider)w).Value;
            }
            var colour = ColourName(w.BGColor);
            if (colour != null)
            {
                line += " (" + colour + ")";
            }
            if (!w.Enabled)
            {
                line += " (disabled)";
            }
            Host.Print(line);
            foreach (var child in w.Children)
            {
                Print(child, depth + 1);
            }
        }

        // A background the code colours to mark something (right or wrong, a meter's level): red, green or yellow.
        static string ColourName(Color c)
        {
            // For example, (1, 0, 0, 1) is red, (1, 1, 0, 1) yellow and (0, 1, 0, 1) green; white,
            // grey, blue and fully transparent backgrounds get no name.
            if (c.a <= 0 || c.b > 0.5f)
            {
                return null;
            }
            if (c.r > 0.5f)
            {
                return c.g > 0.5f ? "yellow" : "red";
            }
            return c.g > 0.5f ? "green" : null;
        }

        // The label `screen` gives a widget: its name, or its type in brackets when it has none.
        static string Label(Widget w)
        {
            return string.IsNullOrEmpty(w.Name) ? "(" + w.GetType().Name + ")" : w.Name;
        }

        // The topmost visible widget of that label in an enabled interface; `UI/WIDGET` names the interface too.
        static Widget Find(string name)
        {
            // Without a slash, `slash` is -1, so every interface is searched and Substring(0)
            // compares the whole name. "Menu/Start" searches only the interface object "Menu" for
            // a widget labelled "Start".
            var slash = name.IndexOf('/');
            var widget = EnabledInterfaces.Reverse()
                .Where(ui => slash < 0 || ui.gameObject.name == name.Substring(0, slash))
                .SelectMany(ui => ui.AllWidgets)
                .FirstOrDefault(w => Label(w) == name.Substring(slash + 1) && w.Visible && w.Ancestors.All(a => a.Visible));
            // Callers get null both when nothing matches and when the match is disabled, with the
            // reason already printed, so they just do nothing.
            if (widget == null)
            {
                Host.Print("no visible widget named " + name);
            }
            else if (!widget.Enabled)
            {
                Host.Print(name + " is disabled");
                widget = null;
            }
            return widget;
        }

        static void Click(string name)
        {
            var widget = Find(name);
            if (widget is Button)
            {
                // as a real click: the mouse goes down on the widget's centre for a frame, then the button takes it
                var centre = widget.ScreenRect.center;
                // The widget rect's y counts down from the top while the mouse position counts up
                // from the bottom, hence the flip; the release waits until after Click, and
                // Dispatch then runs the command's frames.
                Host.SetMousePosition(new Vector2(centre.x, UnityEngine.Screen.height - centre.y));
                Host.PressMouse(0);
                Host.RunFrames(1);
                ((Button)widget).Click();
                Host.ReleaseMouse(0);
            }
            else if (widget != null)
            {
                Host.Print(name + " is not a button");
            }
        }

        static void Slide(string name, float value)
        {
            var widget = Find(name);
            if (widget is HorizontalSlider)
            {
                ((HorizontalSlider)widget).Slide(value);
            }
            else if (widget != null)
            {
                Host.Print(name + " is not a slider");
            }
        }

        // What the web page that hosts the player sends: the message to the named object.
        static void Send(string name, string message)
        {
            var target = GameObject.Find(name);
            if (target == null)
            {
                Host.Print("no object named " + name);
                return;
            }
            // With RequireReceiver, Unity reports an error when no script on the object has a
            // method of that name.
            target.SendMessage(message, SendMessageOptions.RequireReceiver);
        }

        // A scene object the mouse can point at: active, with an enabled collider.
        static GameObject Pickable(string name)
        {
            // Several active objects may share the name; the first with an enabled collider is
            // taken. The message tells "none by that name" from "found, but nothing to pick".
            var found = Host.AllObjects.Where(o => o.name == name && o.activeInHierarchy).ToList();
            var pickable = found.FirstOrDefault(o => o.collider != null && o.collider.enabled);
            if (pickable == null)
            {
                Host.Print(found.Count == 0 ? "no object named " + name : name + " can't be picked");
            }
            return pickable;
        }

        static void Hover(GameObject target)
        {
            // Hovering the object already hovered sends nothing, so OnMouseEnter is not repeated;
            // the old object gets OnMouseExit before the new one gets OnMouseEnter.
            if (target == null || target == hovered)
            {
                return;
            }
            if (hovered != null)
            {
                hovered.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
            }
            hovered = target;
            target.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
        }

        static void Pick(GameObject target)
        {
            if (target == null)
            {
                return;
            }
            // Hovering first means the object gets OnMouseEnter before the down, up and
            // up-as-button messages, in the order a real click would send them.
            Hover(target);
            target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
        }

        // Presses the mouse where no widget is, moves it by (dx, dy) for one frame, and lets go.
        static void Drag(float dx, float dy)
        {
            // The 225 points sit on a 15 by 15 grid at sixteenths of the screen, taken a column at
            // a time. The first point outside every interface is used; if all are covered, the
            // mouse stays on the last point tried.
            var grid = Enumerable.Range(1, 15).SelectMany(i => Enumerable.Range(1, 15).Select(j =>
                new Vector2(i * UnityEngine.Screen.width / 16f, j * UnityEngine.Screen.height / 16f)));
            foreach (var p in grid)
            {
                Host.SetMousePosition(p);
                if (!UserInterface.ContainsMouse())
                {
                    break;
                }
            }
            // The press gets a frame of its own so it is seen before any movement. The axes are
            // then set for one frame only, and zeroed so the drag moves by just one frame's delta.
            Host.PressMouse(0);
            Host.RunFrames(1);
            Host.SetAxis("Mouse X", dx);
            Host.SetAxis("Mouse Y", dy);
            Host.RunFrames(1);
            Host.SetAxis("Mouse X", 0);
            Host.SetAxis("Mouse Y", 0);
            Host.ReleaseMouse(0);
            Host.RunFrames(FramesPerCommand);
            PrintPan();
        }

        // Holds the arrow keys (the Horizontal and Vertical axes, -1 to 1) for a command's frames, and lets go.
        static void Keys(float h, float v)
        {
            // Dispatch returns after `keys`, so these frames are the only ones the command runs.
            Host.SetAxis("Horizontal", h);
            Host.SetAxis("Vertical", v);
            Host.RunFrames(FramesPerCommand);
            Host.SetAxis("Horizontal", 0);
            Host.SetAxis("Vertical", 0);
            PrintPan();
        }

        static void PrintPan()
        {
            var camera = UnityEngine.Object.FindObjectOfType(typeof(CameraControl)) as CameraControl;
            if (camera != null)
            {
                // Printed with at most two decimals, whatever the culture; nothing is printed when
                // the scene has no CameraControl.
                Host.Print(string.Format(CultureInfo.InvariantCulture, "camera pan: {0:0.##}, {1:0.##}", camera.CurrentPan.x, camera.CurrentPan.y));
            }
        }
    }
}
