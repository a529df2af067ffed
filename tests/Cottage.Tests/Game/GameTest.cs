using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cottage.Example;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the game's tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cottage.Tests.Game
{
    /// <summary>
    /// A fresh scene from the example's builder, with its own data folder, driven by the
    /// example's commands. Every text that appears is kept, and a script that throws fails the test.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly Host Game;
        protected readonly List<string> Seen = new List<string>();
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "cottage-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            StandIn.Reset();
            // The game's chances come out the same on every run.
            UnityEngine.Random.InitState(1);
            Game = new Host(Data);
            Game.Appeared += (time, text) => Seen.Add(text);
            Game.Frame();
            // The settings load once a run; the tests read the English texts.
            Loc.SetLanguage("en");
            Game.Frame();
        }

        /// <summary>Runs the example's commands, each of which must be doable.</summary>
        protected void Do(params string[] commands)
        {
            foreach (var c in commands) Assert.True(Game.Run(c), "could not: " + c);
        }

        /// <summary>From the main menu through the intro into night 1, with the first frames run.</summary>
        protected void StartNight()
        {
            Do("press enter", "press escape", "wait 1");
            Assert.Equal(FlowState.Night, GameFlow.Instance.State);
        }

        /// <summary>Night n of a fresh campaign, begun as the autopilot begins it, with the menu skipped.</summary>
        protected void StartTestNight(int n)
        {
            GameFlow.TestNight = n;
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            // One frame loads the scene, the next starts it.
            Game.Frame();
            Game.Frame();
            GameFlow.Instance.BeginNight();
            Game.Frame();
        }

        protected bool Saw(string text) => Seen.Any(s => s.Contains(text));

        protected static bool Shows(string text) => Host.Visible().Any(s => s.Contains(text));

        public virtual void Dispose()
        {
            var thrown = StandIn.Exceptions.ToList();
            GameFlow.TestNight = 0;
            StandIn.Reset();
            if (Directory.Exists(Data)) Directory.Delete(Data, true);
            Assert.Empty(thrown);
        }
    }
}
