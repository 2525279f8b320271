// Stand-in for the game's API (TaleWorlds.Core): games, troop occupations and multi-selection inquiries.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.Core
{
	public interface IGameStarter
	{
	}

	public class Game
	{
		public Game(object gameType)
		{
			this.GameType = gameType;
		}

		public object GameType { get; }
	}

	public enum Occupation
	{
		Soldier
	}

	public class InquiryElement
	{
		public InquiryElement(object identifier, string title, object imageIdentifier)
		{
			this.Identifier = identifier;
			this.Title = title;
		}

		public object Identifier { get; }
		public string Title { get; }
	}

	public class MultiSelectionInquiryData
	{
		/// <summary>
		/// isExitShown and maxSelectableOptionCount are dropped in this stub, so nothing limits how
		/// many elements an answer passes. The game's data keeps both.
		/// </summary>
		public MultiSelectionInquiryData(string titleText, string descriptionText, List<InquiryElement> inquiryElements, bool isExitShown, int maxSelectableOptionCount, string affirmativeText, string negativeText, Action<List<InquiryElement>> affirmativeAction, Action<List<InquiryElement>> negativeAction)
		{
			this.TitleText = titleText;
			this.DescriptionText = descriptionText;
			this.InquiryElements = inquiryElements;
			this.AffirmativeText = affirmativeText;
			this.NegativeText = negativeText;
			this.AffirmativeAction = affirmativeAction;
			this.NegativeAction = negativeAction;
		}

		public string TitleText { get; }
		public string DescriptionText { get; }
		public List<InquiryElement> InquiryElements { get; }
		public string AffirmativeText { get; }
		public string NegativeText { get; }
		public Action<List<InquiryElement>> AffirmativeAction { get; }
		public Action<List<InquiryElement>> NegativeAction { get; }
	}

	public static class MBInformationManager
	{
		public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data)
		{
			InformationManager.OpenInquiry = data;
		}
	}
}
