// Replacement for the maker's UI framework Crucible (not public), written from its callers:
// Crucible.Extensions, helpers on objects, sequences, Rect and Color.
using System;
using System.Collections.Generic;
using System.Linq;
using Crucible.Collections;
using UnityEngine;

namespace Crucible.Extensions
{
    public static class GameObjectExtensions
    {
        /// <summary>The first loaded object of type T, or null.</summary>
        public static T FindObjectOfType<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
        }
    }

    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source.ToList())
            {
                action(item);
            }
        }

        /// <summary>The elements in a random order (drawn at once, with UnityEngine.Random).</summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
        {
            var list = source.ToList();
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
            return list;
        }

        /// <summary>One element picked at random; default(T) when there is none.</summary>
        public static T Random<T>(this IEnumerable<T> source)
        {
            var list = source as IList<T> ?? source.ToList();
            if (list.Count == 0)
            {
                return default(T);
            }
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> source)
        {
            return source.SelectMany(x => x);
        }

        /// <summary>Pairs up the elements of both sequences, as far as the shorter goes.</summary>
        public static IEnumerable<Pair<A, B>> Zip<A, B>(this IEnumerable<A> first, IEnumerable<B> second)
        {
            using (var a = first.GetEnumerator())
            using (var b = second.GetEnumerator())
            {
                while (a.MoveNext() && b.MoveNext())
                {
                    yield return new Pair<A, B>(a.Current, b.Current);
                }
            }
        }
    }

    public static class RectExtensions
    {
        public static Rect WithOffset(this Rect r, float dx, float dy)
        {
            return new Rect(r.x + dx, r.y + dy, r.width, r.height);
        }

        public static Rect WithOffset(this Rect r, Vector2 d)
        {
            return r.WithOffset(d.x, d.y);
        }

        public static Rect WithPosition(this Rect r, float x, float y)
        {
            return new Rect(x, y, r.width, r.height);
        }

        public static Rect WithPosition(this Rect r, Vector2 p)
        {
            return r.WithPosition(p.x, p.y);
        }

        public static Rect WithSize(this Rect r, float width, float height)
        {
            return new Rect(r.x, r.y, width, height);
        }

        public static Rect WithWidth(this Rect r, float width)
        {
            return new Rect(r.x, r.y, width, r.height);
        }

        public static Rect WithHeight(this Rect r, float height)
        {
            return new Rect(r.x, r.y, r.width, height);
        }

        /// <summary>Moves the left edge to x, keeping the size.</summary>
        public static Rect WithLeft(this Rect r, float x)
        {
            return new Rect(x, r.y, r.width, r.height);
        }

        /// <summary>Moves the top edge to y, keeping the size.</summary>
        public static Rect WithTop(this Rect r, float y)
        {
            return new Rect(r.x, y, r.width, r.height);
        }

        public static Vector2 GetTopLeft(this Rect r)
        {
            return new Vector2(r.x, r.y);
        }

        public static Vector2 GetSize(this Rect r)
        {
            return new Vector2(r.width, r.height);
        }
    }

    public static class ColorExtensions
    {
        public static Color WithA(this Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }

        public static Color WithB(this Color c, float b)
        {
            return new Color(c.r, c.g, b, c.a);
        }
    }
}
