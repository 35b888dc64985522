using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of research: the state of each technology for the empire (researched, being
/// researched...), the research queue and the queue of technologies unlocked with orbs, and the
/// technology era the empire has reached.
/// </summary>
public partial class DepartmentOfScience : Agency, IXmlSerializable
{
	public DepartmentOfScience(global::Empire empire) : base(empire)
	{
	}

	public delegate void ConstructibleElementEventHandler(object sender, ConstructibleElementEventArgs e);

	/// <summary>
	/// What the department researches: the technologies and the technology eras.
	/// </summary>
	public abstract class ConstructibleElement : DepartmentOfIndustry.ConstructibleElement
	{
		/// <summary>
		/// The state of a technology for one empire.
		/// </summary>
		public enum State
		{
			NotAvailable,
			Available,
			InProgress,
			Researched
		}

		/// <summary>
		/// Flags of a technology: an OrbUnlock is unlocked with orbs, not researched.
		/// </summary>
		[Flags]
		public enum TechnologyFlag
		{
			None = 0,
			OrbUnlock = 1
		}

		[XmlAttribute("TechnologyFlags")]
		public DepartmentOfScience.ConstructibleElement.TechnologyFlag TechnologyFlags { get; set; }
	}
}
