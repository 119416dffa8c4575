/*
 * Covers the helper's administrative queries: users, workflows and their states, the states a
 * group may use, group lookup and membership, environment creation, the application list and
 * last-error reporting. Each test signs in through Pw.SignIn and then checks two things: the
 * status the call returns, where 0 means success, and the list or value it fills through its out
 * parameter.
 */
using System.Collections.Generic;
using Bentley.OpenPlantSDK.PWApiExt;
using Xunit;

public class AdminTests
{
    [Fact]
    public void ListsTheUsersOfTheSignedInDatasource()
    {
        Assert.Equal(0, Pw.SignIn().GetAllUserNames(out List<string> users));
        Assert.Equal(new[] { "admin", "designer" }, users);
        // A second helper signed in to the "Archive" datasource gets a shorter list. So the users
        // listed belong to the datasource named in the constructor, not to the process.
        new PWHelper("Archive", "admin", "archive").GetAllUserNames(out users);
        Assert.Equal(new[] { "admin" }, users);
    }

    [Fact]
    public void ListsWorkflowsAndTheirStates()
    {
        PWHelper pw = Pw.SignIn();
        Assert.Equal(0, pw.GetAllWorkFlowNames(out List<string> workflows));
        Assert.Equal(new[] { "Design", "Simple" }, workflows);
        Assert.Equal(0, pw.GetAllStateNames("Simple", out List<string> states));
        Assert.Equal(new[] { "WIP", "Approved" }, states);
        // An unknown workflow gives a non-zero status, yet the out list is still assigned. The
        // list is empty rather than null, so Assert.Empty can inspect it.
        Assert.NotEqual(0, pw.GetAllStateNames("NoSuchWorkflow", out states));
        Assert.Empty(states);
    }

    [Fact]
    public void ListsTheStatesAGroupMayUse()
    {
        PWHelper pw = Pw.SignIn();
        // The same workflow yields different states per group: "Designers" gets WIP and Review,
        // while "Administrators" gets only Approved.
        Assert.Equal(0, pw.GetAllValidStatesName("Design", "Designers", out List<string> states));
        Assert.Equal(new[] { "WIP", "Review" }, states);
        pw.GetAllValidStatesName("Design", "Administrators", out states);
        Assert.Equal(new[] { "Approved" }, states);
    }

    [Fact]
    public void FindsGroupsAndTheirMembers()
    {
        PWHelper pw = Pw.SignIn();
        // The lowercase "designers" still finds the group and returns 2, while a missing group
        // returns 0. Unlike a status code, a non-zero result here means found.
        Assert.Equal(2, pw.ISGroupExist("designers"));
        Assert.Equal(0, pw.ISGroupExist("Nobody"));
        // IsUserInGroup follows the same convention: 1 for a member and 0 otherwise.
        Assert.Equal(1, pw.IsUserInGroup("designer", "Designers"));
        Assert.Equal(0, pw.IsUserInGroup("designer", "Administrators"));
    }

    [Fact]
    public void CreatesAnEnvironmentOnce()
    {
        PWHelper pw = Pw.SignIn();
        Assert.Equal(0, pw.CreateEnvironment("Piping", "Piping attributes"));
        // Creating an environment whose name already exists fails, even with a different
        // description.
        Assert.NotEqual(0, pw.CreateEnvironment("Piping", "again"));
    }

    [Fact]
    public void ListsTheApplications()
    {
        Pw.SignIn().GetApplicationList(out Dictionary<int, string> applications);
        Assert.Equal(new Dictionary<int, string> { [1] = "MicroStation", [2] = "OpenPlant Modeler" }, applications);
    }

    [Fact]
    public void ReportsTheLastError()
    {
        PWHelper pw = Pw.SignIn();
        // IsFolderExists reports a missing folder as 0. The error getters, read right after that
        // call, describe the failure and include the requested path in the detail.
        Assert.Equal(0, pw.IsFolderExists("No\\Such\\Folder"));
        Assert.NotEqual(0, pw.GetErrorID());
        Assert.Equal("Folder not found", pw.GetErrorMessage());
        Assert.Contains("No\\Such\\Folder", pw.GetErrorDetail());
    }
}
