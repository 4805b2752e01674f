namespace WorldBuilder.Core.Commands
{
    /// <summary>Binds keyboard shortcuts to commands (CommandMapper).</summary>
    public interface ICommandMapper
    {
    }
}
