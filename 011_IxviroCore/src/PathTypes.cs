namespace Ixviro.Core
{
    /// <summary>
    /// The kind of a folder path, as DirectoryPathInfo.GetFromPath recognises it.
    /// </summary>
    public enum PathTypes
    {
        Relative,
        Absolute,
        Network,
    }
}
