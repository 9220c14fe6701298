/// <summary>
/// A game notice shown to the player (implemented by GameNoticeNode): it knows whether it is
/// active, shows itself and grants its reward.
/// </summary>
public interface IGameNotice
{
    bool IsActive();
    void PopulateAndStart();
    void GiveReward();
}
