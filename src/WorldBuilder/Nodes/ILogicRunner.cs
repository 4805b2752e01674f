namespace WorldBuilder.Nodes
{
    /// <summary>Runs the location's logic (LogicRunner).</summary>
    public interface ILogicRunner
    {
        /// <summary>
        /// Only a getter is exposed, so callers can query the state but not set it.
        /// </summary>
        bool IsRunning { get; }
    }
}
