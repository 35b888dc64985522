/*
 * Turns one simulation effect's parts (value, operator, symbol and the per, on, from, by, in,
 * condition and turn-duration clauses) into a single display line, and tells whether two effects
 * may be merged. ToString takes one of three paths: the Override text with an optional "on"
 * clause, a Format template with $(Input) and $(On) filled in, or a sentence built clause by
 * clause. Connecting words come from AgeLocalizer and are cached in static fields, and the builder
 * is one static StringBuilder shared by all instances.
 */
namespace Cyrotor.Unity.Gui.SimulationEffect
{
	using Cyrotor.Unity.Localization;
	using System;
	using System.Text;

	public class EffectDescription
	{
		/// <summary>
		/// Created on the first ToString call and emptied at the start of every call, so text built
		/// for one instance is gone once another call runs.
		/// </summary>
		private static StringBuilder stringBuilder;

		/// <summary>
		/// An empty value means the word has not been localized yet, which the static constructor
		/// sets up; these six are fetched once, when first needed.
		/// </summary>
		private static string localizedIn;
		private static string localizedBy;
		private static string localizedFrom;
		private static string localizedOn;
		private static string localizedPer;
		private static string localizedCondition;
		/// <summary>
		/// Unlike the other words, this one is fetched again at every use in BuildToString.
		/// </summary>
		private static string localizedTurnSingle;

		static EffectDescription()
		{
			localizedIn = string.Empty;
			localizedBy = string.Empty;
			localizedFrom = string.Empty;
			localizedOn = string.Empty;
			localizedPer = string.Empty;
			localizedCondition = string.Empty;
			localizedTurnSingle = string.Empty;
		}

		/// <summary>
		/// Other string properties stay null here, which the optional clauses treat like empty.
		/// </summary>
		public EffectDescription()
		{
			this.ValueFloat = 0f;
			this.Title = string.Empty;
		}

		/// <summary>
		/// Only Override is set, so ToString takes the override path, and ValueFloat keeps its
		/// default of zero.
		/// </summary>
		public EffectDescription(string toStringOverride)
		{
			this.Override = toStringOverride;
		}

		public string Condition { get; set; }

		public string By { get; set; }

		public bool ForceOperation { get; set; }

		public string Format { get; set; }

		public string From { get; set; }

		public string Operator { get; set; }

		public string Override { get; set; }

		public string Per { get; set; }

		public string Symbol { get; set; }

		public string On { get; set; }

		public string In { get; set; }

		public string TurnDuration { get; set; }

		public string Title { get; set; }

		public string Value { get; set; }

		public float ValueFloat { get; set; }

		public string ValueFormat { get; set; }

		/// <summary>
		/// Holds only for two "+" effects with nonzero ValueFloat, no Override and the same symbol,
		/// qualifiers, duration and ValueFormat; Value and Format are not compared. Two "+2 Food
		/// per Farm" effects match; a zero value or a "-" operator on either side rules it out. A
		/// null other throws.
		/// </summary>
		public bool CanBeOptimizedWith(EffectDescription other)
		{
			return this.Symbol == other.Symbol &&
				   this.ValueFloat != 0f && other.ValueFloat != 0f &&
				   this.By == other.By &&
				   this.Condition == other.Condition &&
				   this.From == other.From &&
				   this.Per == other.Per &&
				   this.On == other.On &&
				   this.In == other.In &&
				   this.TurnDuration == other.TurnDuration &&
				   this.ValueFormat == other.ValueFormat &&
				   string.IsNullOrEmpty(this.Override) &&
				   string.IsNullOrEmpty(other.Override) &&
				   this.Operator == "+" &&
				   other.Operator == "+";
		}

		public override string ToString()
		{
			if (stringBuilder == null)
				stringBuilder = new StringBuilder();

			// Setting Length to 0 clears the text of the last call but keeps the buffer's
			// capacity.
			stringBuilder.Length = 0;

			// Override wins over Format, and Format wins over the built sentence.
			if (!string.IsNullOrEmpty(this.Override))
				this.BuildOverride(stringBuilder);

			else if (!string.IsNullOrEmpty(this.Format))
			{
				// Returns without touching the builder. With Format "$(Input) on $(On)", Value "5"
				// and On "Farm", the result is "5 on Farm"; a null Value or On removes its
				// placeholder.
				string displayString = this.Format.Replace("$(Input)", this.Value);

				displayString = displayString.Replace("$(On)", this.On);

				return displayString;
			}
			else
				this.BuildToString(stringBuilder);

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Only the On clause is added; Per, From, By, In, Condition and TurnDuration are ignored
		/// on this path.
		/// </summary>
		protected virtual void BuildOverride(StringBuilder stringBuilder)
		{
			// Example: "+25.23% Food on Infrastructure"

			// "+25.23% Food"
			stringBuilder.Append(this.Override);

			// " on Infrastructure"
			if (!string.IsNullOrEmpty(this.On))
			{
				stringBuilder.Append(' ');

				if (string.IsNullOrEmpty(localizedOn))
					localizedOn = AgeLocalizer.Instance.LocalizeString("%On");

				stringBuilder.Append(localizedOn);      // (on)
				stringBuilder.Append(' ');
				stringBuilder.Append(this.On);          // (Infrastructure)
			}
		}

		/// <summary>
		/// Clauses always follow the same order, and each one is added only when its text is
		/// non-empty.
		/// </summary>
		protected virtual void BuildToString(StringBuilder stringBuilder)
		{
			// Example: "+1.20 Science per SpaceResearchFactory on BodAbdBagga from Trade Value (2)"

			// "+1.20"
			if (this.ValueFloat >= 0f)
				stringBuilder.Append(this.Operator);

			// "+1.20"
			stringBuilder.Append(this.Value);

			// " Science"
			stringBuilder.Append(' ');
			stringBuilder.Append(this.Symbol);

			// " per SpaceResearchFactory"
			if (!string.IsNullOrEmpty(this.Per))
			{
				stringBuilder.Append(' ');

				if (string.IsNullOrEmpty(localizedPer))
					localizedPer = AgeLocalizer.Instance.LocalizeString("%Per");

				stringBuilder.Append(localizedPer);   // (per)

				stringBuilder.Append(' ');
				stringBuilder.Append(this.Per);       // (SpaceResearchFactory)
			}

			// " on BodAbdBagga"
			if (!string.IsNullOrEmpty(this.On))
			{
				stringBuilder.Append(' ');

				if (string.IsNullOrEmpty(localizedOn))
					localizedOn = AgeLocalizer.Instance.LocalizeString("%On");

				stringBuilder.Append(localizedOn);      // (on)

				stringBuilder.Append(' ');
				stringBuilder.Append(this.On);          // (BodAbdBagga)
			}

			// " from Trade Value (2)"
			if (!string.IsNullOrEmpty(this.From))
			{
				stringBuilder.Append(' ');

				if (string.IsNullOrEmpty(localizedFrom))
					localizedFrom = AgeLocalizer.Instance.LocalizeString("%From");

				stringBuilder.Append(localizedFrom);    // (from)

				stringBuilder.Append(' ');
				stringBuilder.Append(this.From);        // (Trade Value (2))
			}

			// " by Species"
			if (!string.IsNullOrEmpty(this.By))
			{
				stringBuilder.Append(' ');

				if (string.IsNullOrEmpty(localizedBy))
					localizedBy = AgeLocalizer.Instance.LocalizeString("%By");

				stringBuilder.Append(localizedBy);      // (by)

				stringBuilder.Append(' ');
				stringBuilder.Append(this.By);          // (Species)
			}

			// " in Empire"
			if (!string.IsNullOrEmpty(this.In))
			{
				stringBuilder.Append(' ');

				if (string.IsNullOrEmpty(localizedIn))
					localizedIn = AgeLocalizer.Instance.LocalizeString("%In");

				stringBuilder.Append(localizedIn);      // (in)

				stringBuilder.Append(' ');
				stringBuilder.Append(this.In);          // (Empire)
			}

			// " if %WarState=MutualDefensePact"
			if (!string.IsNullOrEmpty(this.Condition))
			{
				stringBuilder.Append(' ');

				if (string.IsNullOrEmpty(localizedCondition))
					localizedCondition = AgeLocalizer.Instance.LocalizeString("%Condition");

				stringBuilder.Append(localizedCondition);   // (if)

				stringBuilder.Append(' ');
				stringBuilder.Append(this.Condition);       // (%WarState = MutualDefensePact)
			}

			// " (3)"
			if (!string.IsNullOrEmpty(this.TurnDuration))
			{
				// TurnDuration "3" adds " (3", then the turn symbol, then ")".
				stringBuilder.Append(" (");
				stringBuilder.Append(this.TurnDuration);

				localizedTurnSingle = AgeLocalizer.Instance.LocalizeString("%TurnSymbol");

				stringBuilder.Append(localizedTurnSingle);
				stringBuilder.Append(")");
			}
		}
	}
}
