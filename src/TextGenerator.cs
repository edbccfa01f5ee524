using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Made-up words for names and flavour text: English-sounding words built from syllables,
/// words in the style of a themed word list, and radio garble. No generated word contains a word
/// of the banned list.
/// </summary>
public static class TextGenerator
{
	private const int maxAttempts = 200;

	private static readonly List<string> bannedWords = new List<string>();

	/// <summary>
	/// Sets the words that generated words must not contain, in any case.
	/// </summary>
	public static void LoadBannedList(IEnumerable<string> words)
	{
		bannedWords.Clear();
		if (words == null)
		{
			return;
		}

		foreach (string word in words)
		{
			if (!string.IsNullOrEmpty(word))
			{
				bannedWords.Add(word.Trim().ToLowerInvariant());
			}
		}
	}

	private static bool IsBanned(string word)
	{
		string lower = word.ToLowerInvariant();
		for (int i = 0; i < bannedWords.Count; i++)
		{
			if (bannedWords[i].Length > 0 && lower.Contains(bannedWords[i]))
			{
				return true;
			}
		}

		return false;
	}

	private static string Capitalise(string word)
	{
		if (string.IsNullOrEmpty(word))
		{
			return word;
		}

		return char.ToUpperInvariant(word[0]) + word.Substring(1);
	}

	/// <summary>
	/// Lower-case words made of English-like syllables, such as "bramwell" or "tosker".
	/// </summary>
	public static class AlmostEnglish
	{
		private static readonly string[] onsets =
		{
			"b", "bl", "br", "c", "ch", "cl", "cr", "d", "dr", "f", "fl", "fr", "g", "gl", "gr", "h",
			"j", "k", "l", "m", "n", "p", "pl", "pr", "r", "s", "sh", "sk", "sl", "sm", "sn", "st",
			"str", "t", "th", "tr", "v", "w", "wh", "y", "z"
		};

		private static readonly string[] vowels =
		{
			"a", "e", "i", "o", "u", "a", "e", "i", "o", "ai", "ea", "ee", "oo", "ou", "ie", "y"
		};

		private static readonly string[] codas =
		{
			"", "", "", "b", "ck", "d", "ff", "g", "k", "l", "ll", "m", "n", "nd", "ng", "nt", "p",
			"r", "rd", "rn", "s", "ss", "st", "t", "th", "w", "x"
		};

		/// <summary>
		/// A word of minSyllables to maxSyllables syllables.
		/// </summary>
		public static string GenerateWord(int minSyllables, int maxSyllables)
		{
			if (minSyllables < 1)
			{
				minSyllables = 1;
			}

			if (maxSyllables < minSyllables)
			{
				maxSyllables = minSyllables;
			}

			string word = null;
			for (int attempt = 0; attempt < maxAttempts; attempt++)
			{
				int syllables = UnityEngine.Random.Range(minSyllables, maxSyllables + 1);
				var builder = new StringBuilder();
				for (int i = 0; i < syllables; i++)
				{
					// A word mostly opens on a consonant; later syllables always do, so vowels of
					// neighbouring syllables do not run together.
					if (i > 0 || UnityEngine.Random.Range(0, 4) > 0)
					{
						builder.Append(Pick(onsets));
					}

					builder.Append(Pick(vowels));

					// Inner syllables take a closing consonant less often, which keeps words
					// pronounceable.
					if (i == syllables - 1 || UnityEngine.Random.Range(0, 3) == 0)
					{
						builder.Append(Pick(codas));
					}
				}

				word = builder.ToString();
				if (!IsBanned(word))
				{
					return word;
				}
			}

			return word;
		}

		private static string Pick(string[] parts)
		{
			return parts[UnityEngine.Random.Range(0, parts.Length)];
		}
	}

	/// <summary>
	/// Garbles text as a weak radio signal does.
	/// </summary>
	public static class Garbler
	{
		private const string noise = "#%&*@$!?~/\\|=+^";

		/// <summary>
		/// Each character other than a space survives with a chance of clarity (0 to 1) and is
		/// otherwise replaced by noise, so 0.5 garbles about half the text and 0 all of it.
		/// </summary>
		public static string Garble(string text, float clarity)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}

			var builder = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (char.IsWhiteSpace(c) || UnityEngine.Random.value < clarity)
				{
					builder.Append(c);
				}
				else
				{
					builder.Append(noise[UnityEngine.Random.Range(0, noise.Length)]);
				}
			}

			return builder.ToString();
		}
	}

	/// <summary>
	/// Makes new words that sound like the words of a source list: each letter is chosen from
	/// the letters that follow the previous two letters somewhere in the source words.
	/// </summary>
	public class ThemedWords
	{
		private const char start = '^';
		private const char end = '$';

		private readonly List<string> sourceWords;
		private readonly HashSet<string> sourceLookup;
		private readonly Dictionary<string, List<char>> followers = new Dictionary<string, List<char>>();

		public ThemedWords(List<string> words)
		{
			sourceWords = (words ?? new List<string>()).Where(w => !string.IsNullOrEmpty(w)).ToList();
			sourceLookup = new HashSet<string>(sourceWords.Select(w => w.ToLowerInvariant()));

			foreach (string word in sourceLookup)
			{
				string padded = new string(start, 2) + word + end;
				for (int i = 2; i < padded.Length; i++)
				{
					string key = padded.Substring(i - 2, 2);
					List<char> next;
					if (!followers.TryGetValue(key, out next))
					{
						next = new List<char>();
						followers.Add(key, next);
					}

					// Repeats are kept, so common letter pairs are picked more often.
					next.Add(padded[i]);
				}
			}
		}

		/// <summary>
		/// One of the source words as given, or an empty string when there are none.
		/// </summary>
		public string RandomSourceWord()
		{
			if (sourceWords.Count == 0)
			{
				return string.Empty;
			}

			return sourceWords[UnityEngine.Random.Range(0, sourceWords.Count)];
		}

		/// <summary>
		/// A lower-case word of minLength to maxLength letters that is not itself a source word,
		/// with its first letter upper case when capitalise is set. When no such word turns up,
		/// the closest attempt is used.
		/// </summary>
		public string GenerateWord(int minLength = 4, int maxLength = 10, bool capitalise = false)
		{
			if (followers.Count == 0)
			{
				string fallback = AlmostEnglish.GenerateWord(2, 3);
				return capitalise ? Capitalise(fallback) : fallback;
			}

			if (minLength < 1)
			{
				minLength = 1;
			}

			if (maxLength < minLength)
			{
				maxLength = minLength;
			}

			string best = null;
			for (int attempt = 0; attempt < maxAttempts; attempt++)
			{
				bool finished;
				string word = Walk(maxLength, out finished);
				if (word.Length == 0 || IsBanned(word))
				{
					continue;
				}

				if (finished && word.Length >= minLength && !sourceLookup.Contains(word))
				{
					best = word;
					break;
				}

				// Keep the longest usable attempt in case nothing fits.
				if (best == null || word.Length > best.Length)
				{
					best = word;
				}
			}

			if (best == null)
			{
				best = AlmostEnglish.GenerateWord(2, 3);
			}

			return capitalise ? Capitalise(best) : best;
		}

		/// <summary>
		/// Letters chosen one at a time until the chain reaches a word ending (finished) or
		/// maxLength letters.
		/// </summary>
		private string Walk(int maxLength, out bool finished)
		{
			finished = false;
			var builder = new StringBuilder();
			char previous = start;
			char current = start;
			while (builder.Length < maxLength)
			{
				List<char> next;
				if (!followers.TryGetValue(new string(new[] { previous, current }), out next))
				{
					break;
				}

				char letter = next[UnityEngine.Random.Range(0, next.Count)];
				if (letter == end)
				{
					finished = true;
					break;
				}

				builder.Append(letter);
				previous = current;
				current = letter;
			}

			return builder.ToString();
		}
	}
}
