namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Globalization;
	using System.Xml.Serialization;

	/// <summary>
	/// A version number (major.minor.revision) with the accessibility of the build it belongs to. In XML
	/// its parts are attributes: &lt;Version Major="1" Minor="0" Revision="2"/&gt;.
	/// </summary>
	public class Version
	{
		public Version()
		{
			this.Accessibility = Accessibility.Public;
		}

		public Version(int major, int minor, int revision, Accessibility accessibility = Accessibility.Public)
		{
			this.Major = major;
			this.Minor = minor;
			this.Revision = revision;
			this.Accessibility = accessibility;
		}

		[XmlAttribute]
		public int Major { get; set; }

		[XmlAttribute]
		public int Minor { get; set; }

		[XmlAttribute]
		public int Revision { get; set; }

		[XmlAttribute]
		public Accessibility Accessibility { get; set; }

		/// <summary>
		/// Reads "major.minor.revision" (missing parts are 0).
		/// </summary>
		public static Version Parse(string text, Accessibility accessibility = Accessibility.Public)
		{
			Version version = new Version();
			version.Accessibility = accessibility;
			if (string.IsNullOrEmpty(text))
			{
				return version;
			}

			string[] parts = text.Trim().Split('.');
			int[] numbers = new int[3];
			for (int index = 0; index < parts.Length && index < numbers.Length; index++)
			{
				numbers[index] = int.Parse(parts[index], NumberStyles.Integer, CultureInfo.InvariantCulture);
			}

			version.Major = numbers[0];
			version.Minor = numbers[1];
			version.Revision = numbers[2];
			return version;
		}

		public override string ToString()
		{
			return this.ToString("{0}.{1}.{2}");
		}

		/// <summary>
		/// Formats the version with {0} major, {1} minor and {2} revision, e.g. "V{0}.{1}.{2}".
		/// </summary>
		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, format, this.Major, this.Minor, this.Revision);
		}
	}
}
