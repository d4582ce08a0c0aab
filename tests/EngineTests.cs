/*
 * Checks TranslationEngine by its results alone: each test builds an engine from entries made by
 * Entry, then asserts what Translate or Resolve returns for a token and the game's current text.
 * The cases cover placeholders, line endings, the entry flags, refused sets of entries and an
 * English text that is fetched only when needed.
 */
using System;
using BelbeNex.Traduction;
using Xunit;

// The plugin hooks static events, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// The colour tag that opens the trailing block; the suffixOnly case puts it after the
        /// game's own first sentence.
        /// </summary>
        const string Scepter = "\n<color=#d299ff>SCEPTER: ";

        static TranslationEntry Entry(string token, string source, string french)
        {
            return new TranslationEntry { token = token, source = source, french = french };
        }

        [Fact]
        public void PlaceholderValuesAreCarriedIntoTheFrench()
        {
            var engine = new TranslationEngine(new[]
            {
                Entry("A", "Deal {0}% with {key0} or {input1}.", "Inflige {0}% avec {key0} ou {input1}."),
                Entry("B", "{0} then {0}", "{0} puis {0}")
            });
            Assert.Equal("Inflige 2.5% avec Ctrl + F ou M1.", engine.Translate("A", "Deal 2.5% with Ctrl + F or M1.", false));
            Assert.Equal("3 puis 3", engine.Translate("B", "3 then 3", false));
            // The same placeholder read twice with different values (3 and 4) matches nothing, so
            // the game's text comes back as given.
            Assert.Equal("3 then 4", engine.Translate("B", "3 then 4", false));
            Assert.Equal("3 then 3", engine.Translate("B", "3 then 3", true));
        }

        [Fact]
        public void LineEndingsRawTokensTemplatesAndSuffixes()
        {
            var raw = Entry("Roll", "Roll", "Roulade");
            raw.rawToken = true;
            var template = Entry("T", "Hits for {0}%", "Touche pour {0}%");
            template.allowTemplate = true;
            var suffix = Entry("S", Scepter + "Fires {0} more bullets.</color>", Scepter + "tire {0} balles de plus.</color>");
            suffix.suffixOnly = true;
            var engine = new TranslationEngine(new[] { Entry("L", "One.\nTwo {0}.", "Un.\nDeux {0}."), raw, template, suffix });

            // A \r\n in the game's text still matches an entry written with \n, and the French
            // keeps the \n.
            Assert.Equal("Un.\nDeux 2.", engine.Translate("L", "One.\r\nTwo 2.", false));
            Assert.Equal("Roulade", engine.Translate("Roll", "Roll", false));
            Assert.Equal("Roll", engine.Translate("Dive", "Roll", false));
            // With allowTemplate, the unfilled {0} still matches, and the French keeps {0} as it
            // is.
            Assert.Equal("Touche pour {0}%", engine.Translate("T", "Hits for {0}%", false));
            // A suffixOnly entry translates only the trailing block; the "Fire." before it stays
            // in English.
            Assert.Equal("Fire.\n<color=#d299ff>SCEPTER: tire 2 balles de plus.</color>",
                engine.Translate("S", "Fire." + Scepter + "Fires 2 more bullets.</color>", false));
        }

        [Fact]
        public void IncompleteDuplicateAndMismatchedEntriesAreRefused()
        {
            // Each set is refused with ArgumentException at construction: a missing French, a
            // token given twice, and French placeholders that differ from the source's ({0}
            // against {1}).
            Assert.Throws<ArgumentException>(() => new TranslationEngine(new[] { Entry("A", "x", null) }));
            Assert.Throws<ArgumentException>(() => new TranslationEngine(new[] { Entry("A", "x", "y"), Entry("A", "x", "z") }));
            Assert.Throws<ArgumentException>(() => new TranslationEngine(new[] { Entry("A", "{0}%", "{1}%") }));
        }

        [Fact]
        public void ResolveTriesTheEnglishOnlyWhenTheTextMatchesNothing()
        {
            var engine = new TranslationEngine(new[] { Entry("A", "Shoot for {0}%.", "Tire pour {0}%.") });
            // Counts calls to the English getter, so the asserts can show when it is asked.
            int asked = 0;
            Func<string> english = () => { asked++; return "Shoot for 7%."; };
            Assert.Equal("Tire pour 5%.", engine.Resolve("A", "Shoot for 5%.", false, english));
            Assert.Equal(0, asked);
            Assert.Equal("Dispara 7%.", engine.Resolve("A", "Dispara 7%.", true, english));
            Assert.Equal(0, asked);
            // The Spanish text matches nothing, so the English is fetched once, and its 7 fills
            // the French.
            Assert.Equal("Tire pour 7%.", engine.Resolve("A", "Dispara 7%.", false, english));
            Assert.Equal(1, asked);
            Assert.Equal("Dispara 7%.", engine.Resolve("A", "Dispara 7%.", false, () => "Other wording"));
        }
    }
}
