/*
 * A faction trait whose Category always reports the FactionAffinityMapping name.
 */
#region

using Cyrotor.Unity.Xml;

#endregion

public class FactionAffinityMapping : FactionTrait
{
    public override Cyrotor.StaticString Category
    {
        get { return (Cyrotor.StaticString) "FactionAffinityMapping"; }
    }
}
