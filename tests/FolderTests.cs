/*
 * Covers folder creation and lookup by full path or by leaf name, plus the storage-area checks
 * between folders.
 */
using Bentley.OpenPlantSDK.PWApiExt;
using Xunit;

public class FolderTests
{
    [Fact]
    public void CreatesAndFindsFolders()
    {
        PWHelper pw = Pw.SignIn();
        Assert.Equal(0, pw.CreateFolder("Plant", "Utilities\\Steam"));
        // Folder paths match regardless of case.
        Assert.Equal(1, pw.IsFolderExists("plant\\utilities\\STEAM"));
        // A leaf name alone resolves to the same id as the full path. A missing leaf name gives
        // -1, not 0.
        Assert.Equal(pw.GetProjectID("Plant\\Utilities\\Steam"), pw.GetProjectIDFromDMSFolderName("Steam"));
        // Creating a folder that already exists fails, and so does creating one under a parent
        // that does not exist.
        Assert.NotEqual(0, pw.CreateFolder("Plant", "Utilities"));
        Assert.NotEqual(0, pw.CreateFolder("NoSuchFolder", "Utilities"));
        Assert.Equal(0, pw.IsFolderExists("Plant\\NoSuchFolder"));
        Assert.Equal(-1, pw.GetProjectIDFromDMSFolderName("NoSuchFolder"));
    }

    [Fact]
    public void ChecksThatFoldersShareTheirStorage()
    {
        PWHelper pw = Pw.SignIn();
        Assert.Equal(0, pw.CreateFolder("Archive", "Retired"));
        // A folder under Archive uses storage 2. IsStorageValid returns 1 only when both folders
        // share a storage, and 0 otherwise.
        Assert.Equal(2, pw.getStorageId("Archive\\Retired"));
        Assert.Equal(1, pw.IsStorageValid("Plant", "Plant\\Piping"));
        Assert.Equal(0, pw.IsStorageValid("Plant", "Archive\\Retired"));
    }
}
