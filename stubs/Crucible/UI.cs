// Replacement for the maker's UI framework Crucible (not public), written from its callers:
// Crucible.UI.UserInterface (a behaviour showing one view), its Layout, and the reader of view files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Crucible.UI.Widgets;
using UnityEngine;

namespace Crucible.UI
{
    /// <summary>
    /// A user interface: the widgets of the view named by View (read from Layouts/View.view beside the
    /// program when first needed). `enabled` shows or hides the whole UI. Buttons, toggles, sliders and
    /// viewports send Name_Clicked, Name_Changed, Name_Render to the behaviours on this GameObject.
    /// </summary>
    public class UserInterface : MonoBehaviour
    {
        /// <summary>The name of the view file (without .view); null or empty = an empty layout.</summary>
        public string View;

        /// <summary>Drawing order among user interfaces (higher = on top).</summary>
        public int Layer;

        private Layout layout;

        private static readonly List<UserInterface> all = new List<UserInterface>();

        public Layout Layout
        {
            get
            {
                if (layout == null || layout.Owner != this)
                {
                    // (A copy made by Instantiate gets a layout of its own.)
                    var fresh = new Layout(this);
                    if (!string.IsNullOrEmpty(View))
                    {
                        ViewFile.Load(View, fresh);
                    }
                    layout = fresh;
                    Register();
                }
                return layout;
            }
        }

        public IEnumerable<Widget> RootWidgets
        {
            get { return Layout.RootWidgets; }
        }

        /// <summary>Every widget of the layout, depth-first.</summary>
        public IEnumerable<Widget> AllWidgets
        {
            get { return Layout.AllWidgets; }
        }

        public Widget GetWidget(string name)
        {
            return GetWidget(name, true);
        }

        /// <summary>The widget of that name; if there is none, an exception when required, else null.</summary>
        public Widget GetWidget(string name, bool required)
        {
            Widget w = Layout.Find(name);
            if (w == null && required)
            {
                throw new Exception(string.Format("No widget '{0}' in view '{1}'", name, View));
            }
            return w;
        }

        public T GetWidget<T>(string name) where T : Widget
        {
            Widget w = GetWidget(name, true);
            T t = w as T;
            if (t == null)
            {
                throw new Exception(string.Format("Widget '{0}' in view '{1}' is a {2}, not a {3}",
                    name, View, w.GetType().Name, typeof(T).Name));
            }
            return t;
        }

        /// <summary>The widget of that name and its expanded clones name[i].</summary>
        public IEnumerable<Widget> GetWidgets(string name)
        {
            return Layout.AllWidgets.Where(w => w.Name == name || IsCloneName(w.Name, name)).ToList();
        }

        /// <summary>The mouse position in GUI coordinates (origin top-left).</summary>
        public static Vector2 GetMousePosition()
        {
            Vector3 m = Input.mousePosition;
            return new Vector2(m.x, Screen.height - m.y);
        }

        /// <summary>True if the mouse is over a visible widget, of non-zero size, of an enabled user interface.</summary>
        public static bool ContainsMouse()
        {
            Vector2 mouse = GetMousePosition();
            all.RemoveAll(ui => ui == null);
            foreach (var ui in all.ToList())
            {
                if (!ui.enabled || !ui.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (var w in ui.Layout.AllWidgets)
                {
                    Rect r = w.ScreenRect;
                    if (r.width > 0 && r.height > 0 && w.IsShown && r.Contains(mouse))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool IsCloneName(string candidate, string name)
        {
            if (candidate.Length < name.Length + 3 || !candidate.StartsWith(name, StringComparison.Ordinal)
                || candidate[name.Length] != '[' || candidate[candidate.Length - 1] != ']')
            {
                return false;
            }
            for (int i = name.Length + 1; i < candidate.Length - 1; i++)
            {
                if (!char.IsDigit(candidate[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private void Register()
        {
            if (!all.Contains(this))
            {
                all.Add(this);
            }
        }

        private void Awake()
        {
            Register();
        }

        private void OnDestroy()
        {
            all.Remove(this);
        }

        // A draw: run the OnNextDraw callbacks queued before it (those queued now wait for the next
        // draw), then render the visible viewports that asked for it.
        private void OnGUI()
        {
            var widgets = Layout.AllWidgets.ToList();
            var callbacks = new List<Action>();
            foreach (var w in widgets)
            {
                w.TakePendingDraws(callbacks);
            }
            foreach (var callback in callbacks)
            {
                callback();
            }

            foreach (var viewport in Layout.AllWidgets.OfType<Viewport>().ToList())
            {
                if (viewport.Dirty && viewport.IsShown)
                {
                    viewport.Dirty = false;
                    Rect r = viewport.ScreenRect;
                    viewport.SendToOwner("_Render", new Vector2(r.width, r.height), true);
                }
            }
        }
    }

    /// <summary>The widgets of a user interface: its root widgets and their trees.</summary>
    public class Layout
    {
        private readonly List<Widget> roots = new List<Widget>();

        internal Layout(UserInterface owner)
        {
            Owner = owner;
        }

        internal UserInterface Owner { get; private set; }

        public GUISkin Skin { get; set; }

        internal IEnumerable<Widget> RootWidgets
        {
            get { return roots.ToList(); }
        }

        internal IEnumerable<Widget> AllWidgets
        {
            get { return roots.ToList().SelectMany(r => r.Hierarchy).ToList(); }
        }

        public void AddRootWidget(Widget w)
        {
            if (w == null)
            {
                return;
            }
            w.Detach();
            w.layout = this;
            roots.Add(w);
        }

        public void DetachRootWidget(Widget w)
        {
            if (w != null && roots.Remove(w))
            {
                w.layout = null;
            }
        }

        /// <summary>
        /// Uses the widget of that name as a template: it stays hidden; the clones of the last call go;
        /// n fresh clones named name[i] (descendants child[i]) follow it, at its rect, visible.
        /// </summary>
        public void ExpandWidgetTemplate(string name, int n)
        {
            Widget template = Find(name);
            if (template == null)
            {
                throw new Exception(string.Format("No widget '{0}' in view '{1}'", name, Owner == null ? null : Owner.View));
            }
            template.Expand(n, 0);
        }

        internal Widget Find(string name)
        {
            foreach (var root in roots)
            {
                foreach (var w in root.Hierarchy)
                {
                    if (w.Name == name)
                    {
                        return w;
                    }
                }
            }
            return null;
        }

        internal void InsertRootAfter(Widget template, int offset, Widget w)
        {
            w.Detach();
            int index = roots.IndexOf(template) + offset;
            w.layout = this;
            roots.Insert(System.Math.Min(System.Math.Max(index, 0), roots.Count), w);
        }
    }

    /// <summary>
    /// Reads a view file: one widget a line, `Type Name [x y w h] ["text"] [hidden] [disabled]`,
    /// children indented by 2 spaces under their parent, `#` comment lines.
    /// </summary>
    internal static class ViewFile
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "Widget", typeof(Widget) },
            { "Label", typeof(Label) },
            { "Button", typeof(Button) },
            { "Toggle", typeof(Toggle) },
            { "HoverButton", typeof(HoverButton) },
            { "Image", typeof(Image) },
            { "ScrollView", typeof(ScrollView) },
            { "HorizontalSlider", typeof(HorizontalSlider) },
            { "Viewport", typeof(Viewport) },
        };

        internal static void Load(string view, Layout layout)
        {
            string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Layouts"), view + ".view");
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(string.Format("No view file for view '{0}' ({1})", view, path), path);
            }

            var stack = new List<KeyValuePair<int, Widget>>();
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Replace("\t", "  ");
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#"))
                {
                    continue;
                }

                int indent = line.Length - line.TrimStart(' ').Length;
                Widget w;
                try
                {
                    w = Parse(trimmed);
                }
                catch (FormatException e)
                {
                    throw new FormatException(string.Format("{0}:{1}: {2}", path, n + 1, e.Message));
                }

                while (stack.Count > 0 && stack[stack.Count - 1].Key >= indent)
                {
                    stack.RemoveAt(stack.Count - 1);
                }
                if (stack.Count == 0)
                {
                    layout.AddRootWidget(w);
                }
                else
                {
                    stack[stack.Count - 1].Value.AddChild(w);
                }
                stack.Add(new KeyValuePair<int, Widget>(indent, w));
            }
        }

        private static Widget Parse(string line)
        {
            var tokens = new List<string>();
            var quoted = new List<bool>();
            Tokenize(line, tokens, quoted);
            if (tokens.Count < 2 || quoted[0] || quoted[1])
            {
                throw new FormatException("expected `Type Name [x y w h] [\"text\"] [hidden] [disabled]`");
            }

            Type type;
            if (!types.TryGetValue(tokens[0], out type))
            {
                throw new FormatException("unknown widget type '" + tokens[0] + "'");
            }

            Widget w = Widget.CreateWidget(type);
            w.Name = tokens[1];

            int i = 2;
            float[] rect = new float[4];
            if (tokens.Count >= i + 4 && Enumerable.Range(i, 4).All(k => !quoted[k]
                && float.TryParse(tokens[k], NumberStyles.Float, CultureInfo.InvariantCulture, out rect[k - i])))
            {
                w.LocalRect = new Rect(rect[0], rect[1], rect[2], rect[3]);
                i += 4;
            }
            if (i < tokens.Count && quoted[i])
            {
                w.Text = tokens[i];
                i++;
            }
            for (; i < tokens.Count; i++)
            {
                if (quoted[i])
                {
                    throw new FormatException("unexpected text \"" + tokens[i] + "\"");
                }
                if (string.Equals(tokens[i], "hidden", StringComparison.OrdinalIgnoreCase))
                {
                    w.Visible = false;
                }
                else if (string.Equals(tokens[i], "disabled", StringComparison.OrdinalIgnoreCase))
                {
                    w.Enabled = false;
                }
                else
                {
                    throw new FormatException("unexpected '" + tokens[i] + "'");
                }
            }
            return w;
        }

        private static void Tokenize(string line, List<string> tokens, List<bool> quoted)
        {
            int i = 0;
            while (i < line.Length)
            {
                char c = line[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '#')
                {
                    return; // a comment to the end of the line
                }
                if (c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    bool closed = false;
                    while (i < line.Length)
                    {
                        char d = line[i++];
                        if (d == '"')
                        {
                            closed = true;
                            break;
                        }
                        if (d == '\\' && i < line.Length)
                        {
                            char e = line[i++];
                            sb.Append(e == 'n' ? '\n' : e);
                            continue;
                        }
                        sb.Append(d);
                    }
                    if (!closed)
                    {
                        throw new FormatException("unclosed text");
                    }
                    tokens.Add(sb.ToString());
                    quoted.Add(true);
                    continue;
                }
                int start = i;
                while (i < line.Length && !char.IsWhiteSpace(line[i]))
                {
                    i++;
                }
                tokens.Add(line.Substring(start, i - start));
                quoted.Add(false);
            }
        }
    }
}
