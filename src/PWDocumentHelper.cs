/*
 * Wraps the document and folder operations of the aaApi native layer: check-in, check-out and
 * copy-out, version history and activation, importing a file as a new document, linking a
 * component to a document, folder creation and ID lookups. Project names become IDs through
 * GetProjectID, while workflow and state names are resolved through a PWAdminHelper that each
 * PWDocumentHelper owns. Each operation copies its strings to unmanaged UTF-16 memory, calls the
 * native function, treats a result of 1 as success and otherwise returns aaApi_GetLastErrorId. In
 * most methods a return of 0 means success.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PWProvider;
using static PWProvider.PWApi;
using System.Runtime.InteropServices;

namespace Bentley.OpenPlantSDK.PWApiExt
{
    /// <summary>
    /// Record filled once per version by GetDocumentHistory; state and workflow are held as names,
    /// not IDs.
    /// </summary>
    public class DocumentProps
    {
        public string strDocName;
        public string strDocVersion;
        public string strDocDescription;
        public string strWrkflw;
        public string strState;
           
    };

    /// <summary>
    /// Keeps no state besides its admin helper, so instances are interchangeable.
    /// </summary>
    class PWDocumentHelper
    {
        /// <summary>
        /// Created in the constructor and used for the workflow and state lookups in
        /// GetDocumentHistory and ImportDgnToPW.
        /// </summary>
        PWAdminHelper m_AdminHelperObj;

        public PWDocumentHelper()
        {
            m_AdminHelperObj = new PWAdminHelper();
        }
        //Check-In Doc
        public int CheckInDocument(int lProjectID, int lDocumentID, string strComment)
        {
            // Returns 0 when the push returns 1, otherwise the native error ID. A null comment
            // gives a null pointer, which skips the push and returns whatever error ID is current;
            // the unmanaged comment is freed on both paths.
            unsafe
            {
                IntPtr ptrcomm = Marshal.StringToHGlobalUni(strComment);
                char* pStrComm;
                pStrComm = (char*)ptrcomm.ToPointer();

                if (pStrComm != null)
                {
                    if (1 == aaApi_PushDocumentToServer(2, lProjectID, lDocumentID, pStrComm))
                    {                        
                        Marshal.FreeHGlobal(ptrcomm);
                        return 0;
                    }
                }
                Marshal.FreeHGlobal(ptrcomm);
                return aaApi_GetLastErrorId();
            }
        }

        //Document Revision History
        public int GetDocumentHistory(int lProjectID, int lDocumentID, out List<DocumentProps> listDocProps)
        {
            int lApiError = 0;
            listDocProps = new List<DocumentProps>();
            // The count bounds the loop and i indexes document rows; a zero count records the
            // native error ID and returns an empty list.
            int noOfDocVersions = aaApi_SelectDocumentVersions(lProjectID,lDocumentID);
            if (noOfDocVersions == 0)
                lApiError = aaApi_GetLastErrorId();

            int i;
                            
            for(i=0;i<noOfDocVersions;i++)
            {                
                unsafe
                {
                    DocumentProps docProps = new DocumentProps();
                    int lwrkflwID,lstateID;

                    docProps.strDocName = new string(aaApi_GetDocumentStringProperty(aaAttributeId.DOC_STRINGPROPID_DONAMEEXT, i));

                    docProps.strDocVersion = new string(aaApi_GetDocumentStringProperty(aaAttributeId.DOC_STRINGPROPID_VERSION, i));

                    docProps.strDocDescription = new string(aaApi_GetDocumentStringProperty(aaAttributeId.DOC_STRINGPROPID_DESCRIPTION, i));

                    // GetStateName and GetWorkFlowName make their own select calls between the
                    // document property reads; their return codes are not checked, so an
                    // unresolved ID leaves that name null.
                    lstateID= aaApi_GetDocumentNumericProperty(aaAttributeId.DOC_NUMPROPID_STATEID, i);
                    m_AdminHelperObj.GetStateName(lstateID, out docProps.strState);

                    lwrkflwID = aaApi_GetDocumentNumericProperty(aaAttributeId.DOC_NUMPROPID_WRKFLWID, i);
                    m_AdminHelperObj.GetWorkFlowName(lwrkflwID, out docProps.strWrkflw);
                    listDocProps.Add(docProps);                    
                }                    
            }
            return lApiError;
        }

        //Get Active Document Version
        public int GetActiveDocumentVersion(string strPrjName, string strDocName, out string strVersion)
        {
            // Resolves the project, selects documents by name inside it and reads the version from
            // row 0; returns -1 when no document matches.
            int lApiError = 0;
            strVersion = null;
            unsafe
            {              
                int lProjID = 0;
                // A project lookup error is kept, yet the document select still runs with the ID
                // that came back, and the error is replaced only if that select finds nothing.
                lApiError = GetProjectID(strPrjName, out lProjID);

                IntPtr nativeDocname = Marshal.StringToHGlobalUni(strDocName);
                char* strDocNameNative;
                strDocNameNative = (char*)nativeDocname.ToPointer();

                int noOfDocs = aaApi_SelectDocumentsByNameProp(lProjID, strDocNameNative, 0, 0, 0);
                if (noOfDocs != 0)
                {
                    // When several documents match, row 0 is the one reported.
                    char* versionChar = aaApi_GetDocumentStringProperty(aaAttributeId.DOC_STRINGPROPID_VERSION, 0);
                    strVersion = new string(versionChar);
                }
                else
                    lApiError = -1;

                Marshal.FreeHGlobal(nativeDocname);
                
            }            
            return lApiError;
        }

        //Get project ID
        public unsafe int GetProjectID(string strPrjName, out int lPrjID)
        {
            // Resolves a name path to a project ID; a 0 ID returns the native error ID, otherwise
            // 0. A null name gives a null pointer, which skips both native calls and returns 0
            // with lPrjID 0.
            int error = 0;
            lPrjID = 0;

            IntPtr ptrPrj = Marshal.StringToHGlobalUni(strPrjName);
            char* pStrPrj;
            pStrPrj = (char*)ptrPrj.ToPointer();
            if (pStrPrj != null)
            {
                int projectCountInFolder = aaApi_SelectProjectsByProp(0, pStrPrj, 0, 0);
                int PID = aaApi_GetProjectIdByNamePath(pStrPrj);
                lPrjID = PID;
                if (PID == 0)
                    error = aaApi_GetLastErrorId();
            }
            Marshal.FreeHGlobal(ptrPrj);
            return error;
        }

        //FreeDocument
        public int FreeDocument(int lProjectID, int lDocumentID, int lUserID)
        {
            // Only a native result of 1 maps to 0; any other result returns the native error ID.
            if (1 == aaApi_FreeDocument(lProjectID, lDocumentID, lUserID))
                return 0;
            return aaApi_GetLastErrorId();
        }

        //Get Application List
        public unsafe int GetApplicationList(out Dictionary<int, string> appDictionary)
        {
            // Maps application ID to name for each selected application and returns 1 whatever the
            // count, unlike the 0-on-success rule elsewhere; Dictionary.Add throws
            // ArgumentException if two rows share an ID.
            int i;
            appDictionary = new Dictionary<int, string>();
            int noOfApps = aaApi_SelectAllApplications();
            for (i = 0; i < noOfApps; i++)
            {
                int lAppID = aaApi_GetApplicationNumericProperty(aaAttributeId.APPL_NUMPROPID_ID, i);
                string strAppName = new string(aaApi_GetApplicationStringProperty(aaAttributeId.APPL_STRINGPROPID_NAME, i));
                appDictionary.Add(lAppID, strAppName);
            }
            return 1;
        }

        //Import Design File
        public unsafe int ImportDgnToPW(string strFilePath, string strProjectName, string strWrkflw, string strState,
                                        string strVersion, string strIsoStyle, string strDescription, string strComment,
                                        int lApplicationID, out int lDocID)
        {
            // Resolves the project, then workflow and state only when their names are non-empty,
            // leaving each skipped ID at 0. The first nonzero error ends the chain before any
            // unmanaged memory is allocated: if GetWorkflowID finds no match it returns -1,
            // GetStateID is skipped and -1 is returned.
            int lProjID, lWrkflwID = 0, lStateID = 0, lNewDocID = 0;
            lDocID = 0;
            int lApiError = GetProjectID(strProjectName, out lProjID);
            if (0 == lApiError && !string.IsNullOrEmpty(strWrkflw))
                lApiError = m_AdminHelperObj.GetWorkflowID(strWrkflw, out lWrkflwID);
            if (0 == lApiError && !string.IsNullOrEmpty(strState))
                lApiError = m_AdminHelperObj.GetStateID(strState, out lStateID);
            if (0 != lApiError)
                return lApiError;

            IntPtr ptrFile = Marshal.StringToHGlobalUni(strFilePath);
            IntPtr ptrDesc = Marshal.StringToHGlobalUni(strDescription);
            IntPtr ptrVersion = Marshal.StringToHGlobalUni(strVersion);
            IntPtr ptrIsoStyle = Marshal.StringToHGlobalUni(strIsoStyle);
            IntPtr ptrComment = Marshal.StringToHGlobalUni(strComment);
            // On a native result of 1 the new ID comes back through &lNewDocID and is copied to
            // lDocID; otherwise lDocID stays 0. All five strings are freed below on both paths.
            if (1 == aaApi_CreateDocument(&lNewDocID, lProjID, lApplicationID, lWrkflwID, lStateID, (char*)ptrFile.ToPointer(),
                                          (char*)ptrDesc.ToPointer(), (char*)ptrVersion.ToPointer(),
                                          (char*)ptrIsoStyle.ToPointer(), (char*)ptrComment.ToPointer()))
                lDocID = lNewDocID;
            else
                lApiError = aaApi_GetLastErrorId();
            Marshal.FreeHGlobal(ptrFile);
            Marshal.FreeHGlobal(ptrDesc);
            Marshal.FreeHGlobal(ptrVersion);
            Marshal.FreeHGlobal(ptrIsoStyle);
            Marshal.FreeHGlobal(ptrComment);
            return lApiError;
        }

        //Upload Query File (no workflow)
        public int UploadQuerytoPW(string strFileName, string strProjectName, string strDesc, string strComment, out int lDocID)
        {
            // Imports with no workflow, state, version or style and application ID 0, so both name
            // lookups in ImportDgnToPW are skipped.
            return ImportDgnToPW(strFileName, strProjectName, "", "", "", "", strDesc, strComment, 0, out lDocID);
        }

        //Link OpenPlant Component to Document
        public unsafe int LinkComponentToDocument(string strClassName, int lInstanceID, string strProjectName, int lDocID)
        {
            // Resolves the project by name before linking; a lookup error returns before anything
            // is allocated.
            int lProjID;
            int lApiError = GetProjectID(strProjectName, out lProjID);
            if (0 != lApiError)
                return lApiError;
            IntPtr ptrClass = Marshal.StringToHGlobalUni(strClassName);
            if (1 != aaApi_LinkComponent(lProjID, lDocID, (char*)ptrClass.ToPointer(), lInstanceID))
                lApiError = aaApi_GetLastErrorId();
            Marshal.FreeHGlobal(ptrClass);
            return lApiError;
        }

        //Check-Out Doc
        public int CheckOutDocument(int lProjectID, int lDocumentID, string strWrkDir, ref string strFilePath)
        {
            // The ref parameter is passed on as out, so any incoming value is discarded and
            // strFilePath ends up null on failure.
            return GetDocumentFile(lProjectID, lDocumentID, strWrkDir, true, out strFilePath);
        }

        //Copy-Out Doc
        public int CopyOutDocument(int lProjectID, int lDocumentID, out string strFilePath, string strDestinationDir)
        {
            // Same retrieval as check-out with bCheckOut false, writing into strDestinationDir.
            return GetDocumentFile(lProjectID, lDocumentID, strDestinationDir, false, out strFilePath);
        }

        //Check out or copy out into strDir, or into the session's working directory when strDir is empty
        unsafe int GetDocumentFile(int lProjectID, int lDocumentID, string strDir, bool bCheckOut, out string strFilePath)
        {
            // The buffer holds MAX_PATH_LEN UTF-16 characters, so it takes 2 * 1024 = 2048 bytes,
            // and the character count is what goes to the native call.
            const int MAX_PATH_LEN = 1024;
            int lApiError = 0, lResult;
            strFilePath = null;
            // FreeHGlobal does nothing for IntPtr.Zero, so the free below needs no null check.
            IntPtr ptrDir = string.IsNullOrEmpty(strDir) ? IntPtr.Zero : Marshal.StringToHGlobalUni(strDir);
            IntPtr ptrFile = Marshal.AllocHGlobal(2 * MAX_PATH_LEN);
            char* pStrDir = (char*)ptrDir.ToPointer();
            char* pStrFile = (char*)ptrFile.ToPointer();
            if (bCheckOut)
                lResult = aaApi_CheckOutDocument(lProjectID, lDocumentID, pStrDir, pStrFile, MAX_PATH_LEN);
            else
                lResult = aaApi_CopyOutDocument(lProjectID, lDocumentID, pStrDir, pStrFile, MAX_PATH_LEN);
            // The path is read from the buffer only on success; otherwise strFilePath stays null.
            if (1 == lResult)
                strFilePath = new string(pStrFile);
            else
                lApiError = aaApi_GetLastErrorId();
            Marshal.FreeHGlobal(ptrDir);
            Marshal.FreeHGlobal(ptrFile);
            return lApiError;
        }

        //Set a version as the Active Document
        public unsafe int SetAsActiveDocument(int lProjectID, int lDocumentID, int lSrcVersionDocID, string strNewVersion)
        {
            // Returns 0 when the native call returns 1, otherwise the native error ID; the version
            // string is freed either way.
            int lApiError = 0;
            IntPtr ptrVersion = Marshal.StringToHGlobalUni(strNewVersion);
            if (1 != aaApi_ActivateDocumentVersion(lProjectID, lDocumentID, lSrcVersionDocID, (char*)ptrVersion.ToPointer()))
                lApiError = aaApi_GetLastErrorId();
            Marshal.FreeHGlobal(ptrVersion);
            return lApiError;
        }

        //Create Folder (one level, or several separated by '\') beneath an existing folder
        public unsafe int CreateFolder(string strPrjName, string strFolderPath)
        {
            // Creates path segments one level at a time, each under the folder made by the step
            // before.
            int lParentID, lNewPrjID = 0;
            int lApiError = GetProjectID(strPrjName, out lParentID);
            if (0 != lApiError)
                return lApiError;
            // With "A\\B\\" under parent ID 10, A is created under 10 and B under A's new ID;
            // RemoveEmptyEntries drops trailing and doubled separators, and an empty path creates
            // nothing and returns 0.
            foreach (string strName in strFolderPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                IntPtr ptrName = Marshal.StringToHGlobalUni(strName);
                int lResult = aaApi_CreateProject(&lNewPrjID, lParentID, (char*)ptrName.ToPointer());
                Marshal.FreeHGlobal(ptrName);
                // A failure stops at that level and returns the native error ID; levels already
                // created are left in place.
                if (1 != lResult)
                    return aaApi_GetLastErrorId();
                lParentID = lNewPrjID;
            }
            return lApiError;
        }

        //Get Document ID of the active document of that name
        public unsafe int GetDocumentID(string strPrjName, string strDocName, out int lDocID, out int PID)
        {
            // PID is set from the project lookup even when the document is not found, while lDocID
            // stays 0 on any failure.
            lDocID = 0;
            int lApiError = GetProjectID(strPrjName, out PID);
            if (0 != lApiError)
                return lApiError;
            IntPtr nativeDocname = Marshal.StringToHGlobalUni(strDocName);
            // When more than one document matches, the ID is taken from row 0.
            if (0 != aaApi_SelectDocumentsByNameProp(PID, (char*)nativeDocname.ToPointer(), 0, 0, 0))
                lDocID = aaApi_GetDocumentNumericProperty(aaAttributeId.DOC_NUMPROPID_ID, 0);
            else
                lApiError = aaApi_GetLastErrorId();
            Marshal.FreeHGlobal(nativeDocname);
            return lApiError;
        }
    }
}
