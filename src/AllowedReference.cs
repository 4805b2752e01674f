// A reference the runtime compiler may link against: an assembly name or a DLL file path
public class AllowedReference
{
    public string ReferenceName;
    public bool IsFile;

    /// <summary>
    /// IsFile defaults to false, marking ReferenceName as an assembly name.
    /// </summary>
    public AllowedReference(string referenceName, bool isFile = false)
    {
        ReferenceName = referenceName;
        IsFile = isFile;
    }
}
