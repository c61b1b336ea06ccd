/*
 * Four movement states; declaration order gives them the values 0 to 3.
 */
namespace Dalvodor.Siege.Game
{
    public enum MovementState
    {
        Idle,
        FollowingAttackOrders,
        ForcedMovement,
        Immobilized
    }
}
