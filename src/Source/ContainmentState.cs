/*
 * Phases a container reports, which choose between capture and release jobs.
 */
namespace HumanoidContainment
{
    public enum ContainmentState
    {
        Empty,
        Capturing,
        Occupied,
        Releasing
    }
}
