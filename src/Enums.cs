/// <summary>
/// Declares four enums naming check kinds and HUD, scene and shell states.
/// </summary>
public enum CheckType { Spawn, MovePlayer, MoveEnemy }
public enum HUDState { Loading, Ready }
public enum SceneState { None, Disabled, Loading, Playing, Death, GameOver }
public enum ShellState { None, Disabled, Intro, Title, About, GameOver }
