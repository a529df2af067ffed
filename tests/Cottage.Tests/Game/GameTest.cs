using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cottage.Core.Scenarios;
using Cottage.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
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

        /// <summary>A campaign saved at that night, the scene loaded again, and its menu offering to continue it.</summary>
        protected void LoadSaved(int night, Action<CampaignProgress> setup = null)
        {
            var progress = new CampaignProgress { Night = night };
            setup?.Invoke(progress);
            CampaignSave.Save(progress);
            SceneManager.LoadScene(0);
            Do("wait 0.1");
            Assert.True(Shows("Continue – night " + night));
            Seen.Clear();
        }

        /// <summary>A saved night continued from the menu, the intro skipped.</summary>
        protected void ContinueNight(int night, Action<CampaignProgress> setup = null)
        {
            LoadSaved(night, setup);
            StartNight();
            Assert.Equal(night, NightRunner.Instance.State.Config.Night);
        }

        protected bool Saw(string text) => Seen.Any(s => s.Contains(text));

        protected static bool Shows(string text) => Host.Visible().Any(s => s.Contains(text));

        public virtual void Dispose()
        {
            var thrown = StandIn.Exceptions.ToList();
            StandIn.Reset();
            if (Directory.Exists(Data)) Directory.Delete(Data, true);
            Assert.Empty(thrown);
        }
    }
}
