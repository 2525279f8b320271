// Stand-in for the game's API (TaleWorlds.Localization): text with an optional leading {=id} and
// {name} variables.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TaleWorlds.Localization
{
	public class TextObject
	{
		private readonly string value;
		private readonly Dictionary<string, string> variables = new Dictionary<string, string>();

		public TextObject(string value)
		{
			this.value = value;
		}

		public void SetTextVariable(string name, string text)
		{
			this.variables[name] = text;
		}

		public void SetTextVariable(string name, TextObject text)
		{
			this.SetTextVariable(name, text.ToString());
		}

		public bool Contains(string text)
		{
			return this.value.Contains(text);
		}

		public override string ToString()
		{
			// Strips the {=id} prefix without translating; the game looks up a translation by that
			// id.
			return Regex.Replace(Regex.Replace(this.value, @"^\{=[^}]*\}", ""), @"\{(\w+)\}", match => this.variables.TryGetValue(match.Groups[1].Value, out string text) ? text : match.Value);
		}
	}
}
