// Replacement for the maker's UI framework Crucible (not public), written from its callers:
// Crucible.UI.Widget (the widget tree, cloning, template expansion) and the widgets of Crucible.UI.Widgets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Crucible.Localization;
using UnityEngine;

namespace Crucible.UI
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
    }

    public enum VerticalAlignment
    {
        Top,
        Middle,
    }

    /// <summary>
    /// A widget: a rect relative to its parent, a text (kept untranslated; DisplayText is translated),
    /// colours, style and a tree of children. A root widget belongs to a Layout, whose UserInterface
    /// receives the widget's events as messages named after the widget.
    /// </summary>
    public class Widget : ScriptableObject
    {
        private string widgetName = "";
        private string text = "";

        // Per-instance state that clones never share.
        private Widget parent;
        private List<Widget> children = new List<Widget>();
        private List<Action> pendingDraws = new List<Action>();
        private List<Widget> expandedClones = new List<Widget>();
        internal Layout layout;

        public string Name
        {
            get { return widgetName; }
            set
            {
                widgetName = value ?? "";
                name = widgetName;
            }
        }

        /// <summary>The text as set, with its ${Keys}.</summary>
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        /// <summary>The text as shown: translated.</summary>
        public string DisplayText
        {
            get { return Localizer.Translate(text) ?? ""; }
        }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public Rect LocalRect { get; set; }

        /// <summary>The rect on screen: the parent's screen position plus the local rect.</summary>
        public Rect ScreenRect
        {
            get
            {
                if (parent == null)
                {
                    return LocalRect;
                }
                Rect p = parent.ScreenRect;
                return new Rect(p.x + LocalRect.x, p.y + LocalRect.y, LocalRect.width, LocalRect.height);
            }
        }

        public Color FGColor { get; set; } = new Color(1, 1, 1, 1);

        public Color BGColor { get; set; } = new Color(0, 0, 0, 0);

        public string Style { get; set; } = "";

        public string Layer { get; set; } = "";

        public HorizontalAlignment HAlign { get; set; }

        public VerticalAlignment VAlign { get; set; }

        public Widget Parent
        {
            get { return parent; }
        }

        public IList<Widget> Children
        {
            get { return new ReadOnlyCollection<Widget>(children.ToList()); }
        }

        /// <summary>All widgets below this one, depth-first, without this one.</summary>
        public IEnumerable<Widget> Descendents
        {
            get
            {
                var result = new List<Widget>();
                CollectDescendents(result);
                return result;
            }
        }

        /// <summary>The parent, its parent, and so on up to the root.</summary>
        public IEnumerable<Widget> Ancestors
        {
            get
            {
                var result = new List<Widget>();
                for (var p = parent; p != null; p = p.parent)
                {
                    result.Add(p);
                }
                return result;
            }
        }

        /// <summary>This widget and all widgets below it, depth-first.</summary>
        public IEnumerable<Widget> Hierarchy
        {
            get
            {
                var result = new List<Widget> { this };
                CollectDescendents(result);
                return result;
            }
        }

        public void AddChild(Widget child)
        {
            if (child == null)
            {
                return;
            }
            child.Detach();
            child.parent = this;
            children.Add(child);
        }

        public void RemoveChild(Widget child)
        {
            if (child != null && children.Remove(child))
            {
                child.parent = null;
            }
        }

        public void RemoveAllChildren()
        {
            foreach (var c in children)
            {
                c.parent = null;
            }
            children.Clear();
        }

        /// <summary>A widget of the same type and settings, without children, parent or event handlers.</summary>
        public Widget Clone()
        {
            Widget copy = CreateWidget(GetType());
            for (Type t = GetType(); t != null && t != typeof(Widget).BaseType; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(copy, typeof(Delegate).IsAssignableFrom(f.FieldType) ? null : f.GetValue(this));
                }
            }
            copy.parent = null;
            copy.children = new List<Widget>();
            copy.pendingDraws = new List<Action>();
            copy.expandedClones = new List<Widget>();
            copy.layout = null;
            copy.Name = widgetName;
            copy.OnCloned();
            return copy;
        }

        /// <summary>A clone of this widget and of all widgets below it.</summary>
        public Widget CloneRecursively()
        {
            Widget copy = Clone();
            foreach (var c in children)
            {
                copy.AddChild(c.CloneRecursively());
            }
            return copy;
        }

        /// <summary>Runs the action when this widget's user interface next draws.</summary>
        public void OnNextDraw(Action action)
        {
            if (action != null)
            {
                pendingDraws.Add(action);
            }
        }

        /// <summary>Lays the widget tree out again; nothing to do here (no renderer).</summary>
        public void ForceRecursiveUpdate()
        {
        }

        /// <summary>
        /// Uses this widget as a template: hides it, removes the clones of the last call, and adds a clone
        /// per item after it (named Name[i], descendants renamed child[i]), stacked down by height +
        /// spacing. fill gets the clone, the item and the clone's descendants by their template names.
        /// </summary>
        public void ExpandDown<T>(IEnumerable<T> items, float spacing, Action<Widget, T, IDictionary<string, Widget>> fill)
        {
            var list = items == null ? new List<T>() : items.ToList();
            var clones = Expand(list.Count, LocalRect.height + spacing);
            var templateDescendents = Descendents.ToList();
            for (int i = 0; i < clones.Count; i++)
            {
                var map = new Dictionary<string, Widget>();
                var cloneDescendents = clones[i].Descendents.ToList();
                for (int j = 0; j < templateDescendents.Count && j < cloneDescendents.Count; j++)
                {
                    if (!map.ContainsKey(templateDescendents[j].Name))
                    {
                        map[templateDescendents[j].Name] = cloneDescendents[j];
                    }
                }
                if (fill != null)
                {
                    fill(clones[i], list[i], map);
                }
            }
        }

        /// <summary>Called on a fresh clone; widgets reset their own per-instance state here.</summary>
        internal virtual void OnCloned()
        {
        }

        internal List<Widget> Expand(int count, float step)
        {
            foreach (var old in expandedClones)
            {
                old.Detach();
            }
            expandedClones.Clear();
            Visible = false;

            for (int i = 0; i < count; i++)
            {
                string suffix = "[" + i + "]";
                Widget clone = CloneRecursively();
                clone.Name = widgetName + suffix;
                foreach (var d in clone.Descendents)
                {
                    d.Name = d.Name + suffix;
                }
                clone.Visible = true;
                clone.LocalRect = new Rect(LocalRect.x, LocalRect.y + i * step, LocalRect.width, LocalRect.height);
                InsertSibling(i + 1, clone);
                expandedClones.Add(clone);
            }
            return expandedClones.ToList();
        }

        private void InsertSibling(int offset, Widget sibling)
        {
            if (parent != null)
            {
                int index = parent.children.IndexOf(this) + offset;
                sibling.parent = parent;
                parent.children.Insert(System.Math.Min(index, parent.children.Count), sibling);
            }
            else if (layout != null)
            {
                layout.InsertRootAfter(this, offset, sibling);
            }
        }

        internal void Detach()
        {
            if (parent != null)
            {
                parent.RemoveChild(this);
            }
            else if (layout != null)
            {
                layout.DetachRootWidget(this);
            }
        }

        private void CollectDescendents(List<Widget> into)
        {
            foreach (var c in children)
            {
                into.Add(c);
                c.CollectDescendents(into);
            }
        }

        internal Widget Root
        {
            get
            {
                var w = this;
                while (w.parent != null)
                {
                    w = w.parent;
                }
                return w;
            }
        }

        /// <summary>The user interface whose layout holds this widget's root, or null.</summary>
        internal UserInterface Owner
        {
            get
            {
                var l = Root.layout;
                return l == null ? null : l.Owner;
            }
        }

        /// <summary>Visible, and so are all its ancestors.</summary>
        internal bool IsShown
        {
            get
            {
                for (var w = this; w != null; w = w.parent)
                {
                    if (!w.Visible)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal void TakePendingDraws(List<Action> into)
        {
            if (pendingDraws.Count > 0)
            {
                into.AddRange(pendingDraws);
                pendingDraws = new List<Action>();
            }
        }

        /// <summary>Sends Name_suffix(value) to the behaviours on the user interface's GameObject.</summary>
        internal void SendToOwner(string suffix, object value, bool hasValue)
        {
            var ui = Owner;
            if (ui == null || string.IsNullOrEmpty(widgetName))
            {
                return;
            }
            if (hasValue)
            {
                ui.gameObject.SendMessage(widgetName + suffix, value, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                ui.gameObject.SendMessage(widgetName + suffix, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>A new widget of the given type, made as the engine makes ScriptableObjects.</summary>
        internal static Widget CreateWidget(Type type)
        {
            return (Widget)CreateInstance(type);
        }
    }
}

namespace Crucible.UI.Widgets
{
    public class Label : Widget
    {
        /// <summary>The height the text needs at that width: 20 a line, long lines wrapped (about 8 px a character).</summary>
        public float ComputeHeight(float width)
        {
            int charsPerLine = System.Math.Max(1, (int)(width / 8));
            int lines = 0;
            foreach (var line in DisplayText.Split('\n'))
            {
                lines += System.Math.Max(1, (line.Length + charsPerLine - 1) / charsPerLine);
            }
            return lines * 20;
        }

        /// <summary>Formats the text again; nothing to do here (no renderer).</summary>
        public void ForceFormat()
        {
        }
    }

    public class Button : Widget
    {
        public delegate void ClickedEventHandler();

        public event ClickedEventHandler Clicked;

        /// <summary>Raises Clicked, then sends Name_Clicked() to the user interface's GameObject.</summary>
        public virtual void Click()
        {
            var handler = Clicked;
            if (handler != null)
            {
                handler();
            }
            SendToOwner("_Clicked", null, false);
        }
    }

    public class Toggle : Button
    {
        private bool state;

        public event Action<bool> Changed;

        /// <summary>Any change, by click or by code, raises Changed and Name_Changed(bool) at once.</summary>
        public bool State
        {
            get { return state; }
            set
            {
                if (state == value)
                {
                    return;
                }
                state = value;
                var handler = Changed;
                if (handler != null)
                {
                    handler(value);
                }
                SendToOwner("_Changed", value, true);
            }
        }

        /// <summary>Flips State, then acts as a button click.</summary>
        public override void Click()
        {
            State = !State;
            base.Click();
        }
    }

    public class HoverButton : Button
    {
#pragma warning disable 0067 // raised by a renderer's mouse tracking, which this replacement has not
        public event Action MouseEntered;
        public event Action MouseExited;
#pragma warning restore 0067
    }

    public class Image : Widget
    {
        private Texture texture;

        public Texture Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        /// <summary>The texture's size, or 32x32 when it has none.</summary>
        public Vector2 TextureSize
        {
            get
            {
                if (texture != null && texture.width > 0 && texture.height > 0)
                {
                    return new Vector2(texture.width, texture.height);
                }
                return new Vector2(32, 32);
            }
        }
    }

    public class ScrollView : Widget
    {
        /// <summary>The scrolled content's rect (kept for the callers; nothing here lays out or scrolls by it).</summary>
        public Rect ViewRect { get; set; }
    }

    public class HorizontalSlider : Widget
    {
        private float value;

        public event Action<float> Changed;

        public float MinValue { get; set; }

        public float MaxValue { get; set; } = 1;

        /// <summary>Setting clamps to [MinValue, MaxValue] and raises nothing.</summary>
        public float Value
        {
            get { return value; }
            set { this.value = Mathf.Clamp(value, MinValue, MaxValue); }
        }

        /// <summary>The player moves the slider: sets Value, raises Changed and Name_Changed(float).</summary>
        public void Slide(float v)
        {
            Value = v;
            var handler = Changed;
            if (handler != null)
            {
                handler(value);
            }
            SendToOwner("_Changed", value, true);
        }
    }

    public class Viewport : Widget
    {
#pragma warning disable 0414
        private bool ownCamera;
#pragma warning restore 0414
        internal bool Dirty;

        /// <summary>Renders with a camera of its own (nothing to set up here).</summary>
        public void UseOwnCamera()
        {
            ownCamera = true;
        }

        /// <summary>Renders again (Name_Render(size) to the user interface) at the next draw while visible.</summary>
        public void Repaint()
        {
            Dirty = true;
        }
    }
}
