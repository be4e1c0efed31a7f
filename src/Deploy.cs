/// <summary>
/// Four named values: Nothing, Components, Colors and Menu.
/// </summary>
public enum Deploy {Nothing, Components, Colors, Menu}
