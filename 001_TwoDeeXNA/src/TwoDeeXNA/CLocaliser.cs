/*
 * Loads a per-language string table through the XNA content pipeline and serves lookups by id from
 * static state. LoadLocalisation tries the requested language first, then DefaultLang, and records
 * which language and index are active. SwitchLocalisation moves to the next entry in the fixed
 * language list. GetString returns a placeholder when no table is loaded or the id has no usable
 * value.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;

namespace TwoDeeXNA
{
	public class CLocaliser
	{
		public static ContentManager s_Content = null;

		public static string CurrentLang
		{
			get { return s_currentLang; }
		}

		public static void SwitchLocalisation()
		{
			// Stepping past the last of the eight languages wraps back to index 0, so index 7
			// becomes 0.
			int index = s_CurrentLangIndex + 1;
			if (index >= s_AvailableLanguages.Length)
			{
				index = 0;
			}

			LoadLocalisation(s_Content, s_AvailableLanguages[index]);
		}

		private static int FindLanguageIndex(string name)
		{
			for (int lang = 0; lang < s_AvailableLanguages.Length; lang++)
			{
				if (string.Compare(s_AvailableLanguages[lang], name) == 0)
				{
					return lang;
				}
			}

			return 0; // Default to en-US
		}

		public static void LoadLocalisation(ContentManager content, string name)
		{
			// Only the first content manager is kept, so later SwitchLocalisation calls reuse it.
			if (s_Content == null)
			{
				s_Content = content;
			}

			// Attempt to load the specified strings first
			LocalisationData data = null;
			try
			{
				data = content.Load<LocalisationData>("Localisations\\strings_" + name);
				s_currentLang = name;
				s_CurrentLangIndex = FindLanguageIndex(name);
			}
			catch (Exception)
			{
				// Do nothing
			}

			// Attempt to load the default strings
			if (data == null)
			{
				try
				{
					data = content.Load<LocalisationData>("Localisations\\strings_" + DefaultLang);
					s_currentLang = DefaultLang;
					s_CurrentLangIndex = 0;
				}
				catch (Exception)
				{
					// Do nothing
				}
			}

			// Set current localisation strings
			strings = data.Strings;
		}

		public static string GetString(string id)
		{
			string s = "";
			if (strings != null)
			{
				strings.TryGetValue(id, out s);
			}

			// A value that is empty, or that equals its own id, counts as untranslated and is
			// shown as MISSING.
			if (string.IsNullOrEmpty(s) || (s.CompareTo(id) == 0))
			{
				return "MISSING";
			}

			return s;
		}

		public static Dictionary<string, string> strings = null;
		public static string DefaultLang = "en-US";

		// List of languages
		private static string[] s_AvailableLanguages = { "en-US", "en-GB", "fr-FR", "it-IT", "de-DE", "es-ES", "pt-BR", "ru-RU" };

		// Current language index
		private static int s_CurrentLangIndex = 0;

		private static string s_currentLang;
	}

	public class LocalisationData
	{
		public Dictionary<string, string> Strings;
	}
}
