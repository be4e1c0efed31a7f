/// <summary>
/// Two block tools, one for placing blocks and one for painting them.
/// </summary>
public enum Tool {PlaceBlock, PaintBlock}
