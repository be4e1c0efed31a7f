/// <summary>
/// Block kinds: Base and DemiCube form aggregates, while Wheel and Reactor stand alone.
/// </summary>
public enum BlockType {Base, DemiCube, Wheel, Reactor}
