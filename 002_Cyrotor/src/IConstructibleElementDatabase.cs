/*
 * Finds a ConstructibleElement by name and lists the available elements for given StaticString
 * categories. The listing comes in array, ref list, jagged out array and enumerable forms.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Database;

public interface IConstructibleElementDatabase
{
	DepartmentOfIndustry.ConstructibleElement[] GetAvailableConstructibleElements(params StaticString[] categories);
	/// <summary>
	/// The list is passed by ref, so an implementation may replace the caller's list instance
	/// instead of only filling it.
	/// </summary>
	void FillAvailableConstructibleElements(ref List<DepartmentOfIndustry.ConstructibleElement> list, params StaticString[] categories);
	void GetAvailableConstructibleElements(StaticString[] categories, out DepartmentOfIndustry.ConstructibleElement[][] collections);
	IEnumerable<DepartmentOfIndustry.ConstructibleElement> GetAvailableConstructibleElementsAsEnumerable(params StaticString[] categories);
	bool TryGetValue(StaticString constructibleElementName, out DepartmentOfIndustry.ConstructibleElement constructibleElement);
}
