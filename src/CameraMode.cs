/// <summary>
/// Lists the two camera modes, Orbital and Quake.
/// </summary>
public enum CameraMode {Orbital, Quake}
