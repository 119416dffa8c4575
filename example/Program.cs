// A caller of the library: signs in, lists the workflows, imports a file, checks it out and in, prints its history.
// Usage: example <datasource> <user> <password> <file> <folder>
using System;
using System.Collections.Generic;
using System.IO;
using Bentley.OpenPlantSDK.PWApiExt;

static class Program
{
    static int Main(string[] args)
    {
        // Reads the datasource, user and password from the first three arguments; with fewer than
        // five arguments, this line or a later args index throws IndexOutOfRangeException.
        PWHelper pw = new PWHelper(args[0], args[1], args[2]);
        if (pw.Connection == 0)
            return Fail(pw, "Sign-in refused");
        pw.GetAllWorkFlowNames(out List<string> workflows);
        Console.WriteLine("Workflows: " + string.Join(", ", workflows));

        structDgnToPWArgs import = new structDgnToPWArgs { strFilePath = args[3], strProjectName = args[4], strDGNVersion = "1",
                                                           strDescription = "Imported by the example", lApplicationId = 1 };
        // Zero means success here; since || stops at the first nonzero result, GetDocumentID runs
        // only after a good import, and docId and pid are used below only when both calls gave 0.
        if (pw.PostDGNtoPW(import) != 0 || pw.GetDocumentID(args[4], Path.GetFileName(args[3]), out int docId, out int pid) != 0)
            return Fail(pw, "Import failed");
        // Check-in runs only when check-out returned 0, so a refused check-out never leads to a
        // check-in attempt.
        if (pw.CheckOutDocument(pid, docId, "", out string localFile) != 0 || pw.CheckInDocument(pid, docId, "Checked in by the example") != 0)
            return Fail(pw, "Check-out or check-in failed");
        Console.WriteLine("Checked out to " + localFile + " and in again");

        pw.GetDocumentHistory(pid, docId, out List<DocumentProps> history);
        foreach (DocumentProps version in history)
            Console.WriteLine("History: " + version.strDocName + " version " + version.strDocVersion + ": " + version.strDocDescription);
        return 0;
    }

    /// <summary>
    /// Prints the reason with the helper's last error text and returns 1, which Main passes on as
    /// the process exit code.
    /// </summary>
    static int Fail(PWHelper pw, string what)
    {
        Console.WriteLine(what + ": " + pw.GetErrorMessage());
        return 1;
    }
}
