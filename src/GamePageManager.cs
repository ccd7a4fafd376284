/// <summary>
/// Base of the menu scene controllers (Home, Choose); everything comes from BasePageManager.
/// </summary>
public class GamePageManager : BasePageManager
{
}
