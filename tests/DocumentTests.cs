/*
 * Covers moving documents in and out of the datasource. Imports are built from Pw.Args.
 * GetDocumentID turns a folder path and a file name into the document and project ids that the
 * history, check-out, check-in, free, copy-out and active-version calls take. The datasource keeps
 * its contents across tests, so each test imports under its own file name, and a second import of
 * a name already used fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.OpenPlantSDK.PWApiExt;
using PWProvider;
using Xunit;

public class DocumentTests
{
    [Fact]
    public void ImportsDesignFilesWithAndWithoutComponentLinkAndPcfFiles()
    {
        PWHelper pw = Pw.SignIn();
        Assert.Equal(0, pw.PostDGNtoPW(Pw.Args("pump.dgn")));
        structDgnToPWArgs linked = Pw.Args("pipe.dgn");
        // Setting an instance class name and a component id is what the linking import uses to tie
        // the design file to component 42.
        linked.strInstanceClassName = "PIPE";
        linked.CompInstanceID = 42;
        Assert.Equal(0, pw.PostDGNtoPWAndLinkToDocument(linked));
        Assert.Equal(0, pw.PostPCFtoPW(Pw.Args("pump.pcf")));
        foreach (string name in new[] { "pump.dgn", "pipe.dgn", "pump.pcf" })
            Assert.Equal(0, pw.GetDocumentID(Pw.Folder, name, out int docId, out int pid));
    }

    [Fact]
    public void RefusesImportsIntoUnknownFoldersWorkflowsOrStatesAndTakenNames()
    {
        PWHelper pw = Pw.SignIn();
        // Each refused import starts from valid arguments and changes exactly one field, so each
        // failure points to that field alone.
        structDgnToPWArgs args = Pw.Args("tank.dgn");
        args.strProjectName = "Plant\\NoSuchFolder";
        Assert.NotEqual(0, pw.PostDGNtoPW(args));
        args = Pw.Args("tank.dgn");
        args.strWrkflw = "NoSuchWorkflow";
        Assert.NotEqual(0, pw.PostDGNtoPW(args));
        args = Pw.Args("tank.dgn");
        args.strState = "NoSuchState";
        Assert.NotEqual(0, pw.PostDGNtoPW(args));
        // The unchanged arguments import once. Repeating the same name into the same folder is
        // then refused.
        Assert.Equal(0, pw.PostDGNtoPW(Pw.Args("tank.dgn")));
        Assert.NotEqual(0, pw.PostDGNtoPW(Pw.Args("tank.dgn")));
    }

    [Fact]
    public void UploadsAQueryFileWithoutWorkflow()
    {
        PWHelper pw = Pw.SignIn();
        // A query upload returns its document id directly and is stored without a workflow, so its
        // history entry has a null strWrkflw.
        Assert.Equal(0, pw.UploadQuerytoPW(Pw.LocalFile("lines.qry", "SELECT *"), Pw.Folder, "query", "first", out int docId));
        pw.GetDocumentHistory(pw.GetProjectID(Pw.Folder), docId, out List<DocumentProps> history);
        Assert.Equal("query", history[0].strDocDescription);
        Assert.Null(history[0].strWrkflw);
    }

    [Fact]
    public void FindsADocumentAndItsActiveVersion()
    {
        PWHelper pw = Pw.SignIn();
        pw.PostDGNtoPW(Pw.Args("valve.dgn"));
        Assert.Equal(0, pw.GetDocumentID(Pw.Folder, "valve.dgn", out int docId, out int pid));
        Assert.Equal(pw.GetProjectID(Pw.Folder), pid);
        Assert.True(docId > 0);
        Assert.Equal(0, pw.GetActiveDocumentVersion(Pw.Folder, "valve.dgn", out string version));
        // Version "1" is the strDGNVersion that Pw.Args sets on import.
        Assert.Equal("1", version);
        Assert.NotEqual(0, pw.GetDocumentID(Pw.Folder, "missing.dgn", out docId, out pid));
    }

    [Fact]
    public void GivesADocumentsHistory()
    {
        PWHelper pw = Pw.SignIn();
        pw.PostDGNtoPW(Pw.Args("flange.dgn"));
        pw.GetDocumentID(Pw.Folder, "flange.dgn", out int docId, out int pid);
        Assert.Equal(0, pw.GetDocumentHistory(pid, docId, out List<DocumentProps> history));
        DocumentProps props = Assert.Single(history);
        // Each expected value comes from Pw.Args: version "1", description "desc", workflow
        // "Design" and state "WIP".
        Assert.Equal(new[] { "flange.dgn", "1", "desc", "Design", "WIP" },
                     new[] { props.strDocName, props.strDocVersion, props.strDocDescription, props.strWrkflw, props.strState });
    }

    [Fact]
    public void ChecksOutChecksInAndFrees()
    {
        PWHelper pw = Pw.SignIn();
        pw.PostDGNtoPW(Pw.Args("elbow.dgn", "first"));
        pw.GetDocumentID(Pw.Folder, "elbow.dgn", out int docId, out int pid);
        // Checking in a document that is not checked out is refused.
        Assert.NotEqual(0, pw.CheckInDocument(pid, docId, "not checked out"));
        // Check-out writes the stored contents, "first", into the given directory and returns the
        // local path. After the file is edited there, check-in stores "second", which a later
        // copy-out reads back.
        Assert.Equal(0, pw.CheckOutDocument(pid, docId, Pw.LocalDir("checked-out"), out string file));
        Assert.Equal("first", File.ReadAllText(file));
        File.WriteAllText(file, "second");
        Assert.Equal(0, pw.CheckInDocument(pid, docId, "edited"));
        pw.CopyOutDocument(pid, docId, out string copy, Pw.LocalDir("copied-out"));
        Assert.Equal("second", File.ReadAllText(copy));

        Assert.Equal(0, pw.CheckOutDocument(pid, docId, Pw.LocalDir("checked-out"), out file));
        PWHelper designer = Pw.SignIn("designer", "design");
        // While admin holds the check-out, the designer is refused. FreeDocument, naming admin as
        // the holder, releases it so the designer's next check-out succeeds.
        Assert.NotEqual(0, designer.CheckOutDocument(pid, docId, "", out file));
        Assert.Equal(0, designer.FreeDocument(pid, docId, "admin"));
        Assert.Equal(0, designer.CheckOutDocument(pid, docId, "", out file));
    }

    [Fact]
    public void CopiesOutOneDocumentSeveralAndAWholeFolder()
    {
        PWHelper pw = Pw.SignIn();
        // One call creates both levels, Unit1 and Area, under Plant.
        Assert.Equal(0, pw.CreateFolder("Plant", "Unit1\\Area"));
        pw.PostDGNtoPW(Pw.Args("top.dgn", "top", "Plant\\Unit1"));
        pw.PostDGNtoPW(Pw.Args("area.dgn", "area", "Plant\\Unit1\\Area"));
        pw.GetDocumentID("Plant\\Unit1", "top.dgn", out int topId, out int topPid);
        pw.GetDocumentID("Plant\\Unit1\\Area", "area.dgn", out int areaId, out int areaPid);
        Assert.Equal(0, pw.CopyOutDocument(topPid, topId, out string file, Pw.LocalDir("one")));
        Assert.Equal("top", File.ReadAllText(file));

        string several = Pw.LocalDir("several");
        List<int> projectIds = new List<int> { topPid, areaPid }, docIds = new List<int> { topId, areaId };
        // The project-id and document-id lists are paired by index, and 2 is how many pairs to
        // copy. Both files land directly in the target directory, so area.dgn is found without a
        // subfolder.
        Assert.Equal(2, pw.CopyOutMultiDocs(ref several, ref projectIds, ref docIds, 2));
        Assert.Equal("area", File.ReadAllText(Path.Combine(several, "area.dgn")));

        string whole = Pw.LocalDir("whole-folder");
        // Copying a whole folder returns 1 and recreates subfolders, so area.dgn appears under an
        // "Area" subdirectory.
        Assert.Equal(1, pw.CopyOutProjectDocs("Plant\\Unit1", whole));
        Assert.Equal("top", File.ReadAllText(Path.Combine(whole, "top.dgn")));
        Assert.Equal("area", File.ReadAllText(Path.Combine(whole, "Area", "area.dgn")));
    }

    [Fact]
    public void MakesAnEarlierVersionTheActiveOne()
    {
        PWHelper pw = Pw.SignIn();
        pw.PostDGNtoPW(Pw.Args("reducer.dgn", "one"));
        pw.GetDocumentID(Pw.Folder, "reducer.dgn", out int docId, out int pid);
        // Passing the document id as the version id with "2" makes a version 2. That version is
        // then checked out, given "two" and checked in.
        Assert.Equal(0, pw.SetAsActiveDocument(pid, docId, docId, "2"));
        pw.CheckOutDocument(pid, docId, "", out string file);
        File.WriteAllText(file, "two");
        pw.CheckInDocument(pid, docId, "two");

        // A caller reads a version's id through the ProjectWise API.
        PWApi.aaApi_SelectDocumentVersions(pid, docId);
        // The entry at index 0 is taken as the first version, holding "one". Making it active as
        // "3" is why the later copy-out reads "one" while the history lists 1, 2 and 3.
        int firstVersionId = PWApi.aaApi_GetDocumentNumericProperty(aaAttributeId.DOC_NUMPROPID_ID, 0);
        Assert.Equal(0, pw.SetAsActiveDocument(pid, docId, firstVersionId, "3"));
        pw.GetActiveDocumentVersion(Pw.Folder, "reducer.dgn", out string version);
        Assert.Equal("3", version);
        pw.CopyOutDocument(pid, docId, out file, Pw.LocalDir("versions"));
        Assert.Equal("one", File.ReadAllText(file));
        pw.GetDocumentHistory(pid, docId, out List<DocumentProps> history);
        Assert.Equal(new[] { "1", "2", "3" }, history.Select(h => h.strDocVersion));
        // A version id of -1 is refused.
        Assert.NotEqual(0, pw.SetAsActiveDocument(pid, docId, -1, "4"));
    }

    [Fact]
    public void FindsTheFolderOfALocalCopy()
    {
        PWHelper pw = Pw.SignIn();
        pw.PostDGNtoPW(Pw.Args("tee.dgn"));
        pw.GetDocumentID(Pw.Folder, "tee.dgn", out int docId, out int pid);
        pw.CopyOutDocument(pid, docId, out string file, Pw.LocalDir("local-copy"));
        // A copied-out file maps back to its folder's project id. A local file that was never
        // managed gives 0.
        Assert.Equal(pid, pw.GetProjectIDFromFileName(file));
        Assert.Equal(0, pw.GetProjectIDFromFileName(Pw.LocalFile("unmanaged.dgn", "")));
    }

    [Fact]
    public void ChecksOutIntoTheWorkingDirectory()
    {
        PWHelper pw = Pw.SignIn();
        pw.PostDGNtoPW(Pw.Args("nozzle.dgn"));
        pw.GetDocumentID(Pw.Folder, "nozzle.dgn", out int docId, out int pid);
        string dir = Pw.LocalDir("working-dir");
        // With a working directory set, a check-out given an empty directory writes into that
        // working directory.
        Assert.Equal(0, pw.SetWorkingDir(dir));
        pw.CheckOutDocument(pid, docId, "", out string file);
        Assert.Equal(Path.Combine(dir, "nozzle.dgn"), file);

        // The dialog call returns 1 while PW_WORKING_DIR is unset. Once it is set, the call
        // returns 0 and later empty-directory copy-outs use that value. The finally block clears
        // the variable even if the assertion fails.
        Assert.Equal(1, pw.SetWorkingDirDlg());
        Environment.SetEnvironmentVariable("PW_WORKING_DIR", dir + "-dialog");
        try
        {
            Assert.Equal(0, pw.SetWorkingDirDlg());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PW_WORKING_DIR", null);
        }
        pw.CopyOutDocument(pid, docId, out file, "");
        Assert.Equal(Path.Combine(dir + "-dialog", "nozzle.dgn"), file);
    }
}
