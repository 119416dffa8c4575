using Bentley.OpenPlantSDK.PWApiExt;
using Xunit;

public class FolderTests
{
    [Fact]
    public void CreatesAndFindsFolders()
    {
        PWHelper pw = Pw.SignIn();
        Assert.Equal(0, pw.CreateFolder("Plant", "Job19\\Job19Sub"));
        Assert.Equal(1, pw.IsFolderExists("plant\\job19\\JOB19SUB"));
        Assert.Equal(pw.GetProjectID("Plant\\Job19\\Job19Sub"), pw.GetProjectIDFromDMSFolderName("Job19Sub"));
        Assert.NotEqual(0, pw.CreateFolder("Plant", "Job19"));
        Assert.NotEqual(0, pw.CreateFolder("NoSuchFolder", "Job19"));
        Assert.Equal(0, pw.IsFolderExists("Plant\\NoSuchFolder"));
        Assert.Equal(-1, pw.GetProjectIDFromDMSFolderName("NoSuchFolder"));
    }

    [Fact]
    public void ChecksThatFoldersShareTheirStorage()
    {
        PWHelper pw = Pw.SignIn();
        Assert.Equal(0, pw.CreateFolder("Archive", "Job20"));
        Assert.Equal(2, pw.getStorageId("Archive\\Job20"));
        Assert.Equal(1, pw.IsStorageValid("Plant", "Plant\\Piping"));
        Assert.Equal(0, pw.IsStorageValid("Plant", "Archive\\Job20"));
    }
}
