/*
 * Priority levels from None (0) to Low (3); LoggerImpl.Log accepts but ignores them.
 */
namespace TorroVik
{
    public enum Priority
    {
        None = 0,
        High = 1,
        Medium = 2,
        Low = 3
    }

}
