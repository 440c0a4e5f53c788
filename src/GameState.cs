/// <summary>
/// Steps of NextState: intro runs once, and the remaining states repeat as a loop.
/// </summary>
public enum GameState {intro, customerSpawns, objectAppears, wrapping, wrappingFinished, objectsDisappear, customerDisappeared};
