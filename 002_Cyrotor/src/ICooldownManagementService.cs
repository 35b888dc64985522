/// <summary>
/// Service that adds, removes and looks up float-duration cooldowns keyed by GameEntityGUID.
/// </summary>
public interface ICooldownManagementService : Cyrotor.Unity.Framework.IService
{
    void AddCooldown(GameEntityGUID gameEntityGUID, float duration);

    void RemoveCooldown(GameEntityGUID gameEntityGUID);

    bool TryGetCooldown(GameEntityGUID gameEntityGUID, out Cooldown cooldown);
}
