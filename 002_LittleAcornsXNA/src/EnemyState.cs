/*
 * Enemy liveness is Active or Dying; the raccoon stops acting once Dying.
 */
namespace LittleAcornsXNA
{
    public enum EnemyState
    {
        Active,
        Dying
    }
}
