/*
 * A decorator that adds a "SharedFolders" table to the wrapped result's data set. getSharedFolders
 * asks WMI on the local machine for each share's security setting. It lists the trustees of the
 * share's DACL in Users and Write_Permissions. It then looks up the share's folder in Win32_Share
 * and lists the NTFS rule identities of that folder in acl. appendAdminShares then adds a row for
 * each share whose name ends in $. ShareSecurity only writes similar per-ACE detail to debug
 * output. An exception in getSharedFolders or appendAdminShares drops the table, but the rest of
 * the data set is still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Data;
using System.Security;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;

namespace ServVulnCheck
{
    class SharesCollector : ResultObjectDecor
    {
        public SharesCollector(ResultObject resultToBeDecorated) : base(resultToBeDecorated) { }

        public override System.Data.DataSet getResultDataSet()
        {
            DataSet dataSet = base.getResultDataSet();
            printLog();
            try
            {
                DataTable dataTable = getSharedFolders();
                // The table is filled in place, so admin share rows follow the rows built from
                // share security settings.
                appendAdminShares(dataTable);
                dataSet.Tables.Add(dataTable);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: SharesCollector\n" + e.StackTrace);
            }

            return dataSet;
        }

        private DataTable getSharedFolders()
        {
            //Initialize data table
            DataTable SharedFoldersDT = new DataTable("SharedFolders");
            SharedFoldersDT.Columns.Add("share_name", typeof(String));
            SharedFoldersDT.Columns.Add("abs_path", typeof(String));
            SharedFoldersDT.Columns.Add("acl", typeof(String));
            SharedFoldersDT.Columns.Add("Users", typeof(String));
            SharedFoldersDT.Columns.Add("Write_Permissions", typeof(String));

            //Query and navigate through all shares
            string ServerName = Environment.MachineName;
            // The WMI connection acts with the caller's identity and authenticates every packet.
            ConnectionOptions conOpts = new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.Packet
            };
            ManagementScope scope = new ManagementScope(@"\\" + ServerName + @"\root\cimv2", conOpts);
            scope.Connect();
            // An unconnected scope still yields a table with all five columns and no rows, which
            // the caller adds as usual.
            if (!scope.IsConnected)
            {
                return SharedFoldersDT;
            }
            
            
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope.Path.ToString(), "SELECT * FROM Win32_LogicalShareSecuritySetting");

            foreach (ManagementObject share in searcher.Get())
            {
                InvokeMethodOptions invokeOptions = new InvokeMethodOptions();
                // The method's output holds a security descriptor under "Descriptor". Its DACL is
                // an array of ACE objects, each carrying Trustee, AccessMask and AceType.
                ManagementBaseObject sd = (share.InvokeMethod("GetSecurityDescriptor", null, invokeOptions));
                ManagementBaseObject descriptor = sd["Descriptor"] as ManagementBaseObject;
                // dacl is null when a share has no DACL; such a share lists no trustees.
                ManagementBaseObject[] dacl = descriptor["DACL"] as ManagementBaseObject[];
                string shareName = share["Name"] as string;
                string shareFolderPath = string.Empty;
                string shareFolderName = string.Empty;
                string groupsAndUsersWithAccess = "";
                string groupsAndUsersWithWriteAccess = "";
                string aclAgain = "";
                // Records identities already written to aclAgain, so an identity named by several
                // rules on the folder appears once.
                List<string> aclAgainPaths = new List<string>();
                // Doubling backslashes and escaping single quotes keeps the name inside the WQL
                // string literal; for example, Bob's becomes Bob\'s. A null name becomes an empty
                // string.
                string escapedShareName = (shareName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher queryForPath = new ManagementObjectSearcher("SELECT Path FROM Win32_share WHERE Name = '" + escapedShareName + "'"); 
                // If no Win32_Share has this name, the path stays empty and DirectoryInfo("")
                // throws in the inner try, leaving the acl column empty.
                foreach(ManagementObject shareObj in queryForPath.Get())
                {                    
                    shareFolderPath = (String)shareObj["Path"];
                }
                shareFolderName = share["Name"] as string;
                

                foreach (ManagementBaseObject acl in dacl ?? new ManagementBaseObject[0])
                {                    
                    ManagementBaseObject trustee = acl["Trustee"] as ManagementBaseObject;
                    string userWithAccess = string.Empty; 
                    // The WMI values arrive as boxed numbers; concatenating with "" and parsing
                    // turns them into int.
                    int accessType = int.Parse("" + acl["AccessMask"]);
                    int aceType = int.Parse("" + acl["AceType"]);
                    try
                    {
                        // Comparing the translated SID with S-1-1-0 recognises Everyone whatever
                        // the local account name is. Other trustees are shown as Domain\Name. If
                        // the lookup throws, userWithAccess stays empty and the ACE still adds ",
                        // " to the lists.
                        if (new NTAccount(trustee["Name"] as string).Translate(typeof(SecurityIdentifier)).ToString() == "S-1-1-0")
                        {
                            userWithAccess = "Everyone";
                        }
                        else
                        {
                            userWithAccess = trustee["Domain"] as string + "\\" + trustee["Name"];
                        }
                    }
                    catch (IdentityNotMappedException eg)
                    {
                        System.Diagnostics.Trace.WriteLine("EXCEPTION: SharesCollector: IdentityNotMapped: " + trustee["Name"]);
                    }
                    catch (ArgumentException eg)
                    {
                        // A trustee whose SID no longer resolves, such as a deleted account's,
                        // comes without a name; userWithAccess stays empty as above.
                        System.Diagnostics.Trace.WriteLine("EXCEPTION: SharesCollector: trustee without a name: " + eg.Message);
                    }

                    // Only AceType 0 is listed plainly; every other type is tagged " (denied)".
                    if (aceType == 0)
                    {
                        groupsAndUsersWithAccess += userWithAccess + ", ";

                        // The else-if adds a trustee to the write list at most once per ACE. Mask
                        // 0x1F01FF matches the first test. Mask 0x1301BF gives 0x1301BF & 0x1F01FF
                        // = 0x1301BF, fails the first test and matches the second. Mask 0x1200A9
                        // matches neither test, so that trustee appears only in Users.
                        if ((accessType & 0x1F01FF) == 0x1F01FF)
                            groupsAndUsersWithWriteAccess += userWithAccess + ", ";
                        else if ((accessType & 0x1301BF) == 0x1301BF)
                            groupsAndUsersWithWriteAccess += userWithAccess + ", ";
                    }
                    else
                    {
                        groupsAndUsersWithAccess += userWithAccess + " (denied), ";

                        if ((accessType & 0x1F01FF) == 0x1F01FF)
                            groupsAndUsersWithWriteAccess += userWithAccess + " (denied), ";
                        else if ((accessType & 0x1301BF) == 0x1301BF)
                            groupsAndUsersWithWriteAccess += userWithAccess + " (denied), ";
                    }

                }

                try
                {
                    // This second pass reads the NTFS access rules of the shared folder itself,
                    // including inherited rules, with each identity rendered as an account name.
                    DirectoryInfo shareInfo = new DirectoryInfo(shareFolderPath);
                    DirectorySecurity ls = shareInfo.GetAccessControl(AccessControlSections.Access);
                    foreach (FileSystemAccessRule rule in ls.GetAccessRules(true, true, typeof(NTAccount)))
                    {
                        if (!aclAgainPaths.Contains(rule.IdentityReference.Value))
                        {
                            aclAgainPaths.Add(rule.IdentityReference.Value);
                            // An orphaned account's SID comes back as a SecurityIdentifier, which
                            // translates to itself instead of being looked up as a name.
                            if (rule.IdentityReference.Translate(typeof(SecurityIdentifier)).ToString() == "S-1-1-0")
                            {
                                aclAgain += "Everyone" + ", ";
                            }
                            else
                            {
                                aclAgain += rule.IdentityReference.Value + ", ";
                            }

                        }
                    }
                    
                }
                catch (Exception e)
                {
                    // The row is still written, with aclAgain holding whatever was gathered before
                    // the failure.
                    System.Diagnostics.Trace.WriteLine("ERROR: SharesCollector: GetAccessControl: " + shareFolderPath);

                }

                // Each list keeps a trailing separator when non-empty, for example "Everyone,
                // BUILTIN\Administrators, ".
                SharedFoldersDT.Rows.Add(shareFolderName, shareFolderPath, aclAgain, groupsAndUsersWithAccess, groupsAndUsersWithWriteAccess);
                   
                
               
            }
            return SharedFoldersDT;      
        } 

        /*
        * Appends a DataTable with default Windows admin shares (C$, ADMIN$)
        */
        private DataTable appendAdminShares(DataTable table)
        {
            
            // Enumerates every Win32_Share instance on the local machine, not only those with a
            // security setting.
            ManagementClass m = new ManagementClass(String.Format(@"\\{0}\root\cimv2:Win32_Share", System.Environment.MachineName));
            foreach (ManagementObject adminShare in m.GetInstances())
            {
                //To make sure that this is one of the default shares
                //admin shares all end with $ sign
                //ASSUMPTION = USER HAS NOT DEFINED HIS/HER OWN SHARES WITH $ SIGN AT THE END
                if (((String)adminShare["Name"]).EndsWith("$"))
                {
                    // Four values are given for five columns: name, path, then nulls for acl and
                    // Users. Write_Permissions receives no value.
                    table.Rows.Add(adminShare["Name"], adminShare["Path"], null, null);
                }
            }

            return table;
        }

        /// <summary>
        /// Connects to the named server's root\cimv2 the same way getSharedFolders does, and writes
        /// each share's trustees and access masks to debug output.
        /// </summary>
        private static void ShareSecurity(string ServerName)
        {
            ConnectionOptions conOpts = new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.Packet
            };
            ManagementScope scope = new ManagementScope(@"\\" + ServerName + @"\root\cimv2", conOpts);
            scope.Connect();
            if (!scope.IsConnected)
                System.Diagnostics.Debug.WriteLine("could not connect");
            else
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope.Path.ToString(), "SELECT * FROM Win32_LogicalShareSecuritySetting");
                
                foreach (ManagementObject share in searcher.Get())
                {
                    System.Diagnostics.Debug.WriteLine(share["Name"] as string);
                    InvokeMethodOptions options = new InvokeMethodOptions();
                    ManagementBaseObject sd = (share.InvokeMethod("GetSecurityDescriptor", null, options));
                    ManagementBaseObject  descriptor = sd["Descriptor"] as ManagementBaseObject;
                    ManagementBaseObject[] dacl = descriptor["DACL"] as ManagementBaseObject[];
                    // Each ACE has its own try, so one bad entry is logged and the loop moves on
                    // to the next.
                    foreach (ManagementBaseObject acl in dacl)
                    {
                        try
                        {
                            ManagementBaseObject trustee = acl["Trustee"] as ManagementBaseObject;
                            System.Diagnostics.Debug.WriteLine(trustee["Domain"] as string + "\\" + trustee["Name"] + ": " + acl["AccessMask"] + " " + acl["AceType"]);
                            int accessType = int.Parse("" + acl["AccessMask"]);
                            // These three tests are independent ifs. A mask of 0x1F01FF contains
                            // both 0x1301BF and 0x1200A9, so it prints all three lines, while
                            // 0x1200A9 prints only the last.
                            if ((accessType & 0x1F01FF) == 0x1F01FF)
                                System.Diagnostics.Debug.WriteLine("Permission: Full Control");
                            if ((accessType & 0x1301BF) == 0x1301BF)
                                System.Diagnostics.Debug.WriteLine("Permission: READ and CHANGE");
                            if ((accessType & 0x1200A9) == 0x1200A9)
                                System.Diagnostics.Debug.WriteLine("Permission: READ only");
                            
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Debug.WriteLine("Error: " + e.ToString());
                        }
                    }
                }
            }
        }

        private void printLog()
        {
            System.Diagnostics.Trace.WriteLine("collectingSharedFoldersInfo");
            System.Console.WriteLine("Collecting folder sharing information...");
        }

        /// <summary>
        /// Returns an empty string and does not include the base description.
        /// </summary>
        public override String getDescription()
        {
            return "";
        }
    }
}
