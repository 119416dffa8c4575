/*
 * Shared test helpers: sign-in with default admin credentials, paths under a temporary root,
 * writing local files, and default import arguments.
 */
using System.IO;
using Bentley.OpenPlantSDK.PWApiExt;

// The stand-in holds one state per process: tests run one at a time, each on its own names.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Pw
{
    public const string Ds = "OpenPlant", Folder = "Plant\\Piping";
    static readonly string root = Path.Combine(Path.GetTempPath(), "PWApiExt.Tests");

    public static PWHelper SignIn(string user = "admin", string password = "admin") => new PWHelper(Ds, user, password);

    /// <summary>
    /// Only combines the path. The directory itself is not created here.
    /// </summary>
    public static string LocalDir(string name) => Path.Combine(root, name);

    public static string LocalFile(string name, string content)
    {
        // CreateDirectory makes the files folder when it is missing. WriteAllText overwrites an
        // existing file of the same name, so a reused name takes the new content.
        string file = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "files")).FullName, name);
        File.WriteAllText(file, content);
        return file;
    }

    /// <summary>
    /// The defaults name the Design workflow and WIP state that the datasource accepts, and version
    /// "1", which later lookups report back.
    /// </summary>
    public static structDgnToPWArgs Args(string name, string content = "design", string folder = Folder) => new structDgnToPWArgs
    {
        strFilePath = LocalFile(name, content), strProjectName = folder, strWrkflw = "Design", strState = "WIP",
        strDGNVersion = "1", strIsoStyle = "ISO-A", strDescription = "desc", strComment = "imported", lApplicationId = 1
    };
}
