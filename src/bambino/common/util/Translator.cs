using System;
using System.Collections.Generic;
using System.IO;

namespace bambino.common.util
{
	/// <summary>
	/// The texts shown to the driver, read from the texts file shipped in the library
	/// (one "key=text" a line).
	/// </summary>
	public sealed class Translator
	{
		public const int BuildText_RoadChangeNow = 530;

		private static readonly Dictionary<int, string> s_texts = loadTexts();

		private static Dictionary<int, string> loadTexts()
		{
			Dictionary<int, string> texts = new Dictionary<int, string>();
			using (Stream stream = typeof(Translator).Assembly.GetManifestResourceStream("bambino.common.util.texts.txt"))
			using (StreamReader reader = new StreamReader(stream))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int separator = line.IndexOf('=');
					if (separator > 0 && !line.StartsWith("#"))
					{
						texts[int.Parse(line.Substring(0, separator))] = line.Substring(separator + 1);
					}
				}
			}
			return texts;
		}

		/// <returns>the text of the key, "" where there is none</returns>
		public static string getText(int key)
		{
			string text;
			return s_texts.TryGetValue(key, out text) ? text : "";
		}

		public static string getText(int key, string placeholder, string value)
		{
			return replaceText(getText(key), placeholder, value);
		}

		/// <summary>Replaces every placeholder in the text by the value; a null value reads as empty.</summary>
		public static string replaceText(string text, string placeholder, string value)
		{
			return text.Replace(placeholder, value == null ? "" : value);
		}
	}
}
