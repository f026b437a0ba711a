/*
 * Decorator in the ResultObject chain that adds two tables. WinUpdates has one row per hotfix
 * reported by the WMI class Win32_QuickFixEngineering, and Patches has one row per tracked
 * security bulletin, saying whether any of its listed KB numbers is installed. It first gets the
 * DataSet from the wrapped object, then queries WMI, collecting every HotFixID into a list while
 * adding rows with a parsed install date. That list is then compared against the fixed KB lists to
 * fill patches_table. If any exception other than a date FormatException escapes the loop, the
 * DataSet is returned without either table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Management;
using ServVulnCheck.Decorators;

namespace ServVulnCheck
{
    class WinUpdatesSearcher : ResultObjectDecor
    {
        /// <summary>
        /// KB lists for each bulletin. A bulletin counts as patched when at least one of its KB IDs
        /// appears in the installed list, using exact, case-sensitive string matching.
        /// </summary>
        private List<string> patches_MS17_10 = new List<string>() {"KB4012212", "KB4012213", "KB4012214", "KB4012215", "KB4012216", "KB4012217", "KB4012598", "KB4012606", "KB4013198", "KB4013429", "KB4015217", "KB4015438", "KB4015549", "KB4015550", "KB4015551", "KB4016635", "KB4019215", "KB4019216", "KB4019264", "KB4019472", "KB4019474", "KB4019473", "KB4018466", "KB4014504", "KB4019112", "KB4014511", "KB4015221", "KB4015219", "KB4012219", "KB4012220", "KB4015553", "KB4015554", "KB4056897"};

        private List<string> patches_MS16_032 = new List<string>() { "KB3139914", "KB3140745", "KB3140768", "KB3135174", "KB3140743"};
        private List<string> patches_MS08_067 = new List<string>() { "KB958644" };
        private List<string> patches_MS08_068 = new List<string>() { "KB957097" };
        private List<string> patches_MS09_001 = new List<string>() { "KB958687" };

        /// <summary>
        /// A field, not a local, so that the has_ methods can fill it; each getResultDataSet call
        /// starts a new one.
        /// </summary>
        private DataTable patches_table;

        public WinUpdatesSearcher(ResultObject resultToBeDecorated) : base(resultToBeDecorated)
            {
            }

        public override DataSet getResultDataSet()
            {
            DataSet resulted_tables = base.getResultDataSet();

            Trace.WriteLine("collectingWinUpdatesInfo");
            Console.WriteLine("Collecting Windows Updates info...");


            DataTable Wu = new DataTable("WinUpdates");

            Wu.Columns.Add("update_id", typeof(string));
            Wu.Columns.Add("description", typeof(string));
            Wu.Columns.Add("installed_by", typeof(string));
            Wu.Columns.Add("installed_on", typeof(DateTime));

            patches_table = new DataTable("Patches");
            patches_table.Columns.Add("patch", typeof(string));
            patches_table.Columns.Add("installed", typeof(bool));

            List<string> installedUpdates = new List<string>();

            try
            {

                ManagementObjectSearcher moSearch
                    = new ManagementObjectSearcher("SELECT * FROM Win32_QuickFixEngineering");

                ManagementObjectCollection moCollection = moSearch.Get();

                // The counter selects which date format to try next, and it restarts at 4 for
                // every hotfix.
                int tryDateParse = 4;
                foreach (ManagementObject MO in moCollection)
                    {
                    // The ID is collected before date parsing, so every hotfix takes part in the
                    // patch check even if its date cannot be read.
                    installedUpdates.Add(MO["HotFixID"].ToString());

                    tryDateParse = 4;
                    while (tryDateParse != 0)
                        {
                        try
                            {
                            // Step 4 tries month/day/year with a four-digit year, where month and
                            // day may have one or two digits. A FormatException lowers the counter
                            // and the while loop retries.
                            if (tryDateParse == 4)
                            {
                            // ParseExact runs while the arguments are evaluated, before Rows.Add,
                            // so a failed parse adds no partial row.
                            Wu.Rows.Add(
                               MO["HotFixID"].ToString(),
                               MO["Description"].ToString(),
                               splitPCName(MO["InstalledBy"].ToString()),
                               DateTime.ParseExact(MO["InstalledOn"].ToString(), "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture)
                               );
                                tryDateParse = 0;
                            }
                            else
                            if (tryDateParse == 3)
                                {
                                // Step 3 tries eight digits: year, then month, then day.
                                Wu.Rows.Add(
                               MO["HotFixID"].ToString(),
                               MO["Description"].ToString(),
                               splitPCName(MO["InstalledBy"].ToString()),
                               DateTime.ParseExact(MO["InstalledOn"].ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)
                               );
                                tryDateParse = 0;
                            }
                            else
                            if (tryDateParse == 2)
                {
                            // Step 2 reads the value as a hexadecimal number and converts it with
                            // FromFileTime, as a count of 100-nanosecond ticks since 1601, to
                            // local time.
                            Wu.Rows.Add(
                               MO["HotFixID"].ToString(),
                               MO["Description"].ToString(),
                               splitPCName(MO["InstalledBy"].ToString()),
                               DateTime.FromFileTime(Convert.ToInt64(MO["InstalledOn"].ToString(), 16))
                               );
                                tryDateParse = 0;
                            }
                            else
                            if (tryDateParse == 1)
                                {
                                // Reached only after all three formats failed; the row is still
                                // added, but with no install date.
                                Trace.WriteLine("ERROR: WinUpdatesSearcher: FormatException: " + MO["InstalledOn"].ToString());
                                Wu.Rows.Add(
                                   MO["HotFixID"].ToString(),
                                   MO["Description"].ToString(),
                                   splitPCName(MO["InstalledBy"].ToString()),
                                   null
                                   );
                                tryDateParse = 0;
                                }
                            else
                                {
                                tryDateParse = 0;
                                }

                            }
                        catch (FormatException)
                            {
                            // Only FormatException is retried. Any other exception, such as a null
                            // property value, leaves the loop and is caught by the outer handler.
                            tryDateParse = tryDateParse - 1;
                            continue;
                            }
                        }


                    }
            moCollection.Dispose();
            moSearch.Dispose();

            // Runs after the loop so the installed list is complete; with no hotfixes at all, the
            // Patches table is still added but empty.
            check_patches(installedUpdates);

            resulted_tables.Tables.Add(Wu);
            resulted_tables.Tables.Add(patches_table);
            }
            catch (Exception e)
                {
                Trace.WriteLine("ERROR: WinUpdatesSearcher:\n" + e.StackTrace);
                }


            return resulted_tables;
            }

        /// <summary>
        /// Strips a machine prefix only when it names this computer, ignoring case. On machine
        /// PC01, "pc01\admin" gives "admin", while "CORP\admin" and plain "admin" are returned
        /// unchanged.
        /// </summary>
        private string splitPCName(string user)
            {
            string[] splitIt = user.Split('\\');

            if ((splitIt.Length == 2) && (string.Equals(splitIt[0], System.Environment.MachineName, StringComparison.OrdinalIgnoreCase)))
                {
                return splitIt[1];
                }
            return user;
            }

        /// <summary>
        /// Adds one MS17-010 row to patches_table, true when kbs contains any of that bulletin's KB
        /// IDs, and returns the same value.
        /// </summary>
        private bool has_MS17_10(List<string> kbs)
            {
            if ((kbs.Intersect(patches_MS17_10)).Any())
                {
                patches_table.Rows.Add("MS17-010", true);
                return true;
                }

            patches_table.Rows.Add("MS17-010", false);
            return false;
            }

        /// <summary>
        /// Same as has_MS17_10, but for the MS16-032 list and label.
        /// </summary>
        private bool has_MS16_032(List<string> kbs)
            {
            if ((kbs.Intersect(patches_MS16_032)).Any())
                {
                patches_table.Rows.Add("MS16-032", true);
                return true;
                }
            patches_table.Rows.Add("MS16-032", false);
            return false;
            }

        /// <summary>
        /// General form of the bulletin check: writes a row labeled sb, true when kbs and
        /// kb_patches share any ID, and returns that value. For example, kbs holding KB958644 gives
        /// an MS08-067 row marked true.
        /// </summary>
        private bool has_MSXY_ABC(List<string> kbs, string sb, List<string> kb_patches)
            {
            if ((kb_patches.Intersect(kbs)).Any())
                {
                patches_table.Rows.Add(sb, true);
                return true;
                }
            patches_table.Rows.Add(sb, false);
            return false;
            }

        private void check_patches(List<string> kbs)
            {
            if (kbs.Count == 0)
                {
                return;
                }
            // Each call adds exactly one row, so Patches ends with five rows in this order
            // whenever any hotfix was found.
            has_MSXY_ABC(kbs, "MS17-010", patches_MS17_10);
            has_MSXY_ABC(kbs, "MS16-032", patches_MS16_032);
            has_MSXY_ABC(kbs, "MS08-067", patches_MS08_067);
            has_MSXY_ABC(kbs, "MS08-068", patches_MS08_068);
            has_MSXY_ABC(kbs, "MS09-001", patches_MS09_001);
            }

    }
}
