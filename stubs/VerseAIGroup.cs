// Stand-in for RimWorld 1.5 (Verse.AI.Group), not the game: a lord is the list of pawns it owns.
namespace Verse.AI.Group;

public enum PawnLostCondition { Undefined, ChangedFaction }

public class Lord
{
    public List<Pawn> ownedPawns = [];
    public void Notify_PawnLost(Pawn pawn, PawnLostCondition cond) => ownedPawns.Remove(pawn);
}

public static class LordUtility
{
    public static Lord GetLord(this Pawn p) => p.MapHeld?.lords.Find(lord => lord.ownedPawns.Contains(p));
}
