/*
 * Marks public instance fields and properties whose values a personality may override.
 * LoadFieldAndPropertyValues walks those members by reflection and builds a registry path for
 * each. It writes back what IPersonalityAIHelper.GetRegistryValue returns, passing the member's
 * current value as the default, so the instance should already hold its defaults when the method
 * is called.
 */
using System.Reflection;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public class InfluencedByPersonalityAttribute : System.Attribute
{
    #region Life cycle
    public InfluencedByPersonalityAttribute()
        : base()
    {
    }
    #endregion

    #region AttributeUsage property
    public static void LoadFieldAndPropertyValues(Empire empire, object instance)
    {
        IPersonalityAIHelper personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();

        System.Type type = instance.GetType();
        // Type-level path from which each member's own path is computed.
        string basePath = PersonalityRegistryPathAttribute.ComputePersonalityPath(type, string.Empty);
        // Static and non-public members are never looked at, even when marked.
        var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
        for (int a = 0; a < fields.Length; ++a)
        {
            if (System.Attribute.IsDefined(fields[a], typeof(InfluencedByPersonalityAttribute)) == false)
            {
                continue;
            }

            string personalityPath = PersonalityRegistryPathAttribute.ComputePersonalityPath(fields[a], basePath);
            string fieldName = fields[a].Name;
            // No separator is inserted, so any slash must come from ComputePersonalityPath: a
            // personality path "AI/Army/" and field "maxRange" give "AI/Army/MaxRange".
            string path = string.Format("{0}{1}{2}", personalityPath, System.Char.ToUpperInvariant(fieldName[0]), fieldName.Substring(1, fieldName.Length - 1));

            object value = fields[a].GetValue(instance);
            value = personalityAIHelper.GetRegistryValue(fields[a].FieldType, empire, path, value);
            fields[a].SetValue(instance, value);
        }

        // Properties go through the same steps; a marked property needs both a getter and a
        // setter.
        var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        for (int a = 0; a < properties.Length; ++a)
        {
            if (System.Attribute.IsDefined(properties[a], typeof(InfluencedByPersonalityAttribute)) == false)
            {
                continue;
            }

            string personalityPath = PersonalityRegistryPathAttribute.ComputePersonalityPath(properties[a], basePath);
            string propertyName = properties[a].Name;
            string path = string.Format("{0}{1}{2}", personalityPath, System.Char.ToUpperInvariant(propertyName[0]), propertyName.Substring(1, propertyName.Length - 1));

            object value = properties[a].GetValue(instance, null);
            value = personalityAIHelper.GetRegistryValue(properties[a].PropertyType, empire, path, value);
            properties[a].SetValue(instance, value, null);
        }
    }
    #endregion
}
