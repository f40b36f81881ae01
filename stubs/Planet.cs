// Stand-in for the game's world map (RimWorld.Planet): not the game.
namespace RimWorld.Planet;

public struct PlanetTile { }
