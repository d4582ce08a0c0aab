/*
 * Translates game text into French by matching each string against rules built from translation
 * entries. The constructor checks every entry and groups it by token, except raw-token entries,
 * which go into a separate list. Each Rule compiles its source into an anchored regex whose
 * placeholders capture values that are reused in the French text. Translate picks a token's group,
 * filters rules by literal prefix, takes the first match and caches the result under a lock.
 * Resolve retries with English text from a callback when the shown text matches nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BelbeNex.Traduction
{
    public sealed class TranslationEngine
    {
        /// <summary>
        /// Group 1 holds the placeholder name without braces, so "{key2}" yields "key2" and "{0}"
        /// yields "0".
        /// </summary>
        const string PlaceholderPattern = @"\{(key[0-9]+|input[0-9]+|[0-9]+)\}";
        /// <summary>
        /// Matches "Not set" or one to eight alphanumeric words joined by " + ", each word starting
        /// with a letter, for example "Ctrl + Shift + A".
        /// </summary>
        const string ShortcutPattern = @"(?:Not set|[A-Za-z][A-Za-z0-9]{0,63}(?: \+ [A-Za-z][A-Za-z0-9]{0,63}){0,7})";
        const string InputPattern = @"(?:[A-Za-z0-9]{1,4}|--|K[./*+=-]|[()\[\]`\\])";

        public int Count { get; private set; }
        /// <summary>
        /// Rules grouped by token; entries in rawRules are tried only when the token equals the
        /// text being translated.
        /// </summary>
        readonly Dictionary<string, List<Rule>> rules = new Dictionary<string, List<Rule>>(StringComparer.Ordinal);
        readonly List<Rule> rawRules = new List<Rule>();
        /// <summary>
        /// Keyed by token, a NUL character, then the text; unmatched text is cached as itself.
        /// </summary>
        readonly Dictionary<string, string> cache = new Dictionary<string, string>(StringComparer.Ordinal);

        public TranslationEngine(IEnumerable<TranslationEntry> entries)
        {
            var encountered = new HashSet<string>(StringComparer.Ordinal);
            foreach(var entry in entries)
            {
                if(entry == null || string.IsNullOrEmpty(entry.token) || string.IsNullOrEmpty(entry.source)
                    || string.IsNullOrEmpty(entry.french))
                    throw new ArgumentException("Entrée de traduction incomplète.");
                if(entry.allowTemplate && entry.rawToken)
                    throw new ArgumentException("Un modèle de formatage exige un token nommé.");
                if(entry.suffixOnly && (entry.rawToken || entry.allowTemplate
                    || !string.IsNullOrEmpty(entry.externalScope)
                    || !entry.source.StartsWith("\n<color=#d299ff>SCEPTER: ", StringComparison.Ordinal)))
                    throw new ArgumentException("Suffixe réservé à une amélioration Scepter nommée et exacte.");
                // Duplicates are judged on token and source together, so the same source may
                // appear under several tokens.
                if(!encountered.Add(entry.token + "\n" + entry.source))
                    throw new ArgumentException("Traduction dupliquée : " + entry.token);
                // Placeholders are compared as sets, ignoring order and repeats, so Translate can
                // fill every French placeholder from a captured group.
                if(!Placeholders(entry.source).SetEquals(Placeholders(entry.french)))
                    throw new ArgumentException("Valeurs dynamiques différentes : " + entry.token);
                if(entry.rawToken)
                {
                    rawRules.Add(new Rule(entry));
                    Count++;
                    continue;
                }
                List<Rule> group;
                if(!rules.TryGetValue(entry.token, out group))
                {
                    group = new List<Rule>();
                    rules.Add(entry.token, group);
                }
                group.Add(new Rule(entry));
                Count++;
            }
        }

        static HashSet<string> Placeholders(string text)
        {
            var result = new HashSet<string>();
            foreach(Match match in Regex.Matches(text, PlaceholderPattern)) result.Add(match.Groups[1].Value);
            return result;
        }

        sealed class Rule
        {
            internal TranslationEntry Entry;
            internal Regex Pattern;
            internal string Prefix;
            static string LiteralPattern(string text)
            {
                // Escape renders a CR LF pair as "\r\n"; it is folded to "\n" first so that either
                // line ending matches.
                return Regex.Escape(text).Replace("\\r\\n", "\\n").Replace("\\n", "(?:\\r\\n|\\n)");
            }
            internal Rule(TranslationEntry entry)
            {
                Entry = entry;
                // Suffix-only patterns have no start anchor, so they can match the tail of a
                // longer string; "\z" still anchors the end.
                var pattern = new StringBuilder(entry.suffixOnly ? "" : "\\A");
                int cursor = 0;
                var values = new HashSet<string>();
                foreach(Match match in Regex.Matches(entry.source, PlaceholderPattern))
                {
                    pattern.Append(LiteralPattern(entry.source.Substring(cursor, match.Index - cursor)));
                    string name = match.Groups[1].Value;
                    // The first occurrence of a name opens the capture group; later occurrences
                    // are backreferences and must repeat the same text. Plain numbers accept a
                    // sign, a dot or comma decimal and an exponent, such as "-1,5" or "2e3".
                    if(values.Add(name))
                        pattern.Append("(?<n").Append(name).Append('>')
                            .Append(name.StartsWith("key", StringComparison.Ordinal) ? ShortcutPattern
                            : name.StartsWith("input", StringComparison.Ordinal) ? InputPattern : @"[-+]?[0-9]+(?:[.,][0-9]+)?(?:[eE][-+]?[0-9]+)?")
                            .Append(')');
                    else pattern.Append("\\k<n").Append(name).Append('>');
                    cursor = match.Index + match.Length;
                }
                pattern.Append(LiteralPattern(entry.source.Substring(cursor))).Append("\\z");
                var found = Regex.Match(entry.source, PlaceholderPattern);
                // Prefix is the literal text before the first placeholder, cut at the first line
                // break, and serves as a quick StartsWith filter; "Deals {0}% damage" gives "Deals
                // ".
                Prefix = found.Success ? entry.source.Substring(0, found.Index) : entry.source;
                int newline = Prefix.IndexOfAny(new[] { '\r', '\n' });
                if(newline >= 0) Prefix = Prefix.Substring(0, newline);
                if(entry.suffixOnly) Prefix = "";
                // A match that runs past 20 ms throws, and Translate then returns the original
                // text.
                Pattern = new Regex(pattern.ToString(), RegexOptions.Singleline, TimeSpan.FromMilliseconds(20));
            }
            internal string Translate(Match m)
            {
                return Regex.Replace(Entry.french, PlaceholderPattern, x => m.Groups["n" + x.Groups[1].Value].Value);
            }
        }

        public bool Knows(string token)
        {
            return token != null && rules.ContainsKey(token);
        }

        /// <summary>
        /// Unchanged text from a known token is retried with the callback's English source; if that
        /// also fails, or the callback throws, the original text is kept.
        /// </summary>
        public string Resolve(string token, string original, bool disabled, Func<string> english)
        {
            string translated = Translate(token, original, disabled);
            if(disabled || translated != original || !Knows(token) || english == null) return translated;
            try
            {
                string source = english();
                if(source == null || source == original) return original;
                string result = Translate(token, source, false);
                return result == source ? original : result;
            }
            catch { return original; }
        }

        public string Translate(string token, string original, bool disabled)
        {
            if(disabled || token == null || original == null) return original;
            lock(cache)
            {
                // Very long text is returned as is and is not cached.
                if(original.Length > 16384) return original;
                List<Rule> group;
                if(!rules.TryGetValue(token, out group))
                {
                    // A token with no group falls back to the raw rules only when the token is the
                    // text itself.
                    if(token != original || rawRules.Count == 0) return original;
                    group = rawRules;
                }
                string key = token + "\0" + original;
                string hit;
                if(cache.TryGetValue(key, out hit)) return hit;
                string result = original;
                foreach(var item in group)
                {
                    try
                    {
                        if(!original.StartsWith(item.Prefix, StringComparison.Ordinal)) continue;
                        // Text identical to a template source returns the French text word for
                        // word, placeholders included, without running the regex.
                        if(item.Entry.allowTemplate && string.Equals(original, item.Entry.source, StringComparison.Ordinal))
                        {
                            result = item.Entry.french;
                            break;
                        }
                        var match = item.Pattern.Match(original);
                        if(match.Success)
                        {
                            // A suffix-only match keeps everything before the match and replaces
                            // only the matched tail.
                            result = (item.Entry.suffixOnly ? original.Substring(0, match.Index) : "") + item.Translate(match);
                            break;
                        }
                    }
                    catch(RegexMatchTimeoutException) { return original; }
                }
                // The whole cache is dropped once it reaches 512 entries, rather than evicting
                // single items.
                if(cache.Count >= 512) cache.Clear();
                cache[key] = result;
                return result;
            }
        }
    }
}
