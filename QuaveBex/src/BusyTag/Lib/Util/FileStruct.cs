/*
 * Holds a name, a size and a file-or-directory kind for one entry.
 */
namespace BusyTag.Lib.Util;

public struct FileStruct
{
    public string Name { get; set; }
    public int Size { get; set; }
    public Type FileType { get; set; }
    public enum Type
    {
        File,
        Directory,
    }
    /// <summary>
    /// Prints only name and size; FileType is left out.
    /// </summary>
    public override string ToString()
    {
        return  $"name:{Name},size:{Size}";
    }
        
}
