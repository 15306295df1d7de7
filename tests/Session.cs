using System;
using System.Linq;
using System.Text;
using Crucible.Extensions;
using Example;
using UnityEngine;
using Xunit;

// The engine's scene is one global: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A level started as the example starts it, driven by its typed commands; keeps what it prints.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Collects everything Host.Print writes. Run clears it first, so each call returns only
        /// its own output.
        /// </summary>
        readonly StringBuilder output = new StringBuilder();

        public Session(string level, bool editor = false)
        {
            // Host.Print is global, so a newer Session takes the output away from an older one.
            Host.Print = s => output.AppendLine(s);
            Commands.Start(level, editor);
            // An error printed while the level starts fails the test at once.
            Assert.DoesNotContain("error:", output.ToString());
        }

        public Game Game
        {
            // Looked up on each read, so after a level load it returns that level's Game.
            get { return Find<Game>(); }
        }

        /// <summary>Runs the commands and returns what they printed; a script error fails the test.</summary>
        public string Run(params string[] commands)
        {
            output.Clear();
            foreach (var command in commands)
            {
                Commands.Execute(command);
            }
            var printed = output.ToString();
            Assert.DoesNotContain("error:", printed);
            return printed;
        }

        public string Screen()
        {
            return Run("screen");
        }

        /// <summary>The part of a screen that one interface shows.</summary>
        public static string Section(string screen, string ui)
        {
            // The screen starts each interface's part with its "[name]" at the start of a line.
            // The part runs to the next such header or to the end. For "[A]\n x\n[B]", "A" gives
            // "[A]\n x".
            var start = screen.IndexOf("[" + ui + "]");
            if (start < 0)
            {
                return string.Empty;
            }
            var end = screen.IndexOf("\n[", start + 1);
            return end < 0 ? screen.Substring(start) : screen.Substring(start, end - start);
        }

        public static T Find<T>() where T : UnityEngine.Object
        {
            return GameObjectExtensions.FindObjectOfType<T>();
        }

        public static GameObject Object(string name)
        {
            // Throws if no object has that name. With duplicate names, the first listed wins.
            return Host.AllObjects.First(o => o.name == name);
        }

        /// <summary>Closes the intro and skips the tutorial, as a player who knows the game does.</summary>
        public Session SkipIntro()
        {
            // The intro can have several pages, and each OK closes one.
            while (Screen().Contains("[Intro]"))
            {
                Run("click OKButton");
            }
            Run("click SkipTutorial");
            return this;
        }
    }
}
