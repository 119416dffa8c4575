using System;
using Bentley.OpenPlantSDK.PWApiExt;
using Xunit;

public class SignInTests
{
    [Fact]
    public void SignsInWithPasswordOrIsmIdAndRefusesWrongOnes()
    {
        Assert.Equal(1, Pw.SignIn().Connection);
        PWHelper pw = Pw.SignIn("admin", "wrong");
        Assert.Equal(0, pw.Connection);
        // A fresh Guid refuses even the right password, while the fixed one below connects.
        pw.InitializeWithCredentials(Pw.Ds, "admin", "admin", Guid.NewGuid());
        Assert.Equal(0, pw.Connection);
        pw.InitializeWithCredentials(Pw.Ds, "admin", "admin", new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"));
        Assert.Equal(1, pw.Connection);
        pw.InitializeWithCredentials(Pw.Ds, "designer", "wrong");
        Assert.Equal(0, pw.Connection);
        pw.InitializeWithCredentials(Pw.Ds, "designer", "design");
        Assert.Equal(1, pw.Connection);
    }

    [Fact]
    public unsafe void SignsInWithASecurityToken()
    {
        PWHelper pw = Pw.SignIn("admin", "wrong");
        // Signing in with a token makes the session the token's user, replacing the admin attempt
        // from construction.
        pw.InitializeWithCredentials(Pw.Ds, "localhost", "designer-token", (uint*)null);
        Assert.Equal(1, pw.Connection);
        pw.GetCurrentUser(out string user);
        Assert.Equal("designer", user);
    }

    [Fact]
    public void SignsInThroughTheLoginDialog()
    {
        Assert.Equal(0, new PWHelper().Connection);
        // Without these variables the parameterless constructor stays unconnected.
        Environment.SetEnvironmentVariable("PW_DATASOURCE", Pw.Ds);
        Environment.SetEnvironmentVariable("PW_USER", "designer");
        Environment.SetEnvironmentVariable("PW_PASSWORD", "design");
        try
        {
            PWHelper pw = new PWHelper();
            Assert.Equal(1, pw.Connection);
            pw.GetCurrentUser(out string user);
            Assert.Equal("designer", user);
        }
        finally
        {
            // Setting a variable to null removes it, so later tests see none of them.
            foreach (string name in new[] { "PW_DATASOURCE", "PW_USER", "PW_PASSWORD" })
                Environment.SetEnvironmentVariable(name, null);
        }
    }

    [Fact]
    public void TakesOverAnOpenSession()
    {
        Pw.SignIn();
        // GetServerHandle is static and gives the latest session's handle, so it is read right
        // after each sign-in.
        UIntPtr admin = PWHelper.GetServerHandle();
        PWHelper designer = Pw.SignIn("designer", "design");
        int designerId = (int)PWHelper.GetServerHandle().ToUInt32();
        new PWHelper(admin).GetCurrentUser(out string user);
        Assert.Equal("admin", user);
        designer.InitializeWithPartnerConnectionId(designerId);
        Assert.Equal(1, designer.Connection);
        designer.GetCurrentUser(out user);
        Assert.Equal("designer", user);
        designer.InitializeWithPartnerConnectionId(-1);
        Assert.Equal(0, designer.Connection);
    }

    [Fact]
    public void ListsTheDatasources()
    {
        // Assert.Equal compares arrays in order, so the datasources must come back in this order.
        Assert.Equal(new[] { "OpenPlant", "Archive" }, Pw.SignIn().FindAvailableRepositories());
    }

    [Fact]
    public void TellsWhoAndWhereTheUserIs()
    {
        PWHelper pw = Pw.SignIn("designer", "design");
        Assert.Equal(0, pw.GetCurrentUser(out string user));
        Assert.Equal("designer", user);
        string lastUser = null;
        // lastUser goes in null and comes back filled, and the password comes back as given at
        // sign-in.
        Assert.Equal(0, pw.GetCurrentDataSourceName(ref lastUser, out string datasource, out string password));
        Assert.Equal(new[] { "designer", "OpenPlant", "design" }, new[] { lastUser, datasource, password });
        Assert.Equal(0, pw.IsConnectionLost());
        Assert.Equal(0, pw.IsServerConnectionLost());
    }
}
