/*
 * Checks that the main menu shows its new game, settings and quit entries in Czech and in English.
 */
using Xunit;

namespace Cottage.Tests.Game
{
    public sealed class LocalizationTests : GameTest
    {
        [Theory]
        [InlineData("cs", "Nová hra", "Nastavení", "Konec")]
        [InlineData("en", "New game", "Settings", "Quit")]
        public void TheMainMenuComesOutInTheChosenLanguage(string language, string newGame, string settings, string quit)
        {
            Loc.SetLanguage(language);
            // One frame runs between setting the language and looking for the entries.
            Game.Frame();
            Assert.True(Shows(newGame) && Shows(settings) && Shows(quit));
        }
    }
}
