/// <summary>
/// Enums and one interface for a tweening system: duplicate-property rules, log level, look-at
/// target, loop mode, shake channels, smoothing, spline shape, tween state and which Unity update
/// loop drives a tween.
/// </summary>
public enum GoDuplicatePropertyRuleType
{
    None = 0,
    RemoveRunningProperty = 1,
    DontAddCurrentProperty = 2,
}

public enum GoLogLevel
{
    None = 0,
    Info = 1,
    Warn = 2,
    Error = 3,
}

public enum GoLookAtType
{
    None = 0,
    NextPathNode = 1,
    TargetTransform = 2,
}

public enum GoLoopType
{
    RestartFromBeginning = 0,
    PingPong = 1,
}

/// <summary>
/// Each value is a single bit so they can be combined, e.g. Position | Eulers is 5.
/// </summary>
[System.Flags]
public enum GoShakeType
{
    Position = 1,
    Scale = 2,
    Eulers = 4,
}

public enum GoSmoothingType
{
    Lerp = 0,
    Slerp = 1,
}

public enum GoSplineType
{
    StraightLine = 0,
    QuadraticBezier = 1,
    CubicBezier = 2,
    CatmullRom = 3,
}

public enum GoTweenState
{
    Running = 0,
    Paused = 1,
    Complete = 2,
    Destroyed = 3,
}

public enum GoUpdateType
{
    Update = 0,
    LateUpdate = 1,
    FixedUpdate = 2,
    TimeScaleIndependentUpdate = 3,
}

/// <summary>
/// Implementers expose a name through propertyName.
/// </summary>
public interface IGenericProperty
{
    string propertyName { get; }
}
