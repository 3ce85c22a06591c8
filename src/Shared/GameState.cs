namespace Miveno.Scripts.Shared
{
    public enum GameState
    {
        Normal
    }
}
