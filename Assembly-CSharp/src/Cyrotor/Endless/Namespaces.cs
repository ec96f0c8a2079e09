// The battle types of these namespaces are named unqualified by the game's global classes
// (Contender, BattleController, WorldBattleDirector...): they are imported once for the whole assembly.
global using Cyrotor.Endless.Battle;
global using Cyrotor.Endless.Gameplay.Battle;
