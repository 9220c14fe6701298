
/// <summary>
/// The faction edit screen: the faction's logo tiles (FactionLogoTileData) belong to it.
/// </summary>
public class FactionEditController : UIScreen
{
    public override void Setup()
    {
    }
}
