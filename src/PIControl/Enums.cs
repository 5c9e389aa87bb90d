namespace PIControl
{
    public enum FeedBackControlOptions { Current, Duty, PEC, Unknown }

    /// <summary>
    /// The device's quick start status codes 0 to 3.
    /// </summary>
    public enum QuickStartStates { Idle, Running, Complete, Fault }

    /// <summary>
    /// The device queries that the map's queried values belong to.
    /// </summary>
    public enum CommandQueries { QuickStart, AutoShutDown }
}
