namespace LittleAcornsXNA {
/// <summary>
/// Update priorities returned by CEntity.GetUpdatePriority. The manager keeps higher values ahead
/// in its update list (the default is 100, moving platforms 1000), so visual effects update last.
/// </summary>
public class EEntityUpdatePriority {
    public const int VisualEffect = 0;
}
}
