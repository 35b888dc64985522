/*
 * Marks a datatable element as carrying one read-only StaticString category.
 */
using Cyrotor;

public interface IDatatableElementWithCategory
{
	StaticString Category { get; }
}
