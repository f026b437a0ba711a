/*
 * A decorator that adds three tables, "Users", "Groups" and "LocalgroupAdmins", to the wrapped
 * result's data set. Local accounts come from WMI, with a WinNT directory fallback. Local groups
 * come from the WinNT directory. Creation dates are taken from Security log records gathered
 * through LogRetriever and LogsUGBuilder. Accounts missing from the log get their profile folder's
 * creation time, marked uncertain. Admin and Remote Desktop membership comes from the built-in
 * groups, found by well-known SID, and decides is_admin and rdp_access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Data;
using System.DirectoryServices;
using System.Security.Principal;
using System.IO;
using System.DirectoryServices.AccountManagement;
using System.Management.Instrumentation;

namespace ServVulnCheck
{
    class UsersDataCollector : ResultObjectDecor
    {
        /// <summary>
        /// Maps each account name to (active, lockout). Both values are lowercase "true" or "false"
        /// strings from getUsers, or empty strings when filled by getUsers2.
        /// </summary>
        private Dictionary<String, Tuple<String, String>> users;
        /// <summary>
        /// Local group names; filled by getGroups before the tables are built.
        /// </summary>
        private List<String> groups;

        public UsersDataCollector(ResultObject resultToBeDecorated) : base(resultToBeDecorated) { }

        public override System.Data.DataSet getResultDataSet()
        {
            DataSet dataSet = base.getResultDataSet();
            printLog();

            // getUsers and getGroups must run first, because the loops below read their fields.
            // Any exception inside this try loses all three tables, since they are added to the
            // data set only at the end.
            try
            {
                getUsers();
                getGroups();
                //init tables
                DataTable usersDataTable = new DataTable("Users");
                DataTable groupsDataTable = new DataTable("Groups");
                DataTable localgroupAdminsTable = new DataTable("LocalgroupAdmins");

                // The builder restricts the retrieved list to Security log records with ID 4720 or
                // 4731.
                LogRetriever lr = new LogRetriever();
                lr.evtLogBuilder = new LogsUGBuilder();
                lr.constructLogList();
                List<EvtLog> evtLogLst = lr.getEvtLogLst();

                //Additional infor about users: is_admin, active, locked_out
                string administrator_group_name = new SecurityIdentifier("S-1-5-32-544").Translate(typeof(NTAccount)).Value;
                string rd_users_group_name = new SecurityIdentifier("S-1-5-32-555").Translate(typeof(NTAccount)).Value;
                List<String> rd_users = getGroupMembers(rd_users_group_name.Contains("\\") ? rd_users_group_name.Split('\\')[1] : rd_users_group_name);
                List<String> administrator_users = getGroupMembers(administrator_group_name.Contains("\\") ? administrator_group_name.Split('\\')[1] : administrator_group_name);
                List<String> localgroupAdmins = lstLocalgroupAdmins(administrator_group_name.Contains("\\") ? administrator_group_name.Split('\\')[1] : administrator_group_name);
                
                usersDataTable.Columns.Add("user", typeof(String)); //addng required columns for each datatable
                usersDataTable.Columns.Add("date_created", typeof(DateTime)); //addng required columns for each datatable
                usersDataTable.Columns.Add("is_admin", typeof(Boolean));
                usersDataTable.Columns.Add("active", typeof(String));
                usersDataTable.Columns.Add("lockout", typeof(String));
                usersDataTable.Columns.Add("rdp_access", typeof(Boolean));
                usersDataTable.Columns.Add("date_created_uncertain", typeof(String));

                groupsDataTable.Columns.Add("group", typeof(String));
                groupsDataTable.Columns.Add("date_created", typeof(DateTime));

                localgroupAdminsTable.Columns.Add("entity", typeof(String));

                // Names met in the log, so that the later loops add only the accounts and groups
                // the log did not cover.
                List<String> group_user_logs = new List<String>();
                List<String> group_group_logs = new List<String>();
                //Will contain something like [ [Administrator someDate true true false] , [Guest someDate false true false], ...]
                foreach (EvtLog eventNext in evtLogLst) //group logs
                {

                    if (eventNext.event_id == 4720)
                    {
                        if (eventNext.user != "HomeGroupUser$")
                        { //don't add HomeGroupUser$
                            group_user_logs.Add(eventNext.user);
                            if (users.ContainsKey(eventNext.user))
                            {
                                // A logged name gets a row only if the account still exists in
                                // users, and a name with two 4720 records gets two rows. Only six
                                // values are given, so date_created_uncertain is left unset for
                                // these rows.
                                usersDataTable.Rows.Add(eventNext.user, eventNext.log_time.Value, administrator_users.Contains(eventNext.user),
                                    users[eventNext.user].Item1, users[eventNext.user].Item2, has_rdp_access(eventNext.user, administrator_users, rd_users)); //user present in active directory
                            }
                        }
                    }

                    if (eventNext.event_id == 4731)
                    {
                        group_group_logs.Add(eventNext.user);
                        // Group rows are added for every 4731 record, whether or not the group
                        // still exists.
                        groupsDataTable.Rows.Add(eventNext.user, eventNext.log_time.Value);

                    }
                }

                foreach (var item in users)
                { // users that do not presemt in logs are handled here
                    if (!group_user_logs.Contains(item.Key))
                    {
                        // The profile folder is guessed as a sibling of the current user's
                        // profile. For example, with C:\Users\alice as the profile, account bob is
                        // checked at C:\Users\bob.
                        DateTime? displayed_date = folderCreated(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) + "\\" + item.Key);
                        if (displayed_date != null)
                        {
                            usersDataTable.Rows.Add(item.Key, displayed_date.Value, administrator_users.Contains(item.Key),
                                    item.Value.Item1, item.Value.Item2, has_rdp_access(item.Key, administrator_users, rd_users), "true");
                        }
                        else
                        {
                            // With no folder date, both date_created and date_created_uncertain
                            // are null.
                            usersDataTable.Rows.Add(item.Key, displayed_date, administrator_users.Contains(item.Key),
                                  item.Value.Item1, item.Value.Item2, has_rdp_access(item.Key, administrator_users, rd_users), null);
                        }
                    }

                }

                foreach (String item in groups)
                {// groups that do not presemt in logs
                    if (!group_group_logs.Contains(item))
                    {
                        // Groups with no 4731 record get a row with a null creation date.
                        groupsDataTable.Rows.Add(item, null);
                    }
                }

                // Members come from lstLocalgroupAdmins, which reads the Administrators group
                // through the WinNT directory rather than through getGroupMembers.
                foreach (String entity in localgroupAdmins)
                {
                    
                    localgroupAdminsTable.Rows.Add(entity);
                }

                dataSet.Tables.Add(usersDataTable);
                dataSet.Tables.Add(groupsDataTable);
                dataSet.Tables.Add(localgroupAdminsTable);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: UsersDataCollector\n" + e.StackTrace);
            }
            return dataSet;
        }

        private void printLog()
        {
            System.Diagnostics.Trace.WriteLine("collectingUsers");
            System.Console.WriteLine("Collecting users and groups info...");
        }

        public override String getDescription()
        {
            // Extends the base description rather than replacing it.
            return base.getDescription() + ", UsersCollector";
        }

        private void getGroups()
        {

            groups = new List<String>();
            string machineName = string.Format("WinNT://{0},computer", System.Environment.MachineName);
            using (DirectoryEntry localEntries = new DirectoryEntry(machineName)) //https://msdn.microsoft.com/en-us/library/bcwct6dz(v=vs.110).aspx

            {
                foreach (DirectoryEntry child in localEntries.Children)
                {
                    //checking for groups
                    if (child.SchemaClassName == "Group")
                    {
                        groups.Add(child.Name);
                    }
                    child.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns null when the folder is missing, or when reading its creation time raises an
        /// access or argument error.
        /// </summary>
        private DateTime? folderCreated(String path)
        {
            DateTime? result;
            result = null;
            if (Directory.Exists(path))
            {
                try
                {
                    result = Directory.GetCreationTime(path);
                }
                catch (UnauthorizedAccessException e) { }
                catch (ArgumentException e) { }
            }
            return result;
        }

        private void getUsers()
        {
          
            // Limits the query to accounts whose domain is the machine name, meaning local
            // accounts. The name is escaped for use in a WQL string literal.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_UserAccount WHERE Domain = '" + Environment.MachineName.Replace("\\", "\\\\").Replace("'", "\\'") + "'");

            ManagementObjectCollection coll = searcher.Get();
            users = new Dictionary<String, Tuple<String, String>>();
            foreach (ManagementObject du in coll)
            {
                
                if (du["Name"].ToString() == "HomeGroupUser$")
                {
                    //skip homeGrouUser$
                }
                else users.Add(du["Name"].ToString(), new Tuple<String, String>(negateStrBool(du["Disabled"].ToString()).ToLower(), du["Lockout"].ToString().ToLower()));
                du.Dispose();
            }
            coll.Dispose();
            searcher.Dispose();
            // With no WMI results, the directory-based getUsers2 fills the same dictionary
            // instead.
            if (users.Count == 0) //HomeGroup is enabled. To handle the native admin user, we use a second method for collecting users.
            {
                getUsers2();
            }

        }

        private void getUsers2()
        {
            //Second method for getting users. USed only is HomeGroup is enabled
            String machineName = String.Format("WinNT://{0},computer", System.Environment.MachineName);
            using (DirectoryEntry localEntries = new DirectoryEntry(machineName)) //https://msdn.microsoft.com/en-us/library/bcwct6dz(v=vs.110).aspx

            {
                foreach (DirectoryEntry child in localEntries.Children)
                {
                    if (child.SchemaClassName == "User")
                    {
                        if (child.Name != "HomeGroupUser$")
                        {
                            // Only the name is known here, so active and lockout are empty
                            // strings.
                            users.Add(child.Name, new Tuple<string, string>("", ""));
                        } //No further information. Only user name and date created
                    }
                    child.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps "True" to "False" and "False" to "True"; any other input gives null.
        /// </summary>
        private String negateStrBool(String b)
        {
            if (b == "True")
                return "False";
            else
                if (b == "False")
                return "True";
            else
                return null;
        }

        /// <summary>
        /// GetMembers(true) also expands nested groups. An unknown group makes getGroup return
        /// null, and the resulting NullReferenceException yields an empty list. A COMException
        /// returns the members collected before it.
        /// </summary>
        private List<String> getGroupMembers(String groupName)
        {
            List<String> lstMembers = new List<string>();
            GroupPrincipal grp = getGroup(groupName);
            try
            {
                PrincipalSearchResult<Principal> members = grp.GetMembers(true);

                foreach (Principal p in members)
                {
                    lstMembers.Add(p.Name);
                }
            }
            catch (NullReferenceException e)
            {
                System.Diagnostics.Trace.WriteLine("EXCEPTION: " + groupName + ": no such group");
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                System.Diagnostics.Trace.WriteLine("EXCEPTION: " + groupName + ": could not retrieve group members - access denied");
            }
           
            return lstMembers;
        }


        private GroupPrincipal getGroup(string sGroupName)
        {
            PrincipalContext pc = getPrincipalContext();
            GroupPrincipal grp = GroupPrincipal.FindByIdentity(pc, sGroupName);
            return grp;
        }


        private PrincipalContext getPrincipalContext()
        {
            PrincipalContext ctx = new PrincipalContext(ContextType.Machine);
            return ctx;
        }


        /// <summary>
        /// Admins are counted as having RDP access alongside members of the Remote Desktop Users
        /// group.
        /// </summary>
        private bool has_rdp_access(String user, List<String> admin_users, List<String> rdp_users)
        {

            if (admin_users.Contains(user))
            {
                return true;
            }

            if (rdp_users.Contains(user))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike getGroupMembers, this catches nothing, so a missing group or a failed call ends
        /// UsersDataCollector's whole try block.
        /// </summary>
        private List<string> lstLocalgroupAdmins(String groupName)
        {
            List<string> lstMembers = new List<string>();
            DirectoryEntry path = new DirectoryEntry(@"WinNT://" + System.Environment.MachineName);
            // A null or empty name falls back to "administrators".
            DirectoryEntry groupDirEntry = path.Children.Find(String.IsNullOrEmpty(groupName) ? "administrators" : groupName, "group");
            object members = groupDirEntry.Invoke("members", null);
            foreach (object groupMember in (IEnumerable)members)
            {
                // Each member comes back as a raw directory object; wrapping it in a
                // DirectoryEntry exposes its Name.
                DirectoryEntry member = new DirectoryEntry(groupMember);

                lstMembers.Add(member.Name);
                member.Dispose();
            }
            groupDirEntry.Dispose();
            path.Dispose();
            return lstMembers;
        }
    }
}
