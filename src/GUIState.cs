/// <summary>
/// Interface states named Title, Help, Gallery and InGame.
/// </summary>
public enum GUIState {Title,Help,Gallery,InGame}
