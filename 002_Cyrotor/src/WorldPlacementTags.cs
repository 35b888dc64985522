/*
 * Holds a tag set read from XML text, together with a Match mode, and tests another tag set
 * against them. A null input passes every mode. All needs every stored tag, Any needs at least
 * one, and None rejects any shared tag.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Expression;
using System.Xml.Serialization;

public class WorldPlacementTags
{
	#region Fields

	private Tags tags;

	#endregion

	#region Constructors

	public WorldPlacementTags()
		: base()
	{
		// The default match mode is Any.
		this.Match = WorldPlacementTagsConstraint.Any;
	}

	#endregion
	#region Enumeratioms

	public enum WorldPlacementTagsConstraint
	{
		All,
		Any,
		None
	}

	#endregion

	#region Properties

	[XmlIgnore]
	public bool IsNullOrEmpty
	{
		get
		{
			if (this.tags == null)
			{
				return true;
			}
			return this.tags.IsNullOrEmpty;
		}
	}

	[XmlAttribute("Match")]
	public WorldPlacementTagsConstraint Match { get; set; }

	[XmlIgnore]
	public Tags Tags
	{
		// Created lazily, so the getter never returns null; IsNullOrEmpty reads the field instead
		// and does not create it.
		get
		{
			if (this.tags == null)
			{
				this.tags = new Tags();
			}
			return this.tags;
		}
		set { this.tags = value; }
	}

	[XmlText]
	public string XmlSerializableTags
	{
		get { return this.Tags.ToString(); }
		// Assigning a string here relies on an implicit conversion from string to Tags.
		set { this.Tags = value; }
	}

	#endregion

	#region Methods

	public bool Check(Tags tags)
	{
		if (tags == null)
		{
			return true;
		}

		bool result = false;
		switch (this.Match)
		{
			case WorldPlacementTagsConstraint.All:
				result = tags.Contains(this.Tags);
				break;
			case WorldPlacementTagsConstraint.Any:
				// Example: with stored tags {A, B}, an input {B} passes Any and an input {C} fails
				// it; with no stored tags, Any fails and None passes.
				for (int iTag = 0; iTag < this.Tags.Length; ++iTag)
				{
					if (tags.Contains(this.Tags[iTag]))
					{
						result = true;
						break;
					}
				}
				break;
			case WorldPlacementTagsConstraint.None:
				result = true;
				for (int iTag = 0; iTag < this.Tags.Length; ++iTag)
				{
					if (tags.Contains(this.Tags[iTag]))
					{
						result = false;
						break;
					}
				}
				break;
		}

		return result;
	}

	public static implicit operator Tags(WorldPlacementTags worldPlacementTags)
	{
		return worldPlacementTags.Tags;
	}

	#endregion
}
