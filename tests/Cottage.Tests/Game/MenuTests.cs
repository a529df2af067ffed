using Xunit;

namespace Cottage.Tests.Game
{
    public sealed class MenuTests : GameTest
    {
        [Fact]
        public void NewGameRunsTheIntroAndBeginsTheNight()
        {
            Assert.True(Shows("[New game]") || Shows("New game"));
            Do("press enter", "wait 1");
            Assert.Equal(FlowState.Intro, GameFlow.Instance.State);
            Assert.True(Saw("1987"));
            Do("press escape", "wait 12");
            Assert.Equal(FlowState.Night, GameFlow.Instance.State);
            Assert.True(NightRunner.Instance.Running);
        }
    }
}
