/// <summary>
/// Names sides, building kinds and player actions; Affil and BuildType default to None.
/// </summary>
public enum Affil { None, Player, Enemy }

public enum BuildType { None, Tower, Farm, Base, Temple }

public enum ActionType { Invasion, Attack, BuildTower, BuildTemple }
