using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PWProvider;
using System.Runtime.InteropServices;

namespace Bentley.OpenPlantSDK.PWApiExt
{
    public class DocumentProps
    {
        public string strDocName;
        public string strDocVersion;
        public string strDocDescription;
        public string strWrkflw;
        public string strState;
           
    };

    class PWDocumentHelper
    {
        PWAdminHelper m_AdminHelperObj;

        public PWDocumentHelper()
        {
            m_AdminHelperObj = new PWAdminHelper();
        }
        //Check-In Doc
        public int CheckInDocument(int lProjectID, int lDocumentID, string strComment)
        {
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

                    char* pDocName;
                    pDocName = aaApi_GetDocumentStringProperty(aaAttributeId.DOC_STRINGPROPID_DONAMEEXT, i);
                    docProps.strDocName = new string(pDocName);

                    char* versionChar;
                    versionChar = aaApi_GetDocumentStringProperty(aaAttributeId.DOC_STRINGPROPID_VERSION, i);
                    docProps.strDocVersion = new string(versionChar);

                    char* descChar;
                    descChar = aaApi_GetDocumentStringProperty(aaAttributeId.DOC_STRINGPROPID_DESCRIPTION, i);                    
                    docProps.strDocDescription = new string(descChar);

                    lstateID= aaApi_GetDocumentNumericProperty(aaAttributeId.DOC_NUMPROPID_STATEID, i);
                    m_AdminHelperObj.GetStateName(lstateID, out docProps.strState);

                    lwrkflwID = aaApi_GetDocumentNumericProperty(aaAttributeId.DOC_NUMPROPID_WRKFLWID, i);
                    m_AdminHelperObj.GetWorkFlowName(lwrkflwID, out docProps.strWrkflw);
                    int DocumentID = aaApi_GetDocumentNumericProperty(aaAttributeId.DOC_NUMPROPID_ID, i);
                    int lProjectId = aaApi_GetDocumentNumericProperty(aaAttributeId.DOC_NUMPROPID_PROJECTID, i);
                    listDocProps.Add(docProps);                    
                }                    
            }
            return lApiError;
        }

        //Get Active Document Version
        public int GetActiveDocumentVersion(string strPrjName, string strDocName, out string strVersion)
        {
            int lApiError = 0;
            strVersion = null;
            unsafe
            {              
                int lProjID = 0;
                lApiError = GetProjectID(strPrjName, out lProjID);

                IntPtr nativeDocname = Marshal.StringToHGlobalUni(strDocName);
                char* strDocNameNative;
                strDocNameNative = (char*)nativeDocname.ToPointer();

                int noOfDocs = aaApi_SelectDocumentsByNameProp(lProjID, strDocNameNative, 0, 0, 0);
                if (noOfDocs != 0)
                {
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
            if (1 == aaApi_FreeDocument(lProjectID, lDocumentID, lUserID))
                return 0;
            return aaApi_GetLastErrorId();
        }

        //Get Application List
        public unsafe int GetApplicationList(out Dictionary<int, string> appDictionary)
        {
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
    }
}
