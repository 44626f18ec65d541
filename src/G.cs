/// <summary>
/// Global access to the scene's Main and the pause flag.
/// </summary>
public static class G
{
    public static Main main;
    public static bool isGamePaused;
}
