/*
 * Properties that make the game attach CompContainableHumanoid to things that declare them.
 */
using Verse;

namespace HumanoidContainment
{
    public class CompProperties_ContainableHumanoid : CompProperties
    {
        public CompProperties_ContainableHumanoid()
        {
            compClass = typeof(CompContainableHumanoid);
        }
    }
}
