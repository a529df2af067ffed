using Cottage.Core;
using Xunit;

namespace Cottage.Tests.Core
{
    /// <summary>Words typed at the door, read as DoorInteractable.Say reads them.</summary>
    public class SpeechTests
    {
        const string All = "roof,dog,drink,where,name";

        [Theory]
        [InlineData("Kdo jsi? Zmiz!", All, SpeechKind.Question, "name")]               // a question wins a tie with a refusal
        [InlineData("Jak se jmenuje tvůj pes?", All, SpeechKind.Question, "dog")]      // equal questions: the earlier one
        [InlineData("Kdo jsi a jak se JMENUJE tvůj pes?", All, SpeechKind.Question, "name")]  // two stems beat one
        [InlineData("Tady máš sůl, a táhni!", All, SpeechKind.Gift, null)]             // a gift wins a tie with a refusal
        [InlineData("Běž pryč!", All, SpeechKind.Refuse, null)]
        [InlineData("Kdo jsi?", "dog", SpeechKind.Nothing, null)]                      // a question not on offer
        [InlineData("Dobrý večer.", All, SpeechKind.Nothing, null)]
        [InlineData("?!", All, SpeechKind.Nothing, null)]
        public void Match_ReadsTypedWords(string typed, string ids, SpeechKind kind, string questionId)
        {
            var m = SpeechMatcher.Match(typed, ids.Split(','));
            Assert.Equal(kind, m.Kind);
            Assert.Equal(questionId, m.QuestionId);
        }
    }
}
