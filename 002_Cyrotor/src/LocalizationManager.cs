/*
 * Gives the library's localization manager a global-namespace name without adding any members.
 */
using Cyrotor.Unity.Localization;

public class LocalizationManager : Cyrotor.Unity.Localization.LocalizationManager
{
}
