namespace Dratavo.DorriRo.Framework.Core
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using log4net;

	/// <summary>
	/// Generates a short name given an excluded list
	/// </summary>
	public static class ShortNameGenerator
	{
		/// <summary>
		/// The maximum shortname length
		/// </summary>
		public const int MaxShortNameLength = 4;

		/// <summary>
		/// The log
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(ShortNameGenerator));

		/// <summary>
		/// Generates shortname for containment security manager when the short value doesn't match any other
		/// </summary>
		/// <exception cref="Dratavo.DorriRo.Framework.Core.InvalidInputException">name</exception>
		/// <exception cref="System.ArgumentNullException">excludedNames</exception>
		/// <param name="name">The containment security manager name.</param>
		/// <param name="excludedNames">The excluded names.</param>
		/// <return>The new short name</return>
		/// <remarks>
		/// Create an upper case code of up to 4 characters by the following rules -
		/// <list type="number">
		/// <item>
		/// <description>If there are multiple words combine the first letters of the first word with the first letters of the second word</description>
		/// </item>
		/// <item>
		/// <description>For a single word take its first two to four letters</description>
		/// </item>
		/// <item>
		/// <description>For one word, single character take the letter</description>
		/// </item>
		/// </list>
		/// The first combination that is not excluded is used.
		/// If the result is still excluded then we shave off letters from the end and append a number, keeping the code within 4 characters, until a free code is found.
		/// </remarks>
		public static string Generate(string name, IReadOnlyCollection<string> excludedNames)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				// The message is only the parameter name "name".
				throw new InvalidInputException(nameof(name));
			}

			if (excludedNames == null)
			{
				throw new ArgumentNullException(nameof(excludedNames));
			}

			// The whole excluded list is joined into the message, so large lists make long debug
			// lines.
			Log.DebugFormat("Generated name {0} exclude: {1}", name, string.Join(",", excludedNames));

			// common vars
			var maxShortNameLen = MaxShortNameLength;
			// Trimmed, so leading or trailing spaces do not create empty words.
			var genValue = name.Trim();

			// split on space -> assumes Camel Case
			var words = genValue.Split(' ');

			if (words.Length > 1)
			{
				// For several words, at most the first two are used; prefixes grow from the first
				// word with the rest taken from the second, e.g. "Data Store" tries DS, DST, DSTO,
				// then DA, DAS, ... until one is free.
				for (var letter = 1; letter <= Math.Min(words[0].Length, maxShortNameLen); letter++)
				{
					genValue = words[0].Substring(0, letter).ToUpperInvariant();
					// When letter reaches the maximum, this inner loop does not run and the
					// candidate is the first word's prefix alone.
					for (var wordLetter = 1; wordLetter <= Math.Min(words[1].Length, maxShortNameLen - letter); wordLetter++)
					{
						genValue = words[0].Substring(0, letter).ToUpperInvariant() + words[1].Substring(0, wordLetter).ToUpperInvariant();
						if (!excludedNames.Contains(genValue, StringComparer.OrdinalIgnoreCase))
						{
							break;
						}
					}

					// Stops the outer loop once the candidate in genValue is free.
					if (!excludedNames.Contains(genValue, StringComparer.OrdinalIgnoreCase))
					{
						break;
					}
				}
			}
			else if (words[0].Length > 1)
			{
				// Single words start from two letters, e.g. "Sales" tries SA, SAL, SALE.
				for (var letter = 2; letter <= Math.Min(words[0].Length, maxShortNameLen); letter++)
				{
					genValue = words[0].Substring(0, letter).ToUpperInvariant();
					if (!excludedNames.Contains(genValue, StringComparer.OrdinalIgnoreCase))
					{
						break;
					}
				}
			}
			else if (words[0].Length == 1)
			{
				// A one-letter name gets just that letter upper-cased, with no other tries before
				// the collision step.
				genValue = words[0][0].ToString().ToUpperInvariant();
			}

			// check for collisions
			if (excludedNames.Contains(genValue, StringComparer.OrdinalIgnoreCase))
			{
				// take off one character from end
				for (var letter = Math.Min(genValue.Length, maxShortNameLen); letter > 0; letter--)
				{
					// store off the result
					var nameBase = genValue.Substring(0, letter);
					// The base is already upper case from earlier steps, or is the trimmed name
					// when no branch above ran.
					genValue = nameBase;
                    // The suffix can have at most as many digits as there are free places, e.g. a
                    // base of 3 letters tries 1 to 9 and a base of 2 tries 1 to 99.
                    var maxIter = Math.Pow(10, maxShortNameLen - letter);
				    // When letter equals the maximum no suffix is tried, so the first pass only
				    // checks the base itself again.
				    for (var iter = 1; iter < maxIter; iter++)
				    {
				        genValue = string.Format(CultureInfo.InvariantCulture, "{0}{1}", nameBase, iter);
				        if (!excludedNames.Contains(genValue, StringComparer.OrdinalIgnoreCase))
				        {
				            break;
				        }
			        }

				    // If every length is used up the final candidate is returned even if it is
				    // still excluded.
				    if (!excludedNames.Contains(genValue, StringComparer.OrdinalIgnoreCase))
					{
						break;
					}
				}
			}

			Log.DebugFormat("Generated short name {0} for name: {1}", genValue, name);
			// No length check follows, so a name of one word with spaces around it or a base that
			// never collided can leave a value longer than four characters.
			return genValue;
		}
	}
}
