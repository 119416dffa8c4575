/*
 * Looks up workflow, state, user and group records through the aaApi native layer, turning names
 * into IDs and IDs back into names, and creates environments. Each lookup first calls a select
 * function that returns a row count, then reads rows by index with the matching property getter,
 * so an index is only meaningful against the select call just before it. Most methods return 0 on
 * success, -1 when a name is not found, or the value of aaApi_GetLastErrorId, and pass results out
 * through out parameters. Strings bound for native code are copied into unmanaged UTF-16 memory
 * with Marshal.StringToHGlobalUni.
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
    /// Has no fields, so each call depends only on its arguments and the current native session;
    /// PWDocumentHelper and PWHelper each create their own instance.
    /// </summary>
    class PWAdminHelper
    {
        //Get States
        public int GetStateID(string strStateName, out int lStateID)
        {
            // Scans every state and takes the first whose name equals strStateName under the
            // culture-aware, case-sensitive CompareTo. On a match it returns 0 with the state ID;
            // when nothing matches it returns -1 with lStateID left at 0.
            int count = 0, lApiError = 0, i = 0;
            lStateID = 0;
            // A null strStateName gives IntPtr.Zero here, which the null-pointer check below
            // catches, returning 0 with lStateID 0.
            IntPtr pStateName = Marshal.StringToHGlobalUni(strStateName);                       
            unsafe
            {
                char* pStateNameNative;
                pStateNameNative = (char*)pStateName.ToPointer();

                if (null == pStateNameNative)
                {
                    Marshal.FreeHGlobal(pStateName);
                    return 0;
                }
                else
                {
                    // The count bounds the loop, and both the name getter and aaApi_GetStateId
                    // read row i of this selection.
                    count = aaApi_SelectAllStates();

                    // The error ID kept here when nothing was selected is replaced by -1 on the
                    // not-found path below, because an empty selection can never match.
                    if (0 == count)
                        lApiError = aaApi_GetLastErrorId();

                    for (i = 0; i < count; i++)
                    {
                        char* propStateName;
                        propStateName = aaApi_GetStateStringProperty(aaAttributeId.STATE_STRINGPROPDID_NAME, i);                        

                        if (null != propStateName)
                        {
                            // The first matching row wins, so among states sharing a name only the
                            // lowest index is returned.
                            if (0 == strStateName.CompareTo(new string(propStateName)))
                            {
                                lStateID = aaApi_GetStateId(i);
                                return lApiError;
                            }
                        }                            
                       
                    }
                    // Reached only when no row matched, including the empty-selection case.
                    lApiError = -1;
                }
                                   
            }
            return lApiError;
        }
        

        //Get Workflow
        public int GetWorkflowID(string strWorkflow, out int lwrkflwID)
        {
            // Same scan as GetStateID, for workflows: returns 0 with the first matching ID, or -1
            // both as the result and in lwrkflwID when nothing matches.
            int i = 0, nNoOfWrkFlws = 0;
            unsafe
            {
                nNoOfWrkFlws = aaApi_SelectAllWorkflows();

                for(i=0;i<nNoOfWrkFlws;i++)
                {
                    char* name = aaApi_GetWorkflowStringProperty(aaAttributeId.WRKFLW_STRINGPROPID_NAME, i);
                    // Rows whose name pointer is null are skipped rather than compared.
                    if ((name != null) && (strWorkflow.CompareTo(new string(name))==0))
                    {
                        lwrkflwID = aaApi_GetWorkflowId(i);
                        return 0;
                    }
                }
                lwrkflwID = -1;
            }
            return -1;
        }

        public int GetAllWorkFlows(out List<string> listWrkFlws)
        {
            listWrkFlws = new List<string>();
            // lApiError holds the workflow count here, not an error code, and serves as the loop
            // bound.
            int lApiError = aaApi_SelectAllWorkflows();

            // Zero workflows becomes -1, so the loop runs no times and the list stays empty; the
            // method returns 0 in every case.
            if (0 == lApiError)
                lApiError = -1;
            
            int i;
            for (i = 0; i < lApiError; i++)
            {
                unsafe
                {
                    string sWrkflwName = new string(aaApi_GetWorkflowStringProperty(aaAttributeId.WRKFLW_STRINGPROPID_NAME, i));
                    listWrkFlws.Add(sWrkflwName);
                }                
            }
            return 0;
        }

        public int GetAllStates(string strWrkFlwName, out List<string> listStates)
        {
            // Finds the first workflow named strWrkFlwName and lists the names of the states
            // selected for its ID. Returns 0 once a workflow matches, even when it has no states,
            // and -1 with an empty list when none matches.
            int i, j, noOfWrkFlws, lWrkFlwID;
            string name;
            listStates = new List<string>();
            unsafe
            {
                noOfWrkFlws = aaApi_SelectAllWorkflows();
                for (i = 0; i < noOfWrkFlws; i++)
                {
                    name = new string(aaApi_GetWorkflowStringProperty(aaAttributeId.WRKFLW_STRINGPROPID_NAME, i));
                    if (0 == strWrkFlwName.CompareTo(name))
                    {
                        // The ID is read while row i still indexes the workflow selection; the
                        // method returns right after the state loop, so no workflow row is read
                        // after the state select.
                        lWrkFlwID = aaApi_GetWorkflowNumericProperty(aaAttributeId.WRKFLW_NUMPROPID_ID, i);
                        int lNoOfStates = aaApi_SelectStatesByWorkflow(lWrkFlwID);
                        for(j = 0; j < lNoOfStates; j++)
                        {
                            // Here j indexes the state selection made for this workflow ID.
                            listStates.Add(new string(aaApi_GetStateStringProperty(aaAttributeId.STATE_STRINGPROPDID_NAME, j)));
                        }
                        return 0;
                    }
                }
            }
            return -1;
                      
        }

        //Get All Users
        public int GetAllUsers(out List<string> listUsers)
        {
            // lApiError is never changed, so the result is 0 when at least one user was selected
            // and -1 when the selection returned 0.
            int lApiError = 0;
            int i;
            listUsers = new List<string>();
            int noOfUsers = aaApi_SelectAllUsers();
            for (i = 0; i < noOfUsers; i++)
            {
                unsafe
                {
                    string userName = new string(aaApi_GetUserStringProperty(aaAttributeId.USER_STRINGPROPID_NAME, i));
                    listUsers.Add(userName);
                }
            }
            if (0 == noOfUsers)
                return -1;
            else
                return lApiError;
        }

        public int GetStateName(int lStateID, out string strStateName)
        {
            // Selecting one state by ID makes it row 0, so its name is read from index 0; on
            // failure strStateName stays null and the native error ID is returned.
            int lApiError = 0;
            strStateName = null;
            unsafe
            {
                if (0 != aaApi_SelectState(lStateID))
                {
                    strStateName = new string(aaApi_GetStateStringProperty(aaAttributeId.STATE_STRINGPROPDID_NAME, 0));
                }
                else
                    lApiError = aaApi_GetLastErrorId();
            }
            return lApiError;
        }

        public int GetWorkFlowName(int lWrkFlwID, out string strWorkFlowName)
        {
            // Selecting one workflow by ID makes it row 0; on failure strWorkFlowName stays null
            // and the native error ID is returned.
            int lApiError = 0;
            strWorkFlowName = null;
            unsafe
            {
                if (0 != aaApi_SelectWorkflow(lWrkFlwID))
                {
                    strWorkFlowName = new string(aaApi_GetWorkflowStringProperty(aaAttributeId.WRKFLW_STRINGPROPID_NAME, 0));
                }
                else
                    lApiError = aaApi_GetLastErrorId();
            }
            return lApiError;
        }

        public int GetAllValidStates(string strWrkFlwName, string strGroupName, out List<string> listStates)
        {
            // Like GetAllStates, but keeps a state only if the group has at least one
            // access-control item of type TRANSFERIN or FROMSTATE for that workflow and state.
            int i, j, noOfWrkFlws, lWrkFlwID, lGroupID;
            string name;
            listStates = new List<string>();
            unsafe
            {
                noOfWrkFlws = aaApi_SelectAllWorkflows();
                // Resolved once before the loop; an unknown group gives 0, which is passed on
                // unchanged as the group filter.
                lGroupID = GetGroupID(strGroupName);
                for (i = 0; i < noOfWrkFlws; i++)
                {
                    name = new string(aaApi_GetWorkflowStringProperty(aaAttributeId.WRKFLW_STRINGPROPID_NAME, i));
                    if (0 == strWrkFlwName.CompareTo(name))
                    {
                        lWrkFlwID = aaApi_GetWorkflowNumericProperty(aaAttributeId.WRKFLW_NUMPROPID_ID, i);
                        int lNoOfStates = aaApi_SelectStatesByWorkflow(lWrkFlwID);
                        for (j = 0; j < lNoOfStates; j++)
                        {
                            string strStateName;
                            char* ptr;
                            // The name pointer and state ID for row j are both read before the two
                            // access-control selects, and the name becomes a string only if the
                            // state qualifies.
                            ptr = aaApi_GetStateStringProperty(aaAttributeId.STATE_STRINGPROPDID_NAME, j);
                            int lStateID = aaApi_GetStateNumericProperty(aaAttributeId.STATE_NUMPROPID_ID, j);
                            int noOfTransInPossible = aaApi_SelectAccessControlItems(aaModifyType.TRANSFERIN, 0, 0, lWrkFlwID, lStateID, aaSecurityClass.WITHGROUP, lGroupID);
                            int noOfTransPossible = aaApi_SelectAccessControlItems(aaModifyType.FROMSTATE, 0, 0, lWrkFlwID, lStateID, aaSecurityClass.WITHGROUP, lGroupID);
                            // For example, a state with 0 TRANSFERIN items and 2 FROMSTATE items
                            // is kept, while one with 0 and 0 is dropped.
                            if (noOfTransInPossible > 0 || noOfTransPossible > 0)
                            {
                                strStateName = new string(ptr);
                                listStates.Add(strStateName);
                            }
                        }
                        return 0;
                    }
                }
            }

            return -1;
        }

        public int GetGroupID(string strGroupName)
        {
            // Returns the ID of the first group whose name matches after both sides are
            // upper-cased with the current culture, or 0 when none does; callers use the result as
            // an ID, not an error code.
            int lGroupID = 0;
            int i;
            int noOfGroups = aaApi_SelectAllGroups();
            for (i = 0; i < noOfGroups; i++)
            {
                unsafe
                {
                    string name = new string(aaApi_GetGroupStringProperty(aaAttributeId.GROUP_STRINGPROPID_NAME, i));
                    if (0 == strGroupName.ToUpper().CompareTo(name.ToUpper()))
                    {
                        lGroupID = aaApi_GetGroupNumericProperty(aaAttributeId.GROUP_NUMPROPID_ID, i);
                        return lGroupID;
                    }
                }
            }
            return lGroupID;
        }

        //Create Environment
        public int CreateEnvironment(string strEnvName, string strEnvDesc)
        {
            // Only a native result of exactly 1 counts as success, otherwise the native error ID
            // is returned; both unmanaged strings are freed whatever the outcome.
            int lApiError = 0;
            IntPtr ptrName = Marshal.StringToHGlobalUni(strEnvName);
            IntPtr ptrDesc = Marshal.StringToHGlobalUni(strEnvDesc);
            unsafe
            {
                if (1 != aaApi_CreateEnvironment((char*)ptrName.ToPointer(), (char*)ptrDesc.ToPointer()))
                    lApiError = aaApi_GetLastErrorId();
            }
            Marshal.FreeHGlobal(ptrName);
            Marshal.FreeHGlobal(ptrDesc);
            return lApiError;
        }
    
    }
}
