/// <summary>
/// Built-in example toys, which LoadPrefab maps to resource names.
/// </summary>
public enum ToyPrefab {Truck,Mill,Shuttle,Devil,Copter}
