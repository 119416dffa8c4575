/*
 * Wraps native aaApi calls to check the connection, verify credentials, resolve users and groups,
 * and read the active datasource's name, user and password. Strings passed in are copied into
 * unmanaged UTF-16 buffers and freed after the call, while native strings coming back are copied
 * into managed strings. GetUserID resolves names for IsUserConnected and IsUserInGroup.
 * IsValidUser and IsUserInGroup return 1 or 0, and the datasource reads return 0, or -1 when no
 * datasource is active.
 */
using System;
using System.Windows.Forms;
using PWProvider;
using static PWProvider.PWApi;
using System.Runtime.InteropServices;

namespace Bentley.OpenPlantSDK.PWApiExt
{
    class PWAuthenticationHelper
    {
        //To check Server Connection
        public int IsServerConnectionLost()
        {
            return aaApi_IsConnectionLost();
        }

        //To find out whether the user is already connected
        public int IsUserConnected(string strUserName)
        {
            // The name is resolved to a numeric ID first; an unknown name yields ID 0, which is
            // passed on unchanged.
            int uid = GetUserID(strUserName);
            return aaApi_IsUserConnected(uid);
        }


        //Verify User
        public int IsValidUser(string strUserName, string strPassword)
        {            
            unsafe
            {
                IntPtr nativeUserName = Marshal.StringToHGlobalUni(strUserName);
                char* strUserNameNative = (char*)nativeUserName.ToPointer();

                IntPtr nativePwd = Marshal.StringToHGlobalUni(strPassword);
                char* strPasswordNative = (char*)nativePwd.ToPointer();

                // Only a native result of exactly 1 counts as verified; any other value maps to 0.
                bool bRes = (1 == aaApi_VerifyUser(strUserNameNative, strPasswordNative));

                // Both buffers are freed after the call, because StringToHGlobalUni allocations
                // are not garbage collected.
                Marshal.FreeHGlobal(nativeUserName);
                Marshal.FreeHGlobal(nativePwd);

                return (bRes) ? 1 : 0;
            }
        }

        //Get UserID
        public int GetUserID(string strUserName)
        {
            int lUserID = 0;
            unsafe
            {
                IntPtr nativeUserName = Marshal.StringToHGlobalUni(strUserName);
                char* strUserNameNative;
                strUserNameNative = (char*)nativeUserName.ToPointer();

                // Selects users matching the name; the ID is then read from row 0 of that
                // selection, and with no match the method returns 0.
                int noOfUsers = aaApi_SelectUsersByProp(strUserNameNative, 0, 0);

                Marshal.FreeHGlobal(nativeUserName);

                if (noOfUsers != 0)
                    lUserID = aaApi_GetUserNumericProperty(aaAttributeId.USER_NUMPROPID_ID, 0);
            }
            return lUserID;
        }

        public int IsUserInGroup(string strUserName, string strGroupName)
        {
            int lSameFlag = 0;
            int lUserID = GetUserID(strUserName);            
            int i;
            int noOfGroups = aaApi_SelectGroupsByUser(lUserID);
            for (i = 0; i < noOfGroups; i++)
            {
                unsafe
                {
                    char* name = aaApi_GetGroupStringProperty(aaAttributeId.GROUP_STRINGPROPID_NAME, i);
                    // The comparison ignores case through ToUpper, and once a match sets the flag
                    // to 1 it never goes back to 0, so the loop scans all selected groups.
                    lSameFlag = !(string.Compare(strGroupName.ToUpper(), new string(name).ToUpper()) == 0) ? lSameFlag : 1;
                }
            }
            return lSameFlag;
        }

        //Get the user of the active session
        public unsafe int GetCurrentUserName(out string strUserName)
        {
            strUserName = null;
            void* hDatasource = aaApi_GetActiveDatasource();
            if (null == hDatasource)
                return -1;
            strUserName = new string(aaApi_GetDatasourceStringProperty(aaAttributeId.DATASOURCE_STRINGPROPID_USER, hDatasource));
            return 0;
        }

        //Get the active session's datasource, its user name and its password
        public unsafe int GetCurrentDataSourceName(ref string strUserName, out string strDSName, out string strPwdName)
        {
            // When no datasource is active, the out values stay null and the ref user name is left
            // unchanged; otherwise the user name is overwritten.
            strDSName = null;
            strPwdName = null;
            void* hDatasource = aaApi_GetActiveDatasource();
            if (null == hDatasource)
                return -1;
            strDSName = new string(aaApi_GetDatasourceStringProperty(aaAttributeId.DATASOURCE_STRINGPROPID_NAME, hDatasource));
            strUserName = new string(aaApi_GetDatasourceStringProperty(aaAttributeId.DATASOURCE_STRINGPROPID_USER, hDatasource));
            strPwdName = new string(aaApi_GetDatasourceStringProperty(aaAttributeId.DATASOURCE_STRINGPROPID_PASSWORD, hDatasource));
            return 0;
        }
    }
}
