// Stand-in for the game's world map (RimWorld.Planet): not the game. Only the type that a pawn request names.
namespace RimWorld.Planet;

public struct PlanetTile { }
