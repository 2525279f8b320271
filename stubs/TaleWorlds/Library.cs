// Stand-in for the game's API (TaleWorlds.Library): messages, inquiries and view models. Messages are
// printed; an inquiry stays open until the host answers it or the module hides it.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;

namespace TaleWorlds.Library
{
	public enum InputUsageMask
	{
		All
	}

	public class InformationMessage
	{
		public InformationMessage(string information)
		{
			this.Information = information;
		}

		public string Information { get; }
	}

	public class InquiryData
	{
		public InquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action affirmativeAction, Action negativeAction, string soundEventPath = "", float expireTime = 0f, Action timeoutAction = null)
		{
			this.TitleText = titleText;
			this.Text = text;
			this.IsAffirmativeOptionShown = isAffirmativeOptionShown;
			this.IsNegativeOptionShown = isNegativeOptionShown;
			this.AffirmativeText = affirmativeText;
			this.NegativeText = negativeText;
			this.AffirmativeAction = affirmativeAction;
			this.NegativeAction = negativeAction;
		}

		public string TitleText { get; }
		public string Text { get; }
		public bool IsAffirmativeOptionShown { get; }
		public bool IsNegativeOptionShown { get; }
		public string AffirmativeText { get; }
		public string NegativeText { get; }
		public Action AffirmativeAction { get; }
		public Action NegativeAction { get; }
	}

	public static class InformationManager
	{
		/// <summary>
		/// The inquiry on screen: an InquiryData, a MultiSelectionInquiryData, or null.
		/// </summary>
		public static object OpenInquiry { get; internal set; }

		public static void DisplayMessage(InformationMessage message)
		{
			Console.WriteLine(message.Information);
		}

		public static void ShowInquiry(InquiryData data, bool pauseGameActiveState, bool prioritize = false)
		{
			OpenInquiry = data;
		}

		public static void HideInquiry()
		{
			OpenInquiry = null;
		}

		/// <summary>
		/// The player answers the open inquiry: it closes, then the chosen side's action runs (a
		/// multi-selection's with the chosen elements).
		/// </summary>
		public static void Answer(bool affirmative, List<InquiryElement> chosen = null)
		{
			object inquiry = OpenInquiry;
			OpenInquiry = null;
			if (inquiry is InquiryData data)
			{
				(affirmative ? data.AffirmativeAction : data.NegativeAction)?.Invoke();
			}
			else if (inquiry is MultiSelectionInquiryData selection)
			{
				(affirmative ? selection.AffirmativeAction : selection.NegativeAction)?.Invoke(chosen ?? new List<InquiryElement>());
			}
		}
	}

	public abstract class ViewModel
	{
		public virtual void RefreshValues()
		{
		}
	}
}
