/*
 * Gives the library's resource manager a global-namespace name without adding any members.
 */
using Cyrotor.Unity.Resources;

public class ResourceManager : Cyrotor.Unity.Resources.ResourceManager
{
}
