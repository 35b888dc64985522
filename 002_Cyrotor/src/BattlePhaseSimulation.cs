/*
 * Holds a phase's round count and two string lists, which XML stores as single separator-joined
 * elements. The setters split on ';' or ',' and drop empty pieces. The getters join back with ';'
 * only, so "a;;b,c" loads as [a, b, c] and saves as "a;b;c".
 */
using System;
using System.Text;
using System.Xml.Serialization;

public class BattlePhaseSimulation
{
    public BattlePhaseSimulation()
    {
    }

    #region Fields

    /// <summary>
    /// Index 0 is the separator the getters write, so a list always saves with ';' whichever
    /// separator it was loaded with.
    /// </summary>
    private static char[] elementSeparators = new char[] { ';', ',' };

    #endregion Fields

    #region Properties

    [XmlIgnore]
    public string[] Filters { get; private set; }

    [XmlIgnore]
    public string[] Modifiers { get; private set; }

    [XmlElement("NumberOfRounds")]
    public int NumberOfRounds { get; set; }

    [XmlElement("Filters")]
    public string XmlSerializableFilters
    {
        get
        {
            // An unset list serializes as an empty element.
            if (Filters == null)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < Filters.Length; i++)
            {
                builder.Append(Filters[i]);
                if (i < Filters.Length - 1)
                {
                    builder.Append(elementSeparators[0]);
                }
            }
            return builder.ToString();
        }
        set
        {
            // RemoveEmptyEntries drops gaps, so an empty string yields an empty array rather than
            // one empty entry.
            this.Filters = value.Split(elementSeparators, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    [XmlElement("Modifiers")]
    public string XmlSerializableModifiers
    {
        get
        {
            if (Modifiers == null)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < Modifiers.Length; i++)
            {
                builder.Append(Modifiers[i]);
                if (i < Modifiers.Length - 1)
                {
                    builder.Append(elementSeparators[0]);
                }
            }
            return builder.ToString();
        }
        set
        {
            // Parsed the same way as Filters, so "x,,y" gives [x, y].
            this.Modifiers = value.Split(elementSeparators, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    #endregion Properties
}
