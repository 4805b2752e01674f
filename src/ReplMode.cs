// What CSharpRepl does with the next line: run it, or keep it for a multi-line block (".multi-line" switches)
public enum ReplMode
{
    /// <summary>
    /// The entered line runs immediately.
    /// </summary>
    Execute,
    /// <summary>
    /// Lines are kept, not run, while this mode holds.
    /// </summary>
    CaptureMultiLines
}
