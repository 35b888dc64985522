namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// A console command: the word that calls it and a line of help.
	/// </summary>
	public class Command
	{
		public Command(string name, string description)
		{
			this.Name = name;
			this.Description = description;
		}

		public string Name { get; private set; }

		public string Description { get; private set; }

		public override string ToString()
		{
			return this.Name;
		}
	}
}
