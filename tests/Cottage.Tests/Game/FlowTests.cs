/*
 * Drives the whole game from the main menu with scripted input: menus, intro, notebook, night,
 * morning, summary, failure, ending and pause. It also checks the files written under Data. The
 * settings are GameSettings' public static fields plus Loc.Language. Reflection reads them all,
 * and clearing the private loaded flag makes the next scene read them from disk again; that is how
 * Restart imitates a new process. SavedAt writes a campaign and restarts, so the menu offers
 * Continue. ToDawn shortens the running night so a test reaches morning within a minute.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Cottage.Core;
using Cottage.Core.Scenarios;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Cottage.Tests.Game
{
    /// <summary>The flow of the game: the menus, the intro, the notebook, the morning, failure, the ending, pause, captions and the logs.</summary>
    public sealed class FlowTests : GameTest
    {
        /// <summary>
        /// Settings() reads these in this order and Restart writes back by the same index, the
        /// language sitting one past the last field; both must keep using this one array.
        /// </summary>
        static readonly FieldInfo[] SettingFields = typeof(GameSettings).GetFields(BindingFlags.Public | BindingFlags.Static);
        /// <summary>
        /// The private static loaded flag. While it is false, the next scene reads the settings
        /// from the data folder again.
        /// </summary>
        static readonly FieldInfo SettingsLoaded = typeof(GameSettings).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>Every setting the Settings page has a row for, the language last.</summary>
        static object[] Settings() => SettingFields.Select(f => f.GetValue(null)).Append(Loc.Language).ToArray();

        /// <summary>A new start of the program: the settings as a new process holds them, then the scene, which reads them again.</summary>
        void Restart(object[] inMemory = null)
        {
            // Without values, memory is left as it is. With values, it is set back first, so any
            // match found afterwards must come from the saved file.
            if (inMemory != null)
            {
                for (int i = 0; i < SettingFields.Length; i++) SettingFields[i].SetValue(null, inMemory[i]);
                Loc.SetLanguage((string)inMemory[SettingFields.Length]);
            }
            SettingsLoaded.SetValue(null, false);
            // Scene 0 is the start scene; the short wait lets it come up and read the settings.
            SceneManager.LoadScene(0);
            Do("wait 0.1");
        }

        /// <summary>A campaign saved at the given night, then a new start on its menu.</summary>
        void SavedAt(int night)
        {
            CampaignSave.Save(new CampaignProgress { Night = night, Seed = 7 });
            Restart();
        }

        /// <summary>
        /// The running night made short through its own config (dawn after 30 s of night time,
        /// at five times the pace), then run until the flow leaves it.
        /// </summary>
        void ToDawn()
        {
            var run = NightRunner.Instance;
            var config = run.State.Config;
            config.RealSeconds = 30f;
            // Starting again on the edited config is what makes the shorter night take effect.
            run.StartNight(config);
            run.TimeScale = 5f;
            // At most 120 half-second waits, a minute in all, before the assert reports the flow
            // stuck in the night.
            for (int i = 0; i < 120 && GameFlow.Instance.State == FlowState.Night; i++) Do("wait 0.5");
            Assert.Equal(FlowState.Morning, GameFlow.Instance.State);
        }

        static NightState Night => NightRunner.Instance.State;

        public override void Dispose()
        {
            // The next scene reads its settings afresh from its own data folder.
            SettingsLoaded.SetValue(null, false);
            base.Dispose();
        }

        [Fact]
        public void MainMenuShowsItsPagesAndQuits()
        {
            // A fresh data folder has no save, so there is New game but no Continue.
            Assert.True(Shows("New game") && !Shows("Continue"));
            Do("click Controls", "wait 0.2");
            Assert.True(Shows("Keyboard + mouse") && Shows("Tab, A / D"));
            Do("press escape", "click Credits", "wait 0.2");
            Assert.True(Shows("seven winter nights"));
            Do("press escape", "wait 0.2");
            Assert.True(Shows("Someone's knocking."));
            Do("click Quit");
            // QuitRequested records the quit instead of closing the process.
            Assert.True(StandIn.QuitRequested);
        }

        [Fact]
        public void SettingsRowsChangeAreSavedOnBackAndReadOnTheNextStart()
        {
            var before = Settings();
            Do("click Settings", "wait 0.2");
            // Every row steps once: sliders, toggles and choices alike.
            for (int row = 0; row < before.Length; row++) Do("press leftArrow", "press downArrow");
            // Nothing is written while the page is open; only leaving it saves.
            Assert.False(File.Exists(Path.Combine(Data, "PlayerPrefs.txt")));
            Do("press escape", "wait 0.2");
            var after = Settings();
            for (int i = 0; i < before.Length; i++) Assert.NotEqual(before[i], after[i]);
            // The language row stepped to Czech, so the menu's first item changed.
            Assert.True(Shows("Nová hra"));

            // Putting the old values back in memory before restarting means an equal result can
            // only have come from the saved file.
            Restart(before);
            Assert.Equal(after, Settings());
            Assert.True(Shows("Nová hra"));
        }

        [Fact]
        public void NewGameIntroAdvancesWithEnterAndSkipsWithEscIntoTheNight()
        {
            // Enter on the menu starts a new game, which opens with the intro.
            Do("press enter", "wait 1");
            Assert.Equal(FlowState.Intro, GameFlow.Instance.State);
            Assert.True(Shows("December 30th, 1987. Zálesí."));
            Do("press enter", "wait 0.5");
            Assert.True(Shows("So you're Jan.") && Shows("Vašek"));
            // Escape skips the rest of the intro and goes straight into night one.
            Do("press escape", "wait 1");
            Assert.Equal(FlowState.Night, GameFlow.Instance.State);
            Assert.True(NightRunner.Instance.Running);
            Assert.Equal(1, Night.Config.Night);
            // The bell is a sound; its caption waits for sound captions.
            Assert.False(Saw("evening bell"));
        }

        [Fact]
        public void NewGameOverASavedCampaignStartsAgainFromNightOne()
        {
            SavedAt(3);
            Assert.True(Shows("Continue – night 3 (January 1st, 1988)"));
            // Starting a new game removes the save at once, before night one has been played.
            Do("click New game", "wait 0.5");
            Assert.True(Shows("December 30th, 1987. Zálesí."));
            Assert.False(CampaignSave.HasProgress);
            Do("press escape", "wait 0.5");
            Assert.Equal(1, Night.Config.Night);
        }

        [Fact]
        public void NotebookOpensTurnsItsPagesAndClosesWithoutPausing()
        {
            StartNight();
            // Tab opens the notebook, D turns forward and A back. A second tab closes it.
            Do("press tab");
            Assert.True(Notebook.Instance.IsOpen);
            Assert.True(Shows("To do – night 1") && Shows("Page 1/"));
            Do("press d");
            Assert.True(Shows("Page 2/") && Shows("When the bell rings, be under a roof."));
            Do("press a");
            Assert.True(Shows("Page 1/"));
            Do("press tab");
            Assert.False(Notebook.Instance.IsOpen);
            // Esc closes the open notebook and is spent there: no pause with it.
            Do("press tab", "press escape", "wait 0.2");
            Assert.False(Notebook.Instance.IsOpen);
            Assert.False(GameFlow.Instance.Paused);
        }

        [Fact]
        public void MorningCaptionsSummaryAndNextNightLeadToNightTwoWithItsEcho()
        {
            StartNight();
            ToDawn();
            var report = Night.Report;
            Assert.NotEmpty(report.Entries);
            // While the screen fades, Enter does not skip the morning and no caption counts.
            Do("press enter");
            Assert.Equal(FlowState.Morning, GameFlow.Instance.State);
            // After the fade, the morning caption appears and the player stands on MorningSpot.
            Do("wait 4.5");
            Assert.True(Shows("Morning. You step out in front of the house."));
            Assert.True(Vector3.Distance(GameFlow.Instance.Player.position, GameFlow.Instance.MorningSpot.position) < 0.01f);
            string first = GameFlow.MorningLine(report.Entries[0]);
            // The line for the first visit comes later: not yet at 4.5 s, shown by 9 s.
            Assert.False(Saw(first));
            Do("wait 4.5");
            Assert.True(Shows(first));
            // Enter after the morning lines leads to the summary.
            Do("wait 1.5", "press enter", "wait 1");
            Assert.Equal(FlowState.Summary, GameFlow.Instance.State);
            Assert.True(Shows("Morning, December 31st, 1987.") && Shows("[Next night]") && Shows("[Play the night again]"));

            // Enter on the summary picks Next night. This saves night 2 and returns to the menu,
            // which offers Continue.
            Do("press enter", "wait 0.5");
            Assert.Equal(2, CampaignSave.Load().Night);
            Assert.True(Shows("Continue – night 2 (December 31st, 1987)"));
            var echo = Campaign.EchoLines(CampaignSave.Load().Echo);
            Assert.NotEmpty(echo);
            Do("press enter", "wait 0.5", "press enter", "wait 0.5");
            // Continue, then one step through the intro: night two's echo shows the saved first
            // line without its speaker prefix.
            Assert.True(Shows(echo[0].Substring("VAŠEK: ".Length)));
            Do("press escape", "wait 0.5");
            Assert.Equal(2, Night.Config.Night);
        }

        [Fact]
        public void PlayTheNightAgainKeepsTheSavedNight()
        {
            SavedAt(2);
            // Enter continues the saved night 2 and escape skips its intro.
            Do("press enter", "press escape", "wait 0.5");
            ToDawn();
            // From the summary, right arrow moves to Play the night again. That returns to the
            // menu with night 2 kept and no echo saved.
            Do("wait 11", "press enter", "wait 1", "press rightArrow", "press enter", "wait 0.5");
            Assert.Equal(FlowState.Menu, GameFlow.Instance.State);
            Assert.True(Shows("Continue – night 2"));
            Assert.Equal(NightEcho.None, CampaignSave.Load().Echo);
        }

        [Fact]
        public void FreezingSaysWhyAndTriesTheNightAgain()
        {
            SavedAt(2);
            Do("press enter", "press escape", "wait 0.5");
            // An open window, a cold room and a chilled body together bring on freezing at once;
            // the screen names the distance from the fire and the open window.
            Night.Heat.OpenWindows = 1;
            Night.Heat.ChillRoom(30f);
            Night.Heat.ChillBody(1f);
            Do("wait 0.1");
            Assert.Equal(FlowState.Failed, GameFlow.Instance.State);
            Assert.True(Shows("You froze. The night starts again at dusk."));
            Assert.True(Shows("The fire was burning, but you were too far from it.") && Shows("A window or a door stood open"));
            // Presses in the first moments still belong to the night.
            Do("press enter");
            Assert.Equal(FlowState.Failed, GameFlow.Instance.State);
            // After a second the button works, and the menu offers the same night again.
            Do("wait 1", "click Try the night again", "wait 0.2");
            Assert.Equal(FlowState.Menu, GameFlow.Instance.State);
            Assert.True(Shows("Continue – night 2"));
        }

        [Fact]
        public void BreakingDownNamesWhatWoreTheNervesDown()
        {
            StartNight();
            // A full shock at the door, then 60 times the speed, drains the nerves into breaking
            // down. The screen names the door as the cause.
            Night.Sanity.Shock(1f, SanityCause.AtDoor);
            NightRunner.Instance.TimeScale = 60f;
            Do("wait 5");
            Assert.Equal(FlowState.Failed, GameFlow.Instance.State);
            Assert.True(Shows("You curl up in the corner and stop answering."));
            Assert.True(Shows("What wore you down tonight:") && Shows("Whoever stood at the door – "));
        }

        [Fact]
        public void SeventhNightEndsTheCampaignAndTheMenuStartsANewOne()
        {
            SavedAt(7);
            Do("press enter", "press escape", "wait 0.5");
            Assert.Equal(7, Night.Config.Night);
            ToDawn();
            Do("wait 11", "press enter", "wait 1");
            Assert.True(Shows("Morning, January 6th, 1988."));
            // Any one of the four endings may be shown; which one depends on the campaign.
            Assert.Contains(new[] { Ending.Opened, Ending.Alone, Ending.NextWinter, Ending.SixthOfJanuary }, e => Shows(Campaign.EndingText(e)));
            Assert.True(Shows("[Back to the main menu]") && Shows("[Quit]"));
            // Reaching the ending clears the save, so the menu offers only New game.
            Assert.False(CampaignSave.HasProgress);
            Do("press enter", "wait 0.5");
            Assert.Equal(FlowState.Menu, GameFlow.Instance.State);
            Assert.True(Shows("New game") && !Shows("Continue"));
        }

        [Fact]
        public void PauseStopsTheNightAndOffersItsRows()
        {
            StartNight();
            Do("press escape", "wait 0.2");
            // While paused, the night clock does not move.
            Assert.True(GameFlow.Instance.Paused && Shows("The night is waiting."));
            float hour = Night.Clock.Hour;
            Do("wait 2");
            Assert.Equal(hour, Night.Clock.Hour);
            // Settings opened from the pause go back to the pause screen, not to the main menu.
            Do("click Settings", "wait 0.2", "press escape", "wait 0.2");
            Assert.True(Shows("The night is waiting."));
            Do("click Continue", "wait 0.5");
            Assert.False(GameFlow.Instance.Paused);
            Assert.True(Night.Clock.Hour > hour);
            // The first escape pauses and the second unpauses.
            Do("press escape", "wait 0.2", "press escape", "wait 0.2");
            Assert.False(GameFlow.Instance.Paused);
            Do("press escape", "click Back to the main menu", "wait 0.2");
            Assert.Equal(FlowState.Menu, GameFlow.Instance.State);
            // Leaving from the pause leaves Unity's timeScale at 1, so the menu and the next night
            // run at full speed.
            Assert.Equal(1f, Time.timeScale);
            StartNight();
            Do("press escape", "click Quit the game");
            Assert.True(StandIn.QuitRequested);
        }

        [Fact]
        public void SoundCaptionsOnShowTheEveningBell()
        {
            // One click sets sound captions to On.
            Do("click Settings", "click Sound captions", "press escape");
            Assert.Equal(CaptionMode.On, GameSettings.Captions);
            StartNight();
            Assert.True(Shows("[ The evening bell rings from the chapel ]"));
        }

        [Fact]
        public void PlaytestLogAndJournalAreWrittenInTheDataFolder()
        {
            StartNight();
            ToDawn();
            var log = File.ReadAllLines(Path.Combine(Data, "playtest_log.csv"));
            // The log is semicolon-separated with a header row. The first visit's row holds visit
            // number 1, the visitor id and the outcome.
            Assert.StartsWith("session;visit;visitor;", log[0]);
            var first = Night.Report.Entries[0];
            Assert.Contains(log, l => l.Contains(";1;" + first.VisitorId + ";") && l.Contains(";" + first.Outcome + ";"));
            // Exactly one journal file is written for the session. It records the game state and
            // the end of each visit by visitor id.
            var journal = File.ReadAllText(Directory.GetFiles(Path.Combine(Data, "journal")).Single());
            Assert.Contains("Stav hry: Night", journal);
            Assert.Contains("Návštěva skončila: " + first.VisitorId, journal);
            // The summary's choice is a row of its own.
            Do("wait 10.5", "press enter", "wait 1", "click Next night", "wait 0.5");
            Assert.Contains(";next_night;;;yes;", File.ReadAllLines(Path.Combine(Data, "playtest_log.csv")).Last());
        }
    }
}
