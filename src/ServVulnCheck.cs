/*
 * Gathers a Windows host snapshot and login-audit results into one DataSet by stacking decorators
 * around a ResultObject. ConcreteResultObject sits innermost and creates an empty DataSet. Every
 * decorator's getResultDataSet first asks the object it wraps for that set and then appends its
 * own tables, so tables appear in wrapping order, and getDescription builds a comma list the same
 * way. SystemInfoCollector reads registry keys, environment variables, network interfaces and the
 * Active Directory domain, and turns each failed probe into a trace line and an empty cell.
 * LoginAudit holds event-log lists and four stats tables that a LoginAuditBuilder fills step by
 * step, in the fixed order that LoginAuditLogsDirector.constructLoginAudit calls them.
 */
using ServVulnCheck;
namespace ServVulnCheck { using System; /// <summary>
///  Collects basic system information (OS, interfaces, UAC, temp
///  folder, IE ESC, RDP ports, domain) and appends it as tables
///  to the decorated result.
///  
///  The pattern used here is ResultObjectDecor:
///          ConcreteResultObject object, to manage the parent 
///                                       constructor parameter,
///          ResultObjectDecor abstract, the template for
///          SystemInfoCollector object and its other children
///          
///  This pattern makes the code able to log what it does
///  besides doing extra things without modifying existing code.
///  It also applies nicely to the constructor parameter layer.
/// </summary>
internal class SystemInfoCollector : ResultObjectDecor
{
    /// <summary>
    /// Wraps another ResultObject, and that inner chain runs first whenever a DataSet is requested
    /// from this collector.
    /// </summary>
    public SystemInfoCollector(ResultObject resultToBeDecorated) : 
            base(resultToBeDecorated) { }
    public override System.Data.DataSet getResultDataSet() 
    {
        // Calling the wrapped object first lets the inner chain create or extend the DataSet, so
        // this collector's tables are appended after the inner ones.
        System.Data.DataSet stateSet = base.getResultDataSet();
        printLog();
        // A new table is made on every call, so repeated calls never try to reuse a table already
        // owned by an earlier DataSet.
        System.Data.DataTable stateTable = 
            new System.Data.DataTable("SystemInfo");
        // These eleven columns must stay in the same order as the values in the row added at the
        // end, because Rows.Add with an object array fills columns by position.
        stateTable.Columns.Add("OSName", typeof(String));
        stateTable.Columns.Add("ComputerName", typeof(String));
        stateTable.Columns.Add("uac", typeof(String));
        stateTable.Columns.Add("temp_folder", typeof(String));
        stateTable.Columns.Add("temp_folder_default", typeof(String));
        stateTable.Columns.Add("IEesc_admins", typeof(String));
        stateTable.Columns.Add("IEesc_users", typeof(String));
        stateTable.Columns.Add("rdp_port_a", typeof(String));
        stateTable.Columns.Add("rdp_port_b", typeof(String));
        stateTable.Columns.Add("domain", typeof(String));
        stateTable.Columns.Add("domain_name_full", typeof(String));

        String hostname = System.Environment.MachineName;
        String domainname = System.Environment.UserDomainName;

        // Each probe below starts from a default and sits in its own try, so one failing lookup
        // blanks only its own column and the remaining probes still run.
        String osname = String.Empty;
        try
        {
            osname = getOsInfo();
        }
        catch (System.Exception be) 
        { 
            System.Diagnostics.Trace.WriteLine("ERROR: " +
                    "SystemInfoCollector: getOsInfo\n" + 
                                                be.StackTrace); 
        }

        // Stays null if enumerating interfaces throws, and the interface table is then left out of
        // the DataSet instead of being added half-filled.
        System.Data.DataTable     ifcTable = null;
        try
        {
            ifcTable = getIfcInfo();
        }
        catch (System.Exception be)
        {
            System.Diagnostics.Trace.WriteLine("ERROR: " + 
                    "SystemInfoCollector: getIfcInfo\n" + 
                                              be.StackTrace);
        }

        String uac_val = String.Empty;
        try
        {
            uac_val = getUAClvl();
        }
        catch (System.Exception be) 
        { 
            System.Diagnostics.Trace.WriteLine("ERROR: " +
                    "SystemInfoCollector: getUAClvl\n" + 
                                                be.StackTrace); 
        }

        String temp_folder = String.Empty;
        // Stays null if the environment read throws, unlike temp_folder, which starts empty.
        String temp_folder_default = null;
        try
        {
            String temp_folder_windir = 
                System.Environment.GetEnvironmentVariable("windir");
            temp_folder = 
                System.Environment.GetEnvironmentVariable
                    ("TEMP", 
                        System.EnvironmentVariableTarget.Machine);

            String temp_folder_default_rhs = 
                System.IO.Path.GetFileName(temp_folder);
            // Compares the machine-level TEMP path with windir plus TEMP's last path segment,
            // case-sensitively. Example: windir C:\Windows and TEMP C:\Windows\Temp give
            // C:\Windows\Temp on both sides, so "true". With TEMP D:\Temp the left side is
            // C:\Windows\Temp, so "false". If TEMP is unset, GetFileName returns null, the left
            // side still holds text, and the result is "false".
            if (temp_folder_windir + "\\" + temp_folder_default_rhs == 
                                                                   temp_folder)
                temp_folder_default = "true"; 
            else
                temp_folder_default = "false";
        }
        catch (System.Exception be) 
        {
            System.Diagnostics.Trace.WriteLine("ERROR: " +
                     "SystemInfoCollector: " +
                     "GetEnvironmentVariable\n" + be.StackTrace);
        }

        // Both arrays start as two empty strings, so the row can always index [0] and [1] even
        // when the getter throws before returning.
        String[] ieescflags = new String[] { String.Empty, 
                                             String.Empty };
        String[] rdpports = new String[] { String.Empty, 
                                           String.Empty };
        try
        {
            // IESECAdmins & IESECUsers
            /** IE ESC:
             * {A509B1A8-37EF-4b3f-8CFC-4F3A74704073}
             * = Admins
             * {A509B1A7-37EF-4b3f-8CFC-4F3A74704073}
             * = Users
             */
            ieescflags = getIEesc();
        }
        catch (System.Exception be)
        {
            System.Diagnostics.Trace.WriteLine("ERROR: " +
                    "SystemInfoCollector: getIEesc\n" + 
                                                be.StackTrace);
        }

        try
        {
            // RDP ports A B
            rdpports = getRdpPort();
        }
        catch (System.Exception be)
        {
            System.Diagnostics.Trace.WriteLine("ERROR: " +
                    "SystemInfoCollector: getRdpPort\n" + 
                                                be.StackTrace);
        }

        String domain_name_full = String.Empty;
        try
        {
            // A machine that is not in a domain raises ActiveDirectoryObjectNotFoundException,
            // which leaves the column empty without writing a trace line. Any other failure is
            // traced and also leaves it empty.
            domain_name_full = System.DirectoryServices.
                ActiveDirectory.Domain.GetComputerDomain().Name;
        }
        catch (System.DirectoryServices.ActiveDirectory.
               ActiveDirectoryObjectNotFoundException)
        {
            // console response unnecessary because
            // appearance is similar to gpresult
            domain_name_full = String.Empty;
        }
        catch (System.Exception be)
        {
            System.Diagnostics.Trace.WriteLine("ERROR: " +
                     "SystemInfoCollector: " +
                     "GetComputerDomain\n" + be.StackTrace);
        }

        // The domain column compares UserDomainName with MachineName case-insensitively and stays
        // empty when they match, as with a local account. Example: host PC01 with domain pc01
        // gives an empty cell, while domain CORP with host PC01 gives CORP.
        stateTable.Rows.Add(new object[] {
            osname, hostname, uac_val, temp_folder, temp_folder_default,
            ieescflags[0], ieescflags[1], rdpports[0], rdpports[1],
                (domainname.ToLower() == hostname.ToLower() ? 
                        String.Empty : domainname),
            domain_name_full
                });
        // The system table is added before the interface table, so its position in the set is the
        // same whether or not interfaces were read.
        stateSet.Tables.Add(stateTable);

        if (ifcTable != null)
            stateSet.Tables.Add(ifcTable);

        return stateSet;
    }
    /// <summary>
    /// Writes a trace marker and a console progress line, after the inner chain has already done
    /// its own logging.
    /// </summary>
    private void printLog() 
    {
        System.Diagnostics.Trace.WriteLine("collectingSystemInfo");
        System.Console.WriteLine("Collecting OS info...");
    }
    public override string getDescription() 
    {
        // Appends to the inner description, so the comma list reads from the innermost "list
        // begin" outward.
        return base.getDescription() + ", SystemInfoCollector";
    }
    private String getOsInfo()
    {
        // OpenSubKey returns null when the key is absent, so the next line throws and the caller
        // leaves the OS name empty. A present key without ProductName makes GetValue return null,
        // and the cast passes that null on.
        Microsoft.Win32.RegistryKey cvKey = 
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey
            ("Software\\Microsoft\\Windows NT\\CurrentVersion");
        String osname = (String)cvKey.GetValue("ProductName");
        cvKey.Close();
        return osname;
    }
    private System.Data.DataTable getIfcInfo()
    {
        // Adds one row per unicast address, so an interface with several addresses appears several
        // times and one with none does not appear at all.
        System.Data.DataTable ifcTable = 
            new System.Data.DataTable("Interfaces");
        ifcTable.Columns.Add("ip_addr", typeof(String));
        ifcTable.Columns.Add("subnet_mask", typeof(String));
        ifcTable.Columns.Add("ifc_name", typeof(String));

        foreach (System.Net.NetworkInformation.NetworkInterface ni in
            System.Net.NetworkInformation.NetworkInterface.
            GetAllNetworkInterfaces())
        {
            // Interfaces whose name starts with "isatap", matched case-sensitively, are skipped
            // along with all their addresses.
            if (ni.Name.StartsWith("isatap"))
                continue;

            System.Net.NetworkInformation.IPInterfaceProperties ipp = 
                ni.GetIPProperties();
            foreach (System.Net.NetworkInformation.
                UnicastIPAddressInformation uip in ipp.UnicastAddresses
                )
            {
                if (uip.IPv4Mask != null && 
                    !uip.Address.ToString().Contains(":"))
                    ifcTable.Rows.Add(new object[] { 
                        uip.Address.ToString(), 
                        uip.IPv4Mask.ToString(), 
                        ni.Name });
                else
                    ifcTable.Rows.Add(new object[] { 
                        uip.Address.ToString(), 
                        String.Empty,
                        ni.Name });
            }
        }
        return ifcTable;
    }
    private String getUAClvl()
    {
        Microsoft.Win32.RegistryKey key = 
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System");                    
        // Only an EnableLUA value of "0" reports "off"; any other value reports "on". If the key
        // or the value is missing, this throws, and the caller leaves the uac column empty; the
        // using closes the key then too.
        using (key)
        if (key.GetValue("EnableLUA").ToString() == "0")
        {
            key.Close();
            return "off";
        }
        else
        {
            key.Close();
            return "on";
        }
    }
    private String[] getIEesc()
    {
        // Index 0 comes from the first key below and index 1 from the second, matching the
        // IEesc_admins and IEesc_users columns in the row.
        String[] retVal = new String[2];
        String reg = String.Empty;

        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{A509B1A8-37EF-4b3f-8CFC-4F3A74704073}");
        Microsoft.Win32.RegistryKey key2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{A509B1A7-37EF-4b3f-8CFC-4F3A74704073}");

        // A missing key reports "disabled". A present key without IsInstalled makes GetValue
        // return null, ToString then throws, and the caller keeps both flags empty. Only the text
        // "1" counts as "enabled"; 0 or any other value becomes "disabled".
        if ( key != null )
        {
            reg = key.GetValue("IsInstalled").ToString();
            if (reg == "1")
                retVal[0] = "enabled";
            else
                retVal[0] = "disabled";
            key.Close();
        }
        else
            retVal[0] = "disabled";

        // Applies the same rules as the first key; a throw here also discards the first flag,
        // because the array is never returned.
        if (key2 != null)
        {
            reg = key2.GetValue("IsInstalled").ToString();
            if (reg == "1")
                retVal[1] = "enabled";
            else
                retVal[1] = "disabled";
            key2.Close();
        }
        else
            retVal[1] = "disabled";

        return retVal;
    } // getIESC
    private String[] getRdpPort()
    {
        // Index 0 holds the RDP-Tcp WinStation port and index 1 the rdpwd Tds tcp port, matching
        // the rdp_port_a and rdp_port_b columns.
        String[] retVal = new String[2];
        Microsoft.Win32.RegistryKey key = 
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Terminal Server\\WinStations\\RDP-Tcp"
        );
        Microsoft.Win32.RegistryKey key2 = 
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Terminal Server\\Wds\\rdpwd\\Tds\\tcp"
        );
        // If either key or either PortNumber value is missing, this throws, and the caller leaves
        // both port columns empty because nothing is returned. An integer value comes back as its
        // decimal text.
        retVal[0] = key.GetValue("PortNumber").ToString();
        retVal[1] = key2.GetValue("PortNumber").ToString();
        key.Close();
        key2.Close();
        return retVal;
    }
}
}
namespace ServVulnCheck { using System; /// <summary>
///  This baseResultObject class is intended to help stucture the 
///  whole thing,
///  Basically its final role is to log exactly what it does, 
///  and to be defined as the base constructor argument.
/// </summary>
internal class ConcreteResultObject : ResultObject
{
    /// <summary>
    /// Every call returns a new, empty DataSet named "BaseDataSet" for the decorators above to
    /// fill. Nothing is cached, so each request rebuilds the output of the whole chain.
    /// </summary>
    public System.Data.DataSet getResultDataSet() 
    {
        printLog();
        return new System.Data.DataSet("BaseDataSet");
    }
    public string getDescription() 
    {
        // "list begin" is the first item of the comma list that each decorator appends to.
        return "list begin";
    }
    public void printLog() 
    {
        System.Diagnostics.Trace.WriteLine("createStatsDataSet");
    }
}
}
namespace ServVulnCheck { using System; using System.Collections.Generic; using System.Linq; /// <summary>
///  This class just deals with appending tables.
///  getResultDataSet() and getDescription() methods
///  are designed as inherits in ResultObjectDecor and its children.
/// </summary>
internal abstract class ResultObjectDecor : ResultObject
{
    /// <summary>
    /// Set only by the constructor and not checked; if it is null, the first forwarded call throws.
    /// </summary>
    protected ResultObject _resultToBeDecorated;
    public ResultObjectDecor(ResultObject resultToBeDecorated) 
    {
        _resultToBeDecorated = resultToBeDecorated;
    }
    /// <summary>
    /// Default forwarding. Subclasses override it and call it first, so the inner tables come
    /// before their own.
    /// </summary>
    public virtual System.Data.DataSet getResultDataSet() 
    {
        return _resultToBeDecorated.getResultDataSet();
    }
    public virtual String getDescription() 
    {
        return _resultToBeDecorated.getDescription();
    }
}
}
namespace ServVulnCheck { using System; using System.Collections.Generic; /// <summary>
///  LoginAudit is a class with its core purpose, being a facility
///  that holds all lists/fields of data collected
///  from event logs.
/// </summary>
internal class LoginAudit : ResultObjectDecor
{
    /// <summary>
    /// These lists are assigned through the setters below, normally by a LoginAuditBuilder, and
    /// stay null until then.
    /// </summary>
    private List<EvtLog> _the_rest_logs;
    private  List<EvtLog> _local_login_logs;
    private List<EvtLog> _local_4625_logs;
    private List<EvtLog> _local_4624_logs;

    private List<RdpConnLog> _rdp_4625_logs;
    private List<RdpConnLog> _rdp_4624_logs;
    private List<EvtLog> _rdp_4625_logs_d;
    private List<EvtLog> _rdp_4624_logs_d;
    
    /// <summary>
    /// The four stats tables are appended to the result in order 1 to 4. Each must be set before
    /// getResultDataSet runs, because adding a null table to a DataSet throws.
    /// </summary>
    private System.Data.DataTable _stats_table1;
    private System.Data.DataTable _stats_table2;
    private System.Data.DataTable _stats_table3;
    private System.Data.DataTable _stats_table4;

    private System.Data.DataSet _stats_dataSet;
    public LoginAudit(ResultObject resultToBeDecorated) : base(resultToBeDecorated) { }

    public override System.Data.DataSet getResultDataSet()
    {
        // The inner chain runs first. printLog then reads the local 4624 and 4625 lists and the
        // two RDP lists, so those must already be built, for example by
        // LoginAuditLogsDirector.constructLoginAudit.
        System.Data.DataSet logSet = base.getResultDataSet();
        printLog();

        // A DataTable can belong to only one DataSet, so these stored tables can go into the
        // result of a single getResultDataSet call; a later call would try to add the same tables
        // again.
        logSet.Tables.Add(_stats_table1);
        logSet.Tables.Add(_stats_table2);
        logSet.Tables.Add(_stats_table3);
        logSet.Tables.Add(_stats_table4);

        return logSet;
    }
    private void printLog()
    {
        System.Diagnostics.Trace.WriteLine("finishingStatsDataSet");

        // The output labels the 4624 lists as successful and the 4625 lists as failed. The local
        // lists are reduced to counts, while each remote entry is printed in full by print_pair.
        System.Diagnostics.Trace.WriteLine("Local Successful Login " + 
                                            "Attempts: " + 
                                                _local_4624_logs.Count);
        System.Diagnostics.Trace.WriteLine("Local Failed Login Attempts " +
                                                _local_4625_logs.Count);

        // print table 3
        System.Diagnostics.Trace.WriteLine("-----" + 
                                            "-----" + 
                                            "-----" + 
                                            "-----" +
                                            "-----" + 
                                            "-----" + 
                                            "-----" + 
                                            "-----" +
                                            "Remote Successful Login" + 
                                            " Attempts" +
                                           "-----" + 
                                            "-----" + 
                                            "-----" + 
                                            "-----" +
                                            "-----" + 
                                            "-----" + 
                                            "-----" + 
                                            "-----"
                                           );
        // The header above is forty dashes, the title and forty more dashes in one trace line; the
        // entries follow in list order.
        foreach (RdpConnLog log in _rdp_4624_logs)
        {
            log.print_pair();
        }

        // print table 4
        System.Diagnostics.Trace.WriteLine("-----" + 
                                            "-----" + 
                                            "-----" + 
                                            "-----" +
                                            "-----" + 
                                            "-----" + 
                                            "-----" + 
                                            "-----" +
                                            "Remote" + 
                                            " Failed Login Attempts" +
                                           "-----" + 
                                            "-----" + 
                                            "-----" + 
                                            "-----" +
                                            "-----" + 
                                            "-----" + 
                                            "-----" + 
                                            "-----"
                                           );
        foreach (RdpConnLog log in _rdp_4625_logs)
        {
            log.print_pair();
        }
    }
    public override string getDescription()
    {
        // Example: a LoginAudit wrapping a SystemInfoCollector that wraps a ConcreteResultObject
        // returns "list begin, SystemInfoCollector, LoginAudit".
        return (base.getDescription() + ", LoginAudit");
    }
    /// <summary>
    /// Plain get/set pairs. Assigning a list or table stores a reference to the caller's object, so
    /// later changes to it show up here.
    /// </summary>
    public List<EvtLog> the_rest_logs 
    {
        set { _the_rest_logs = value; }
        get { return _the_rest_logs; }
    }
    public List<EvtLog> local_login_logs 
    {
        set { _local_login_logs = value; }
        get { return _local_login_logs; }
    }
    public List<EvtLog> local_4625_logs 
    {
        set { _local_4625_logs = value; }
        get { return _local_4625_logs; }
    }

    public List<EvtLog> local_4624_logs 
    {
        set { _local_4624_logs = value; }
        get { return _local_4624_logs; }
    }

    public List<RdpConnLog> rdp_4625_logs 
    {
        set { _rdp_4625_logs = value; }
        get { return _rdp_4625_logs; }
    }
    
    public List<RdpConnLog> rdp_4624_logs 
    {
        set { _rdp_4624_logs = value; }
        get { return _rdp_4624_logs; }
    }

    public System.Data.DataTable stats_table1 
    {
        set { _stats_table1 = value; }
        get { return _stats_table1; }
    }
    public System.Data.DataTable stats_table2 
    {
        set { _stats_table2 = value; }
        get { return _stats_table2; }
    }
    public System.Data.DataTable stats_table3
    {
        set { _stats_table3 = value; }
        get { return _stats_table3; }
    }
    public System.Data.DataTable stats_table4 
    {
        set { _stats_table4 = value; }
        get { return _stats_table4; }
    }

    public List<EvtLog> rdp_4625_logs_d
    {
        set { _rdp_4625_logs_d = value; }
        get { return _rdp_4625_logs_d; }
    }
    public List<EvtLog> rdp_4624_logs_d 
    {
        set { _rdp_4624_logs_d = value; }
        get { return _rdp_4624_logs_d; }
    }
    
    public System.Data.DataSet stats_dataSet 
    {
        set { _stats_dataSet = value; }
        get { return _stats_dataSet; }
    }
}
/// <summary>
/// Builder - Interface, facilities
/// </summary>
internal abstract class LoginAuditBuilder
{
    /// <summary>
    /// The product being built. createNewLoginAudit replaces it, so build steps act on the
    /// LoginAudit from the latest call.
    /// </summary>
    protected LoginAudit _loginAudit;

    /// <summary>
    /// The director calls these steps only after createNewLoginAudit, so _loginAudit is already set
    /// when any of them runs.
    /// </summary>
    public abstract void buildLocalLoginList();
    public abstract void buildLocal4625List();
    public abstract void buildLocal4624List();
    public abstract void buildTheRestLogsList();
    public abstract void buildRdp4625List();
    public abstract void buildRdp4624List();
    public abstract void buildRdp4625_d_List();
    public abstract void buildRdp4624_d_List();
    public abstract void buildStatsTable1();
    public abstract void buildStatsTable2();
    public abstract void buildStatsTable3();
    public abstract void buildStatsTable4();
    public abstract void buildStatsDataSet();
    public void createNewLoginAudit(ResultObject ro)
    {
        // The new audit wraps ro, so its getResultDataSet output starts with whatever ro produces.
        _loginAudit = new LoginAudit(ro);
    }
    public LoginAudit loginAudit 
    {
        // Null until createNewLoginAudit has run.
        get { return _loginAudit; }
    }
}
internal class LoginAuditLogsDirector
{
    /// <summary>
    /// Must be set through the write-only property before constructLoginAudit or getLoginAudit is
    /// called, or those calls dereference null.
    /// </summary>
    private LoginAuditBuilder _loginAuditBuilder;
    private ResultObject _ro;
    public LoginAuditLogsDirector(ResultObject ro) 
    {
        // The same ro is wrapped by every new LoginAudit that this director builds.
        _ro = ro;
    }
    public LoginAuditBuilder loginAuditBuilder 
    {
        set { _loginAuditBuilder = value; }
    }
    public LoginAudit getLoginAudit()
    {
        // Returns whatever the builder currently holds: null for a fresh builder before
        // constructLoginAudit, and the newer audit after a second construct.
        return _loginAuditBuilder.loginAudit;
    }

        /// <summary>
        /// Director - Invokes steps of building
        /// </summary>
        public void constructLoginAudit()
    {
        System.Console.WriteLine("Processing Event Logs...");
        // Creates a fresh LoginAudit first, then builds the eight lists, then the four stats
        // tables. A second call discards the audit the builder held before.
        _loginAuditBuilder.createNewLoginAudit(_ro);
        _loginAuditBuilder.buildLocalLoginList();
        _loginAuditBuilder.buildLocal4625List();
        _loginAuditBuilder.buildLocal4624List();
        _loginAuditBuilder.buildTheRestLogsList();
        _loginAuditBuilder.buildRdp4625List();
        _loginAuditBuilder.buildRdp4624List();
        _loginAuditBuilder.buildRdp4625_d_List();
        _loginAuditBuilder.buildRdp4624_d_List();
        _loginAuditBuilder.buildStatsTable1();
        _loginAuditBuilder.buildStatsTable2();
        _loginAuditBuilder.buildStatsTable3();
        _loginAuditBuilder.buildStatsTable4();
    }
}
}
