namespace Cyrotor.Extensions
{
	using System;

	/// <summary>
	/// Extensions of every object.
	/// </summary>
	public static class ObjectExtension
	{
		/// <summary>
		/// Marks a struct whose fields a dump of its owner writes one by one.
		/// </summary>
		[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
		public sealed class DumpableStructAttribute : Attribute
		{
		}
	}
}
