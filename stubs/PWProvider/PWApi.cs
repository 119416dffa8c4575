// Stand-in for the ProjectWise client API (the aaApi_* functions of PWProvider) and the server behind it.
// Not the maker's code: written from the calls in src/, with only the members they call. datasources.xml
// (beside the assembly) holds what an administrator creates; documents, versions, new folders, environments,
// component links, check-outs, local copies and sessions live in memory, and local files are really written.
// Sign-in checks the data file only, and the dialogs take their answers from the settings PW_DATASOURCE,
// PW_USER, PW_PASSWORD and PW_WORKING_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace PWProvider
{
    public enum aaAttributeId
    {
        APPL_NUMPROPID_ID, APPL_STRINGPROPID_NAME, DOC_NUMPROPID_ID, DOC_NUMPROPID_STATEID,
        DOC_NUMPROPID_WRKFLWID, DOC_STRINGPROPID_DESCRIPTION, DOC_STRINGPROPID_DONAMEEXT, DOC_STRINGPROPID_VERSION,
        GROUP_NUMPROPID_ID, GROUP_STRINGPROPID_NAME, PROJECT_NUMPROPID_STORAGEID, STATE_NUMPROPID_ID,
        STATE_STRINGPROPDID_NAME, USER_NUMPROPID_ID, USER_STRINGPROPID_NAME, WRKFLW_NUMPROPID_ID,
        WRKFLW_STRINGPROPID_NAME, DATASOURCE_STRINGPROPID_NAME, DATASOURCE_STRINGPROPID_USER,
        DATASOURCE_STRINGPROPID_PASSWORD
    }

    public enum aaModes : uint { ASW_LIMITTOUSRLOC = 1 }

    public enum aaInitializeInitOptions : uint { aaInitialize_NoChw = 1 }

    public enum aaModifyType { TRANSFERIN, FROMSTATE }

    public enum aaSecurityClass { WITHGROUP }

    public unsafe struct _GUID
    {
        public uint Data1;
        public ushort Data2, Data3;
        public fixed byte Data4[8];
    }

    public static unsafe class PWApi
    {
        const int ErrNotFound = 1, ErrLogin = 2, ErrExists = 3, ErrCheckedOut = 4, ErrNotCheckedOut = 5,
                  ErrNoSession = 6, ErrCancelled = 7;
        static XElement data;
        static readonly List<XElement> sessions = new List<XElement>();
        static XElement session;
        static readonly Dictionary<string, List<XElement>> selected = new Dictionary<string, List<XElement>>();
        static readonly Dictionary<string, IntPtr> strings = new Dictionary<string, IntPtr>();
        static readonly Dictionary<string, int> localFiles = new Dictionary<string, int>();
        static int lastId = 1000, errorId;
        static string errorMessage = "", errorDetail = "";

        static string S(char* pStr) => pStr == null ? "" : new string(pStr);

        // Returned strings stay valid: one unmanaged copy per distinct value, never freed.
        static char* Str(string strValue)
        {
            strValue = strValue ?? "";
            if (!strings.TryGetValue(strValue, out IntPtr ptr))
                strings[strValue] = ptr = Marshal.StringToHGlobalUni(strValue);
            return (char*)ptr;
        }

        static int Fail(int lErrorId, string strMessage, string strDetail)
        {
            errorId = lErrorId;
            errorMessage = strMessage;
            errorDetail = strDetail;
            return 0;
        }

        static int Id(XElement row) => (int)row.Attribute("id");
        static int UserId => (int)session.Attribute("userid");
        static XElement Ds => data.Elements("datasource").FirstOrDefault(d => (string)d.Attribute("name") == (string)session?.Attribute("name"));
        static IEnumerable<XElement> All(string strKind) => Ds?.Elements(strKind) ?? Enumerable.Empty<XElement>();
        static XElement ById(string strKind, int lId) => All(strKind).FirstOrDefault(e => Id(e) == lId);

        static int Select(string strKind, IEnumerable<XElement> rows)
        {
            selected[strKind] = rows.ToList();
            return selected[strKind].Count > 0 ? selected[strKind].Count
                : Fail(ErrNotFound, "Nothing found", "No " + strKind + " matches" + (session == null ? ": not signed in" : ""));
        }

        static string Prop(string strKind, string strAttr, int lIndex) =>
            selected.TryGetValue(strKind, out List<XElement> rows) && lIndex >= 0 && lIndex < rows.Count
                ? (string)rows[lIndex].Attribute(strAttr) : null;
        static string Attr(aaAttributeId lPropertyId) => lPropertyId.ToString().Split('_').Last().ToLowerInvariant();
        static int Num(string strKind, string strAttr, int lIndex)
        {
            int.TryParse(Prop(strKind, strAttr, lIndex), out int lValue);
            return lValue;
        }
        static char* Text(string strKind, aaAttributeId lPropertyId, int lIndex) => Str(Prop(strKind, Attr(lPropertyId), lIndex));

        /// <summary>
        /// ulModules is ignored in this stub, which only loads datasources.xml on the first call;
        /// the real aaApi_Initialize takes it as the set of modules to start.
        /// </summary>
        public static int aaApi_Initialize(uint ulModules)
        {
            if (data == null)
                data = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datasources.xml"));
            return 1;
        }

        public static int aaApi_GetLastErrorId() => errorId;
        public static char* aaApi_GetLastErrorMessage() => Str(errorMessage);
        public static char* aaApi_GetLastErrorDetail() => Str(errorDetail);

        // Sessions
        static int Open(string strDatasource, Func<XElement, bool> match, string strPassword)
        {
            XElement user = data.Elements("datasource").Where(d => (string)d.Attribute("name") == strDatasource)
                                .Elements("user").FirstOrDefault(match);
            if (user == null)
                return Fail(ErrLogin, "Login failed", "Unknown datasource, user or credentials for " + strDatasource);
            session = new XElement("session", new XAttribute("id", sessions.Count + 1), new XAttribute("name", strDatasource),
                                   new XAttribute("user", (string)user.Attribute("name")), new XAttribute("userid", Id(user)),
                                   new XAttribute("password", strPassword ?? ""));
            sessions.Add(session);
            return 1;
        }

        static Func<XElement, bool> Credentials(string strUser, string strPassword) =>
            u => (string)u.Attribute("name") == strUser && (string)u.Attribute("password") == strPassword;

        /// <summary>
        /// lDsType and lReserved are ignored in this stub; in the real aaApi_Login, lDsType gives
        /// the kind of datasource to connect to.
        /// </summary>
        public static int aaApi_Login(int lDsType, char* lpctstrDatasource, char* lpctstrUser, char* lpctstrPassword, int lReserved)
            => Open(S(lpctstrDatasource), Credentials(S(lpctstrUser), S(lpctstrPassword)), S(lpctstrPassword));

        public static int aaApi_Login3(int lDsType, char* lpctstrDatasource, char* lpctstrUser, char* lpctstrPassword,
                                       int lReserved, _GUID* pIsmUserId)
        {
            Func<XElement, bool> match = Credentials(S(lpctstrUser), S(lpctstrPassword));
            Guid ismUserId = *(Guid*)pIsmUserId;
            return Open(S(lpctstrDatasource), u => match(u) && (Guid?)u.Attribute("ism") == ismUserId, S(lpctstrPassword));
        }

        public static int aaApi_LoginWithSecurityToken(char* lpctstrDatasource, char* lpctstrToken, int lReserved1,
                                                       int lReserved2, int lReserved3)
        {
            string strToken = S(lpctstrToken);
            return Open(S(lpctstrDatasource), u => (string)u.Attribute("token") == strToken, null);
        }

        public static int aaApi_LoginDlg(int lDsType, int lReserved1, int lReserved2, int lReserved3, int lReserved4, int lReserved5)
        {
            string strDatasource = Environment.GetEnvironmentVariable("PW_DATASOURCE");
            string strUser = Environment.GetEnvironmentVariable("PW_USER");
            string strPassword = Environment.GetEnvironmentVariable("PW_PASSWORD");
            if (strDatasource == null || strUser == null || strPassword == null)
                return Fail(ErrCancelled, "Login cancelled", "PW_DATASOURCE, PW_USER and PW_PASSWORD answer the login dialog");
            return Open(strDatasource, Credentials(strUser, strPassword), strPassword);
        }

        static int Activate(int lSessionId)
        {
            if (lSessionId < 1 || lSessionId > sessions.Count)
                return Fail(ErrNoSession, "No such session", "Session " + lSessionId + " was never opened");
            session = sessions[lSessionId - 1];
            return 1;
        }

        public static int aaApi_ActivateDatasourceByHandle(void* hDatasource) => Activate((int)hDatasource);
        public static int aaApi_SetPartnerConnectionExt(int lConnectionId, int lReserved) => Activate(lConnectionId);
        public static void* aaApi_GetActiveDatasource() => session == null ? null : (void*)Id(session);
        public static char* aaApi_GetDatasourceStringProperty(aaAttributeId lPropertyId, void* hDatasource)
            => Str((string)sessions[(int)hDatasource - 1].Attribute(Attr(lPropertyId)));
        /// <summary>
        /// Here this only tells whether a session is active, so it also gives 1 before any sign-in;
        /// the real call reports a lost connection to the server.
        /// </summary>
        public static int aaApi_IsConnectionLost() => session == null ? 1 : 0;
        public static int aaApi_IsUserConnected(int lUserId) =>
            sessions.Any(s => (int)s.Attribute("userid") == lUserId && (string)s.Attribute("name") == (string)session?.Attribute("name")) ? 1 : 0;
        public static int aaApi_VerifyUser(char* lpctstrUser, char* lpctstrPassword) =>
            All("user").Any(Credentials(S(lpctstrUser), S(lpctstrPassword))) ? 1 : Fail(ErrLogin, "Wrong user or password", S(lpctstrUser));

        public static int workspace_Initialize()
        {
            if (session.Attribute("workdir") == null)
                session.SetAttributeValue("workdir", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "PWProvider",
                    (string)session.Attribute("name"), (string)session.Attribute("user"))).FullName);
            return 1;
        }

        public static int aaApi_SetWorkingDirectory(char* lpctstrPath)
        {
            if (session == null || S(lpctstrPath).Length == 0)
                return Fail(ErrNoSession, "No working directory set", "Needs a session and a path");
            session.SetAttributeValue("workdir", Directory.CreateDirectory(S(lpctstrPath)).FullName);
            return 1;
        }

        public static int aaApi_SetWorkingDirectoryDlg(int hWndParent, char* lpctstrTitle, uint ulFlags)
        {
            string strDir = Environment.GetEnvironmentVariable("PW_WORKING_DIR");
            return strDir == null ? Fail(ErrCancelled, "Dialog cancelled", "PW_WORKING_DIR answers " + S(lpctstrTitle))
                                  : aaApi_SetWorkingDirectory(Str(strDir));
        }

        // Datasources, users, groups, states, workflows, access control, applications
        public static int aaApi_SelectDatasources() => Select("datasource", data.Elements("datasource"));
        public static char* aaApi_GetDatasourceName(int lIndex) => Str(Prop("datasource", "name", lIndex));

        public static int aaApi_SelectAllUsers() => Select("user", All("user"));
        public static int aaApi_SelectUsersByProp(char* lpctstrName, int lReserved1, int lReserved2)
        {
            string strName = S(lpctstrName);
            return Select("user", All("user").Where(u => (string)u.Attribute("name") == strName));
        }
        public static int aaApi_GetUserNumericProperty(aaAttributeId lPropertyId, int lIndex) => Num("user", Attr(lPropertyId), lIndex);
        public static char* aaApi_GetUserStringProperty(aaAttributeId lPropertyId, int lIndex) => Text("user", lPropertyId, lIndex);

        public static int aaApi_SelectAllGroups() => Select("group", All("group"));
        public static int aaApi_SelectGroupsByUser(int lUserId) =>
            Select("group", All("group").Where(g => g.Elements("member").Any(m => (int)m.Attribute("user") == lUserId)));
        public static int aaApi_GetGroupNumericProperty(aaAttributeId lPropertyId, int lIndex) => Num("group", Attr(lPropertyId), lIndex);
        public static char* aaApi_GetGroupStringProperty(aaAttributeId lPropertyId, int lIndex) => Text("group", lPropertyId, lIndex);

        public static int aaApi_SelectAllStates() => Select("state", All("state"));
        public static int aaApi_SelectState(int lStateId) => Select("state", All("state").Where(s => Id(s) == lStateId));
        public static int aaApi_SelectStatesByWorkflow(int lWorkflowId) =>
            Select("state", All("state").Where(s => ById("workflow", lWorkflowId)?.Elements("state").Any(r => Id(r) == Id(s)) == true));
        public static int aaApi_GetStateId(int lIndex) => Num("state", "id", lIndex);
        public static int aaApi_GetStateNumericProperty(aaAttributeId lPropertyId, int lIndex) => Num("state", Attr(lPropertyId), lIndex);
        public static char* aaApi_GetStateStringProperty(aaAttributeId lPropertyId, int lIndex) => Text("state", lPropertyId, lIndex);

        public static int aaApi_SelectAllWorkflows() => Select("workflow", All("workflow"));
        public static int aaApi_SelectWorkflow(int lWorkflowId) => Select("workflow", All("workflow").Where(w => Id(w) == lWorkflowId));
        public static int aaApi_GetWorkflowId(int lIndex) => Num("workflow", "id", lIndex);
        public static int aaApi_GetWorkflowNumericProperty(aaAttributeId lPropertyId, int lIndex) => Num("workflow", Attr(lPropertyId), lIndex);
        public static char* aaApi_GetWorkflowStringProperty(aaAttributeId lPropertyId, int lIndex) => Text("workflow", lPropertyId, lIndex);

        public static int aaApi_SelectAccessControlItems(aaModifyType lType, int lReserved1, int lReserved2, int lWorkflowId,
                                                         int lStateId, aaSecurityClass lClass, int lGroupId) =>
            Select("access", All("access").Where(a => (string)a.Attribute("type") == lType.ToString() &&
                (int)a.Attribute("workflow") == lWorkflowId && (int)a.Attribute("state") == lStateId && (int)a.Attribute("group") == lGroupId));

        public static int aaApi_SelectAllApplications() => Select("application", All("application"));
        public static int aaApi_GetApplicationNumericProperty(aaAttributeId lPropertyId, int lIndex) => Num("application", Attr(lPropertyId), lIndex);
        public static char* aaApi_GetApplicationStringProperty(aaAttributeId lPropertyId, int lIndex) => Text("application", lPropertyId, lIndex);

        public static int aaApi_CreateEnvironment(char* lpctstrName, char* lpctstrDescription)
        {
            string strName = S(lpctstrName);
            if (session == null || strName.Length == 0 || All("environment").Any(e => (string)e.Attribute("name") == strName))
                return Fail(ErrExists, "Environment not created", "Needs a session and a new name: " + strName);
            Ds.Add(new XElement("environment", new XAttribute("id", ++lastId),
                new XAttribute("name", strName), new XAttribute("description", S(lpctstrDescription))));
            return 1;
        }

        // Folders ("projects"): paths are '\'-separated, matched without regard to case
        static string FolderPath(XElement folder) => (string)folder.Attribute("path");
        static XElement FolderByPath(string strPath) =>
            All("folder").FirstOrDefault(f => string.Equals(FolderPath(f), strPath.Trim('\\'), StringComparison.OrdinalIgnoreCase));

        public static int aaApi_GetProjectIdByNamePath(char* lpctstrPath)
        {
            XElement folder = FolderByPath(S(lpctstrPath));
            return folder == null ? Fail(ErrNotFound, "Folder not found", S(lpctstrPath)) : Id(folder);
        }
        public static int aaApi_SelectProject(int lProjectId) => Select("folder", All("folder").Where(f => Id(f) == lProjectId));
        public static int aaApi_SelectProjectsByProp(char* lpctstrName, int lReserved1, int lReserved2, int lReserved3)
        {
            string strName = S(lpctstrName);
            return Select("folder", All("folder").Where(f => string.Equals(FolderPath(f).Split('\\').Last(), strName, StringComparison.OrdinalIgnoreCase)));
        }
        public static int aaApi_SelectProjectsByProp(int lReserved1, char* lpctstrPath, int lReserved2, int lReserved3)
        {
            XElement folder = FolderByPath(S(lpctstrPath));
            return Select("folder", folder == null ? new XElement[0] : new[] { folder });
        }
        public static int aaApi_GetProjectId(int lIndex) => Num("folder", "id", lIndex);
        public static int aaApi_GetProjectNumericProperty(aaAttributeId lPropertyId, int lIndex) => Num("folder", Attr(lPropertyId), lIndex);
        public static int aaApi_GetProjectIdFromFileName2(char* lpctstrFile) =>
            localFiles.TryGetValue(Path.GetFullPath(S(lpctstrFile)), out int lProjectId) ? lProjectId
                : Fail(ErrNotFound, "Not a local copy of a document", S(lpctstrFile));

        // A new folder beneath lParentId, on its parent's storage
        public static int aaApi_CreateProject(int* plProjectId, int lParentId, char* lpctstrName)
        {
            XElement parent = ById("folder", lParentId);
            if (parent == null)
                return Fail(ErrNotFound, "Folder not found", "No folder " + lParentId);
            string strPath = FolderPath(parent) + "\\" + S(lpctstrName);
            if (FolderByPath(strPath) != null)
                return Fail(ErrExists, "Folder exists", strPath);
            Ds.Add(new XElement("folder", new XAttribute("id", *plProjectId = ++lastId), new XAttribute("path", strPath),
                                           new XAttribute("storageid", (string)parent.Attribute("storageid"))));
            return 1;
        }

        // Documents: each version is a document of its own with the same name; one of them is active
        static string Name(XElement doc) => (string)doc.Attribute("donameext");
        static XElement Doc(int lProjectId, int lDocumentId) =>
            All("document").FirstOrDefault(d => Id(d) == lDocumentId && (int)d.Attribute("projectid") == lProjectId);
        static int NoDoc(int lProjectId, int lDocumentId) =>
            Fail(ErrNotFound, "Document not found", "No document " + lDocumentId + " in folder " + lProjectId);
        static IEnumerable<XElement> Docs(int lProjectId, string strName) =>
            All("document").Where(d => (int)d.Attribute("projectid") == lProjectId && Name(d) == strName);

        public static int aaApi_CreateDocument(int* plDocumentId, int lProjectId, int lApplicationId, int lWorkflowId, int lStateId,
                                               char* lpctstrFile, char* lpctstrDescription, char* lpctstrVersion,
                                               char* lpctstrIsoStyle, char* lpctstrComment)
        {
            string strFile = S(lpctstrFile), strName = Path.GetFileName(strFile);
            if (ById("folder", lProjectId) == null || !File.Exists(strFile))
                return Fail(ErrNotFound, "Folder or file not found", "Folder " + lProjectId + ", file " + strFile);
            if (Docs(lProjectId, strName).Any())
                return Fail(ErrExists, "Document exists", strName + " is in folder " + lProjectId);
            Ds.Add(new XElement("document", new XAttribute("id", *plDocumentId = ++lastId),
                new XAttribute("projectid", lProjectId), new XAttribute("donameext", strName), new XAttribute("active", 1),
                new XAttribute("description", S(lpctstrDescription)), new XAttribute("version", S(lpctstrVersion)),
                new XAttribute("applicationid", lApplicationId), new XAttribute("wrkflwid", lWorkflowId),
                new XAttribute("stateid", lStateId), new XAttribute("isostyle", S(lpctstrIsoStyle)),
                new XAttribute("comment", S(lpctstrComment)), Convert.ToBase64String(File.ReadAllBytes(strFile))));
            return 1;
        }

        public static int aaApi_LinkComponent(int lProjectId, int lDocumentId, char* lpctstrClassName, int lInstanceId)
        {
            XElement doc = Doc(lProjectId, lDocumentId);
            if (doc == null)
                return NoDoc(lProjectId, lDocumentId);
            Ds.Add(new XElement("link", new XAttribute("class", S(lpctstrClassName)), new XAttribute("instance", lInstanceId),
                                        new XAttribute("projectid", lProjectId), new XAttribute("documentid", lDocumentId)));
            return 1;
        }

        public static int aaApi_SelectDocumentsByNameProp(int lProjectId, char* lpctstrName, int lReserved1, int lReserved2, int lReserved3) =>
            Select("document", Docs(lProjectId, S(lpctstrName)).Where(d => (int)d.Attribute("active") == 1));
        public static int aaApi_SelectDocumentVersions(int lProjectId, int lDocumentId)
        {
            XElement doc = Doc(lProjectId, lDocumentId);
            return doc == null ? NoDoc(lProjectId, lDocumentId) : Select("document", Docs(lProjectId, Name(doc)));
        }
        public static int aaApi_GetDocumentNumericProperty(aaAttributeId lPropertyId, int lIndex) => Num("document", Attr(lPropertyId), lIndex);
        public static char* aaApi_GetDocumentStringProperty(aaAttributeId lPropertyId, int lIndex) => Text("document", lPropertyId, lIndex);

        // Writes the document into lpctstrDir (null: the session's working directory) and remembers the local file
        static string Write(XElement doc, string strDir)
        {
            string strFile = Path.Combine(Directory.CreateDirectory(strDir ?? (string)session.Attribute("workdir")).FullName, Name(doc));
            File.WriteAllBytes(strFile, Convert.FromBase64String(doc.Value));
            localFiles[strFile] = (int)doc.Attribute("projectid");
            return strFile;
        }

        static string Fill(char* lptstrBuffer, int lLength, string strValue)
        {
            int n = Math.Min(strValue.Length, lLength - 1);
            for (int i = 0; i < n; i++)
                lptstrBuffer[i] = strValue[i];
            lptstrBuffer[n] = '\0';
            return strValue;
        }

        public static int aaApi_CopyOutDocument(int lProjectId, int lDocumentId, char* lpctstrDir, char* lptstrFile, int lLength)
        {
            XElement doc = Doc(lProjectId, lDocumentId);
            if (doc == null)
                return NoDoc(lProjectId, lDocumentId);
            Fill(lptstrFile, lLength, Write(doc, lpctstrDir == null ? null : S(lpctstrDir)));
            return 1;
        }

        public static int aaApi_CheckOutDocument(int lProjectId, int lDocumentId, char* lpctstrDir, char* lptstrFile, int lLength)
        {
            XElement doc = Doc(lProjectId, lDocumentId);
            if (doc == null)
                return NoDoc(lProjectId, lDocumentId);
            int? lOwnerId = (int?)doc.Attribute("checkedout");
            if (lOwnerId != null && lOwnerId != UserId)
                return Fail(ErrCheckedOut, "Document is checked out", Name(doc) + " is checked out to user " + lOwnerId);
            doc.SetAttributeValue("file", Fill(lptstrFile, lLength, Write(doc, lpctstrDir == null ? null : S(lpctstrDir))));
            doc.SetAttributeValue("checkedout", UserId);
            return 1;
        }

        // Ends the check-out to lUserId; null when the document is not checked out to that user
        static XElement EndCheckOut(int lProjectId, int lDocumentId, int lUserId)
        {
            XElement doc = Doc(lProjectId, lDocumentId);
            if (doc == null || (int?)doc.Attribute("checkedout") != lUserId)
            {
                Fail(ErrNotCheckedOut, "Document is not checked out", "Document " + lDocumentId + " is not checked out to user " + lUserId);
                return null;
            }
            doc.SetAttributeValue("checkedout", null);
            return doc;
        }

        // Check-in: reads the local file back and ends the check-out
        public static int aaApi_PushDocumentToServer(int lFlags, int lProjectId, int lDocumentId, char* lpctstrComment)
        {
            XElement doc = EndCheckOut(lProjectId, lDocumentId, UserId);
            if (doc == null)
                return 0;
            doc.Value = Convert.ToBase64String(File.ReadAllBytes((string)doc.Attribute("file")));
            doc.SetAttributeValue("comment", S(lpctstrComment));
            return 1;
        }

        public static int aaApi_FreeDocument(int lProjectId, int lDocumentId, int lUserId) =>
            EndCheckOut(lProjectId, lDocumentId, lUserId) == null ? 0 : 1;

        // Copies the active documents of a folder and of its sub-folders
        public static int aaApi_CopyOutProject(int lProjectId, char* lpctstrDir)
        {
            XElement root = ById("folder", lProjectId);
            if (root == null)
                return Fail(ErrNotFound, "Folder not found", "No folder " + lProjectId);
            foreach (XElement folder in All("folder").Where(f => (FolderPath(f) + "\\").StartsWith(FolderPath(root) + "\\", StringComparison.OrdinalIgnoreCase)))
            {
                string strDir = Path.Combine(new[] { S(lpctstrDir) }.Concat(FolderPath(folder).Substring(FolderPath(root).Length).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());
                foreach (XElement doc in All("document").Where(d => (int)d.Attribute("projectid") == Id(folder) && (int)d.Attribute("active") == 1))
                    Write(doc, strDir);
            }
            return 1;
        }

        // lDocumentId takes the content of its version lSourceId under a new version string; what it held stays as a version
        public static int aaApi_ActivateDocumentVersion(int lProjectId, int lDocumentId, int lSourceId, char* lpctstrVersion)
        {
            XElement doc = Doc(lProjectId, lDocumentId), source = Doc(lProjectId, lSourceId);
            if (doc == null || source == null || Name(source) != Name(doc))
                return Fail(ErrNotFound, "Version not found", "Document " + lSourceId + " is not a version of " + lDocumentId);
            XElement previous = new XElement(doc);
            previous.SetAttributeValue("id", ++lastId);
            previous.SetAttributeValue("active", 0);
            previous.SetAttributeValue("checkedout", null);
            doc.AddBeforeSelf(previous);
            doc.Value = source.Value;
            doc.SetAttributeValue("version", S(lpctstrVersion));
            return 1;
        }
    }
}
