// Stand-in for RimWorld 1.5 (Verse.Sound), not the game: plays nothing.
namespace Verse.Sound;

public static class SoundStarter
{
    public static void PlayOneShotOnCamera(this SoundDef soundDef) { }
}
