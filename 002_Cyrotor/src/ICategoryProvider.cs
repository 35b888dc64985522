/*
 * Exposes a category and a subcategory, both as StaticString values.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface ICategoryProvider
{
    StaticString Category { get; }

    StaticString SubCategory { get; }
}
