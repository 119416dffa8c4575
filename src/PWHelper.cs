/*
 * Provides the public entry point: a PWHelper logs into a datasource, or attaches to an existing
 * session handle, then forwards most calls to its PWAdminHelper, PWDocumentHelper and
 * PWAuthenticationHelper instances. On the login paths the helpers are created only when login
 * succeeds, so callers must check Connection before any forwarding method, since a failed login
 * leaves those fields null. A few methods call aaApi functions directly for folder lookups,
 * storage checks, working directories, bulk copy-out and error text.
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
    /// Argument bundle for the Post methods; PostPCFtoPW reads only the file path, project name,
    /// DGN version and application ID, and only PostDGNtoPWAndLinkToDocument reads the class name
    /// and instance ID.
    /// </summary>
    public class structDgnToPWArgs
    {
        public string strFilePath;
        public string strWrkflw;
        public string strState;
        public string strDGNVersion;
        public string strIsoStyle;
        public string strDescription;
        public string strProjectName;
        public string strComment;
        public int lApplicationId;
        public string strInstanceClassName;
        public int CompInstanceID;
    }

    public class PWHelper
    {
        private PWAdminHelper m_AdminHelperInst;
        private PWAuthenticationHelper m_AuthHelperInst;
        private PWDocumentHelper m_DocHelperInst;
        /// <summary>
        /// Set to 1 after a successful login; the dialog, user/password and partner paths set 0 on
        /// failure, while the token path and the Login3 branch leave it unchanged.
        /// </summary>
        public int Connection;

        unsafe static void* sessionHandle = null;


        /// <summary>
        /// Initializes the native layer and shows the login dialog; only a return of exactly 1
        /// counts as success.
        /// </summary>
        public unsafe PWHelper()
        {
            aaApi_Initialize(0);
            if (1 == aaApi_LoginDlg(1, 0, 0, 0, 0, 0))
            {
                // Runs right after a successful login and before the helpers are created, the same
                // order used by every login path.
                workspace_Initialize();
                m_AdminHelperInst = new PWAdminHelper();
                m_AuthHelperInst = new PWAuthenticationHelper();
                m_DocHelperInst = new PWDocumentHelper();
                Connection = 1;
            }
            else
            {
                Connection = 0;
            }
        }

        public PWHelper(string strDSName, string strUserName, string strPWD)
        {
            // Delegates to the user/password overload of InitializeWithCredentials.
            this.InitializeWithCredentials(strDSName, strUserName, strPWD);
        }               

        public unsafe PWHelper(UIntPtr session)
        {
            // Attaches to an existing session handle, such as one from GetServerHandle, without
            // initializing or logging in; Connection is not set, so it stays 0 even though the
            // helpers exist.
            aaApi_ActivateDatasourceByHandle((void*)session);            
            m_AdminHelperInst = new PWAdminHelper();
            m_DocHelperInst = new PWDocumentHelper();
            m_AuthHelperInst = new PWAuthenticationHelper();
        }

        /// <summary>
        /// Logs in with a datasource name and security token, treating any nonzero result as
        /// success.
        /// </summary>
        public unsafe void InitializeWithCredentials(string strDSName, string strHostName, string secuToken, UInt32* pProductIds)
        {
            aaApi_Initialize(0);
            IntPtr nativeDSName = Marshal.StringToHGlobalUni(strDSName);
            char* strDSNameNative = (char*)nativeDSName.ToPointer();

            IntPtr nativeToken = Marshal.StringToHGlobalUni(secuToken);
            char* strSecuTokenNat = (char*)nativeToken.ToPointer();
            if (aaApi_LoginWithSecurityToken(strDSNameNative, strSecuTokenNat,0,0,0) != 0)
            {
                workspace_Initialize();
                m_AdminHelperInst = new PWAdminHelper();
                m_AuthHelperInst = new PWAuthenticationHelper();
                m_DocHelperInst = new PWDocumentHelper();
                Connection = 1;
            }
            // Both unmanaged strings are freed after the login call whatever its result.
            Marshal.FreeHGlobal(nativeDSName);
            Marshal.FreeHGlobal(nativeToken);
        }

        public unsafe void InitializeWithCredentials(string strDSName, string strUserName, string strPWD, ValueType ismUserId)
        {
            aaApi_Initialize(0);
            IntPtr nativeDSName = Marshal.StringToHGlobalUni(strDSName);
            char* strDSNameNative = (char*)nativeDSName.ToPointer();

            IntPtr nativeUserName = Marshal.StringToHGlobalUni(strUserName);
            char* strUserNameNative = (char*)nativeUserName.ToPointer();

            IntPtr nativePwd = Marshal.StringToHGlobalUni(strPWD);
            char* strPasswordNative = (char*)nativePwd.ToPointer();

            // The boxed value is copied into unmanaged memory sized by Marshal.SizeOf and read
            // through a _GUID pointer, so ismUserId is expected to be a Guid.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(ismUserId));
            Marshal.StructureToPtr(ismUserId, ptr, true);
            _GUID* ptrUsrId = (_GUID*)ptr.ToPointer();

            // Guid.Empty.Equals is true only for a boxed Guid equal to Guid.Empty, which takes
            // aaApi_Login; any other value, including a non-Guid, takes aaApi_Login3 with the
            // marshalled ID.
            if (Guid.Empty.Equals(ismUserId))
            {
                if (aaApi_Login(0, strDSNameNative, strUserNameNative, strPasswordNative, 0) != 0)
                {
                    workspace_Initialize();
                    m_AdminHelperInst = new PWAdminHelper();
                    m_AuthHelperInst = new PWAuthenticationHelper();
                    m_DocHelperInst = new PWDocumentHelper();
                    Connection = 1;

                }
                else
                {
                    Connection = 0;
                }
            }
            else if (aaApi_Login3(0, strDSNameNative, strUserNameNative, strPasswordNative, 0, ptrUsrId) != 0)
            {
                workspace_Initialize();
                m_AdminHelperInst = new PWAdminHelper();
                m_AuthHelperInst = new PWAuthenticationHelper();
                m_DocHelperInst = new PWDocumentHelper();
                Connection = 1;
            }
            Marshal.FreeHGlobal(nativeDSName);
            Marshal.FreeHGlobal(nativeUserName);
            Marshal.FreeHGlobal(nativePwd);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Plain user/password login that sets Connection to 1 or 0 and frees all three unmanaged
        /// strings afterward.
        /// </summary>
        public unsafe void InitializeWithCredentials(string strDSName, string strUserName, string strPWD)
        {
            aaApi_Initialize(0);
            IntPtr nativeDSName = Marshal.StringToHGlobalUni(strDSName);
            char* strDSNameNative = (char*)nativeDSName.ToPointer();

            IntPtr nativeUserName = Marshal.StringToHGlobalUni(strUserName);
            char* strUserNameNative = (char*)nativeUserName.ToPointer();

            IntPtr nativePwd = Marshal.StringToHGlobalUni(strPWD);
            char* strPasswordNative = (char*)nativePwd.ToPointer();

            if (aaApi_Login(0, strDSNameNative, strUserNameNative, strPasswordNative, 0) != 0)
            {
                workspace_Initialize();
                m_AdminHelperInst = new PWAdminHelper();
                m_AuthHelperInst = new PWAuthenticationHelper();
                m_DocHelperInst = new PWDocumentHelper();
                Connection = 1;
            }
            else
            {
                Connection = 0;
            }
            Marshal.FreeHGlobal(nativeDSName);
            Marshal.FreeHGlobal(nativeUserName);
            Marshal.FreeHGlobal(nativePwd);
        }

        public void InitializeWithPartnerConnectionId(ValueType tmConnTransfer)
        {
            aaApi_Initialize(0);

            // The cast unboxes, so it throws InvalidCastException unless tmConnTransfer holds an
            // int.
            if (aaApi_SetPartnerConnectionExt((int)tmConnTransfer, 0) != 0)
            {
                workspace_Initialize();
                m_AdminHelperInst = new PWAdminHelper();
                m_AuthHelperInst = new PWAuthenticationHelper();
                m_DocHelperInst = new PWDocumentHelper();
                Connection = 1;
            }
            else
            {
                Connection = 0;
                aaApi_GetLastErrorId();
            }
        }

        //Get All User Names
        public int GetAllUserNames(out List<string> listUsers)
        {            
            return (m_AdminHelperInst.GetAllUsers(out listUsers));
        }

        //Get All Workflow Names
        public int GetAllWorkFlowNames(out List<string> listWorkFlows)
        {
            // GetAllWorkFlows returns 0 in every case, so an empty list is the only sign that no
            // workflow exists.
            return m_AdminHelperInst.GetAllWorkFlows(out listWorkFlows) ;
        }

        //Get All State Name
        public int GetAllStateNames(string strWrkFlwName, out List<string> listStates)
        {
            return m_AdminHelperInst.GetAllStates(strWrkFlwName, out listStates);
        }

        //IMPORT DESIGN FILE WITH STANDARDS(COMPONENT)
        public int PostDGNtoPWAndLinkToDocument(structDgnToPWArgs args)
        {
            int lApiError = 0;
            int lDocID = 0;

            lApiError = m_DocHelperInst.ImportDgnToPW(args.strFilePath, args.strProjectName, args.strWrkflw
                                                    , args.strState, args.strDGNVersion, args.strIsoStyle
                                                    , args.strDescription, args.strComment,
                                                    args.lApplicationId, out lDocID);

            // Linking runs only after a successful import, using the new document ID; a link
            // failure returns its error but the imported document remains.
            if(0 == lApiError)
                lApiError = m_DocHelperInst.LinkComponentToDocument(args.strInstanceClassName,
                                                                    args.CompInstanceID, args.strProjectName,
                                                                    lDocID);

            return lApiError;
        }

        //IMPORT DESIGN FILE WITHOUT STANDARDS(NOT COMPONENT)
        public int PostDGNtoPW(structDgnToPWArgs args)
        {
            int lApiError = 0;
            int lDocID = 0;

            // Same import without linking; the new document ID is not passed back to the caller.
            lApiError = m_DocHelperInst.ImportDgnToPW(args.strFilePath, args.strProjectName, args.strWrkflw
                                                    , args.strState, args.strDGNVersion, args.strIsoStyle
                                                    , args.strDescription, args.strComment,
                                                    args.lApplicationId, out lDocID);

            return lApiError;
        }

        public int PostPCFtoPW(structDgnToPWArgs args)
        {
            int lApiError = 0;
            string strEmpty = "";
            int lDocID = 0;

            // Workflow, state, style, description and comment go in empty, so both name lookups in
            // ImportDgnToPW are skipped.
            lApiError = m_DocHelperInst.ImportDgnToPW(args.strFilePath, args.strProjectName, strEmpty, strEmpty, 
                                                      args.strDGNVersion, strEmpty, strEmpty, strEmpty, 
                                                      args.lApplicationId, out lDocID);

            return lApiError;
        }
       
        //Get Document Attributes
        public int GetDocumentHistory(int lProjectID, int lDocumentID, out List<DocumentProps> listDocProps)
        {
            return m_DocHelperInst.GetDocumentHistory(lProjectID, lDocumentID, out listDocProps);
        }

        //CheckOut
        public int CheckOutDocument(int lProjectID, int lDocumentID, string strwrkDir, out string strFilePath)
        {
            // A ref argument must be definitely assigned, hence the null here; the helper replaces
            // it either way.
            strFilePath = null;
            return m_DocHelperInst.CheckOutDocument(lProjectID, lDocumentID, strwrkDir, ref strFilePath);
        }

        //CheckIn
        public int CheckInDocument(int lProjectID, int lDocumentID, string strComment)
        {
            return m_DocHelperInst.CheckInDocument(lProjectID, lDocumentID, strComment);
        }

        //CopyOut
        public int CopyOutDocument(int lProjectID, int lDocumentID, out string strFilePath, string strDestinationDir)
        {
            return m_DocHelperInst.CopyOutDocument(lProjectID, lDocumentID, out strFilePath, strDestinationDir);
        }

        //Set as Active Document
        public int SetAsActiveDocument(int lProjectID, int lDocumentID, int lSrcVersionDocID, string strNewVersion)
        {
            return m_DocHelperInst.SetAsActiveDocument(lProjectID, lDocumentID, lSrcVersionDocID, strNewVersion);
        }

        //Get Active Document Version
        public int GetActiveDocumentVersion(string strPrjName, string strDocName, out string strVersion)
        {
            return m_DocHelperInst.GetActiveDocumentVersion(strPrjName, strDocName, out strVersion);
        }


        public unsafe int IsFolderExists(string strPrjName)
        {
            int lProjectID;
            ////String to Char
            IntPtr ptrPrj = Marshal.StringToHGlobalUni(strPrjName);
            char* pStrPrj;
            pStrPrj = (char*)ptrPrj.ToPointer();
            lProjectID = aaApi_GetProjectIdByNamePath(pStrPrj);
            Marshal.FreeHGlobal(ptrPrj);

            // Returns 1 when the path resolves to an ID other than 0 or -1, otherwise 0.
            if ((lProjectID != -1) && (lProjectID != 0))
            {
                return 1;
            }

            else
            {
                aaApi_GetLastErrorDetail();                
                return 0;
            }
        }

        //To check the project and it's subdir belongs to the same DMS folder
        public int IsStorageValid(string strParentDir, string strSubDir)
        {
            // Returns 1 when both paths report the same storage ID, otherwise 0.
            if (getStorageId(strParentDir) == getStorageId(strSubDir))
                return 1;
            else
                return 0;        
        }

        //Get Storage ID
        public unsafe int getStorageId(string strPath)
        {
            IntPtr ptrPrj = Marshal.StringToHGlobalUni(strPath);
            char* pStrPrj;
            pStrPrj = (char*)ptrPrj.ToPointer();
            int PID = aaApi_GetProjectIdByNamePath(pStrPrj);
            Marshal.FreeHGlobal(ptrPrj);

            // Selecting the project by ID makes it row 0 for the numeric property read that
            // follows.
            aaApi_SelectProject(PID);
            return aaApi_GetProjectNumericProperty(aaAttributeId.PROJECT_NUMPROPID_STORAGEID,0);                       
        }

        //Create new folder
        public int CreateFolder(string strPrjName, string strFolderPath)
        {
            return m_DocHelperInst.CreateFolder(strPrjName, strFolderPath);
        }

        //Get Error Message
        public unsafe string GetErrorMessage()
        {
            // Reads the error text of the native layer, which the helpers report only as an ID.
            return new string(aaApi_GetLastErrorMessage());
        }
        //Get Error Details
        public unsafe string GetErrorDetail()
        {
            return new string(aaApi_GetLastErrorDetail());
        }

        public int GetErrorID()
        {
            return aaApi_GetLastErrorId();
        }


        public int CreateEnvironment(string strEnvName, string strEnvDesc)
        {
            return m_AdminHelperInst.CreateEnvironment(strEnvName, strEnvDesc);
        }

        public int UploadQuerytoPW(string strFileName, string strProjectName, string strDesc,
                               string strComment, out int lDocID)
        {
            return m_DocHelperInst.UploadQuerytoPW(strFileName, strProjectName, strDesc, strComment, out lDocID);

        }

        //Set Working dir
        public unsafe int SetWorkingDirDlg()
        {
            int lRetVal = 0;
            IntPtr ptrTitle;
            char* pTitle;
            // Freed in the finally block even if the dialog call throws; the result is 0 when the
            // dialog returns 1 and 1 otherwise.
            ptrTitle = Marshal.StringToHGlobalUni("~Select Working Directory~");
            pTitle = (char*)ptrTitle.ToPointer();
            try
            {
                if (1 != aaApi_SetWorkingDirectoryDlg(0, pTitle, (uint)aaModes.ASW_LIMITTOUSRLOC))
                    lRetVal = 1;                
            }
            finally
            {
                Marshal.FreeHGlobal(ptrTitle);
            }
            return lRetVal;
        }


        public int IsServerConnectionLost()
        {
            // Goes through the authentication helper, whereas IsConnectionLost below calls the
            // native function directly.
            return m_AuthHelperInst.IsServerConnectionLost();            
        }

        public int IsConnectionLost()
        {
            return aaApi_IsConnectionLost();
        }

        //Get All State Name
        public int GetAllValidStatesName(string strWrkFlwName, string strGroupName, out List<string> listWrkFlws)
        {
            // The out list holds state names, whatever the parameter name says.
            return m_AdminHelperInst.GetAllValidStates(strWrkFlwName, strGroupName, out listWrkFlws);
        }

        public int GetCurrentUser(out string strUserName)
        {
            return m_AuthHelperInst.GetCurrentUserName(out strUserName);
        }

        ///////////////////////
        /// AuthenticationHelper        
        ///////////////////////
        public int IsUserInGroup(string strUserName, string strGroupName)
        {
            return m_AuthHelperInst.IsUserInGroup(strUserName, strGroupName);
        }


        /////////////////////
        /// AdminHelper        
        /////////////////////

        public int ISGroupExist(string strGroupName)
        {
            // Returns the group ID from GetGroupID rather than a flag, with 0 when no name matches
            // ignoring case.
            return m_AdminHelperInst.GetGroupID(strGroupName);
        }

        /////////////////////
        /// DocHelper       
        /////////////////////
        public int GetDocumentID(string strPrjName, string strDocName, out int lDocID, out int PID)
        {
            return m_DocHelperInst.GetDocumentID(strPrjName, strDocName, out lDocID, out PID);
        }

        // Get the current data source name
        // Get the last used username at the same time
        public int GetCurrentDataSourceName(ref string strUserName, out string strDSName, out string strPwdName)
        {
            return m_AuthHelperInst.GetCurrentDataSourceName(ref strUserName, out strDSName, out strPwdName);
        }
        
        public static unsafe UIntPtr GetServerHandle()
        {
            // Static, so it needs no instance; the wrapped handle can be passed to the
            // PWHelper(UIntPtr) constructor.
            UIntPtr hndle = new UIntPtr(aaApi_GetActiveDatasource());
            return hndle;
        }

        #region file and folder methods

        public unsafe int GetProjectID(string folderPath)
        {
            // Unlike PWDocumentHelper.GetProjectID, this returns the ID itself, not an error code.
            IntPtr ptrPrj = Marshal.StringToHGlobalUni(folderPath);
            char* pStrPrj;
            pStrPrj = (char*)ptrPrj.ToPointer();
            int PID = aaApi_GetProjectIdByNamePath(pStrPrj);
            Marshal.FreeHGlobal(ptrPrj);
            return PID;
        }

        public unsafe int GetProjectIDFromDMSFolderName(string dmsFolderName)
        {
            int retVal = -1;
            IntPtr ptrProp = Marshal.StringToHGlobalUni(dmsFolderName);
            char* pStrProp = (char*)ptrProp.ToPointer();
            // Only a count of exactly 1 is accepted, so both zero and several matches give -1.
            int res = aaApi_SelectProjectsByProp(pStrProp, 0, 0, 0);
            if (res == 1)
            {
                retVal = aaApi_GetProjectId(0);
            }
            Marshal.FreeHGlobal(ptrProp);
            return retVal;
        }

        public unsafe int GetProjectIDFromFileName(string FileName)
        {
            IntPtr ptrFile = Marshal.StringToHGlobalUni(FileName);
            char* pStrFile = (char*)ptrFile.ToPointer();
            int PID = aaApi_GetProjectIdFromFileName2(pStrFile);
            Marshal.FreeHGlobal(ptrFile);
            return PID;
        }


        public int FreeDocument(int lProjectID, int lDocumentID, string strUser)
        {
            int uid, retVal;
            // The user name is turned into an ID through the authentication helper before the
            // document is freed.
            uid = m_AuthHelperInst.GetUserID(strUser);
            retVal = m_DocHelperInst.FreeDocument(lProjectID, lDocumentID, uid);
            return retVal;
        }

        public unsafe int SetWorkingDir(string lpctstrPath)
        {
            IntPtr pnative = Marshal.StringToHGlobalUni(lpctstrPath);
            char* pWorkDir = (char*)pnative.ToPointer();
            // Returns 0 when the native call returns nonzero, otherwise -1.
            int lRetCode = -1;
            if (0 != aaApi_SetWorkingDirectory(pWorkDir))
            {
                lRetCode = 0;
            }
            return lRetCode;
        }

        public unsafe int CopyOutMultiDocs(ref string strOutputDir, ref List<int> projIds, ref List<int> docIds, int nItems)
        {
            int i;
            int lRetVal = 0;
            // 500 bytes hold 250 UTF-16 characters, the size passed to each call; the buffer is
            // reused for every document and no paths are returned.
            char* pStrFile = (char*)Marshal.AllocHGlobal(500).ToPointer();
            IntPtr ptrOutputDir = Marshal.StringToHGlobalUni(strOutputDir);
            char* strONative = (char*)ptrOutputDir.ToPointer();
            
            // nItems must not exceed either list's length, or indexing throws
            // ArgumentOutOfRangeException.
            for (i = 0; i < nItems; i++)
            {
                // Counts successes, so the result is a count rather than an error code: three
                // items with the second failing give 2.
                if (0 != aaApi_CopyOutDocument(projIds[i], docIds[i], strONative, pStrFile, 250))
                    lRetVal += 1;
            }
            Marshal.FreeHGlobal(ptrOutputDir);
            return lRetVal;
        }

        //Copy out the whole project
        public unsafe int CopyOutProjectDocs(string pwFolderPath, string localFolderPath)
        {
            int lRetCode;

            IntPtr ptrLocalFolder = Marshal.StringToHGlobalUni(localFolderPath);
            char* strOutputDir = (char*)ptrLocalFolder.ToPointer();

            IntPtr ptrPWFolder = Marshal.StringToHGlobalUni(pwFolderPath);
            int PWprojId = aaApi_GetProjectIdByNamePath((char*)ptrPWFolder.ToPointer());
            Marshal.FreeHGlobal(ptrPWFolder);

            // The native result is returned as is, so 0 means failure here, unlike most methods
            // where 0 means success.
            lRetCode = aaApi_CopyOutProject(PWprojId, strOutputDir);
            if (lRetCode == 0)
                aaApi_GetLastErrorId();

            return lRetCode;
        }
        public int GetApplicationList(out Dictionary<int, string> appDictionary)
        {
            return m_DocHelperInst.GetApplicationList(out appDictionary);
        }
        #endregion

        public unsafe List<string> FindAvailableRepositories()
        {
            // Initializes with the NoChw option and lists datasource names; it uses no helper, so
            // it works even when Connection is 0.
            aaApi_Initialize((uint)aaInitializeInitOptions.aaInitialize_NoChw);
            int lRetVal = aaApi_SelectDatasources();
            List<string> repositories = new List<string>();
            for (int i = 0; i < lRetVal; i++)
            {
                char* name = aaApi_GetDatasourceName(i);
                repositories.Add(new string(name));
            }
            return repositories;
        }
    }
}
