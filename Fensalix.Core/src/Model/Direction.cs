/*
 * Enumerates three relative directions: current, next and previous.
 */
namespace Fensalix.Core.Model
{
    public enum Direction
    {
        Current,
        Next,
        Previous
    }
}
