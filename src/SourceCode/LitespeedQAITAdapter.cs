/*
 * Connects an external database backup and restore program to a host launcher. It reports the
 * program's features as XML and starts the program with arguments built from a connection-profile
 * file. Describe and Execute both begin with LitespeedInstalled. That method checks the registry
 * and the executable, and stores the executable path in applicationPath. Execute needs that stored
 * path to know what to start. Execute accepts only the "MSS" platform and the three feature names
 * in the readonly fields. For backup or restore it turns the first SQL Server connection profile
 * into one brace-wrapped CONNECTSTRING argument, and EnterLicense always reports acceptance.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;

using QAITBase;

using System.Runtime.InteropServices;

using QAITBoulder;
using QAITBoulder.ConnectionProfiles;
using QAITBoulder.AdditionalContexts;

[assembly: CLSCompliant(true)]


namespace LitespeedQAITAdapter
{
    /// <summary>
    /// applicationPath is the only field that changes. LitespeedInstalled writes it, and Execute
    /// reads it.
    /// </summary>
    public class LitespeedQAITAdapterClass : IQAITAdapter, IQAITLicense

    {
        /// <summary>
        /// Execute compares these names case-insensitively against IParams.Feature(), and Describe
        /// registers features under the same strings, so the two stay in step.
        /// </summary>
        private readonly String backupFeatureString = "BackupDatabase";
        private readonly String restoreFeatureString = "RestoreDatabase";
        private readonly String launchFeatureString = "LaunchApplication";
        /// <summary>
        /// This stays empty until LitespeedInstalled finds the executable. That is why Execute runs
        /// the install check before it builds the Process.
        /// </summary>
        private String applicationPath = "";



        public LitespeedQAITAdapterClass()
        {
        }

        #region IQAITAdapter implementation
        /// <summary>
        /// Returns Failed when the program is not installed, the platform is not "MSS", or the
        /// feature is none of the three known names. Otherwise it starts the program and returns
        /// Success when Start returns true. The launch feature always gets an empty argument
        /// string.
        /// </summary>
        public ExecuteResult Execute(IParams LaunchParams)
        {
            if (this.LitespeedInstalled() == false)
            {
                return ExecuteResult.Failed;
            }

            if (LaunchParams.Platform().Equals("MSS", StringComparison.InvariantCultureIgnoreCase))
            {
                if (this.IsBackupFeature(LaunchParams) || this.IsLaunchFeature(LaunchParams) || this.IsRestoreFeature(LaunchParams))
                {

                    StringBuilder argstring = new StringBuilder();

                    if (IsBackupFeature(LaunchParams) || IsRestoreFeature(LaunchParams))
                    {
                        string username = string.Empty;
                        string password = string.Empty;
                        string database = string.Empty;
                        string server = string.Empty;
                        bool windowsAuth = false;

                        // When the boulder file is invalid or has no connection profiles,
                        // argstring stays empty. A backup or restore request then starts the
                        // program with no arguments, which matches the "no data" note that
                        // Describe publishes.
                        if (LaunchParams.BoulderFileValid())
                        {
                            BoulderClass boulder = BoulderClass.GetBoulderFromFile(LaunchParams.Boulderfile());

                            if (boulder.QAITContext.ConnectionProfiles.Count > 0)
                            {
                                // Only the first SQLServerConnectionProfile is used, because of
                                // the break. If no profile of that type is present, a
                                // CONNECTSTRING is still built, with empty values and
                                // WindowsAuth=False.
                                foreach (object conn in boulder.QAITContext.ConnectionProfiles)
                                {
                                    if (conn is SQLServerConnectionProfile)
                                    {
                                        SQLServerConnectionProfile sqlconn = conn as SQLServerConnectionProfile;
                                        username = sqlconn.Login_Name;
                                        server = sqlconn.Server;
                                        windowsAuth = sqlconn.Windows_authentication;
                                        // The password and database name come from the additional
                                        // context rather than the profile, and are cast directly
                                        // to string.
                                        password = (string)boulder.AdditionalContext.GetContextByName("password");
                                        database = (string)boulder.AdditionalContext.GetContextByName("databasename");
                                        break;
                                    }
                                }

                                // For example, a backup with Windows authentication on server S1
                                // and database D1 produces
                                // CONNECTSTRING={Feature=Backup;WindowsAuth=True;Server=S1;DatabaseName=D1;}.
                                argstring.Append("CONNECTSTRING={");
                                if (IsBackupFeature(LaunchParams))
                                {
                                    argstring.Append("Feature=Backup;");

                                }
                                else if (IsRestoreFeature(LaunchParams))
                                {
                                    argstring.Append("Feature=Restore;");
                                }

                                // Username and password are appended only when Windows
                                // authentication is off. Both branches write Server and
                                // DatabaseName in the same order.
                                if (windowsAuth == true)
                                {
                                    argstring.Append("WindowsAuth=True;");
                                    argstring.Append("Server=" + server + ";");
                                    argstring.Append("DatabaseName=" + database + ";");
                                }
                                else
                                {
                                    argstring.Append("WindowsAuth=False;");
                                    argstring.Append("Server=" + server + ";");
                                    argstring.Append("DatabaseName=" + database + ";");
                                    argstring.Append("Username=" + username + ";");
                                    argstring.Append("Password=" + password + ";");

                                }
                                argstring.Append("}");

                            }



                        }
                    }

                    // The process is started and not waited on, so Success reflects only that
                    // Start returned true, not the outcome of the backup or restore.
                    Process proc = new Process();
                    proc.StartInfo.FileName = this.applicationPath;
                    proc.StartInfo.Arguments = argstring.ToString();

                    if (proc.Start() == true)
                    {
                        return ExecuteResult.Success;
                    }
                    else
                    {
                        return ExecuteResult.Failed;
                    }

                }

            }
            return ExecuteResult.Failed;
        }
        #endregion

        #region IQAITAdapter private functions
        /// <summary>
        /// The three feature tests differ only in the field they compare against, and all ignore
        /// case.
        /// </summary>
        private Boolean IsLaunchFeature(IParams launchParams)
        {
            return launchParams.Feature().Equals(this.launchFeatureString, StringComparison.InvariantCultureIgnoreCase);
        }

        private Boolean IsBackupFeature(IParams launchParams)
        {
            return launchParams.Feature().Equals(this.backupFeatureString, StringComparison.InvariantCultureIgnoreCase);
        }

        private Boolean IsRestoreFeature(IParams launchParams)
        {
            return launchParams.Feature().Equals(this.restoreFeatureString, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region IQAITAdapter methods
        /// <summary>
        /// The adapter identifier is fixed. Describe passes it to every Features.Add call, so all
        /// three features carry the same value.
        /// </summary>
        public System.Guid GetAdaptorGUID()
        {
            return new Guid("7d13b6f8-e134-4a21-b445-e8141d71104f");
        }

        /// <summary>
        /// Returns an empty string instead of XML when the install check fails. When the check
        /// passes, it also refreshes applicationPath as a side effect.
        /// </summary>
        public String Describe()
        {
            if (this.LitespeedInstalled() == true)
            {
                AdapterDescribe Describe = new AdapterDescribe();

                Platform plat = Describe.Platforms["MSS"];
                // Registers the program under the "MSS" platform with version 4.7. The features
                // below are added to this program entry.
                Program prog = plat.Programs.Add("SQLLitespeed", new Version(4, 7));
                prog.DisplayName = "Litespeed for SQL Server";
                prog.LicensingInfo.Visible = false;

                // The launch feature leaves NeedsConnection unset, unlike the backup and restore
                // features that follow.
                Feature feature = prog.Features.Add(this.launchFeatureString, this.GetAdaptorGUID());
                feature.Description = "Backup or Restore a SQL Server database.";
                feature.DisplayName = "Litespeed for SQL Server";
                feature.Licensed = prog.LicensingInfo.LicenseType;

                Feature backupFeature = prog.Features.Add(this.backupFeatureString, this.GetAdaptorGUID());
                backupFeature.Description = "Backup a SQL Server database.";
                backupFeature.DisplayName = "SQL Server backup";
                backupFeature.Licensed = prog.LicensingInfo.LicenseType;
                backupFeature.NeedsConnection = true;
                // These Parameters entries are descriptive text only. The values Execute actually
                // reads are "password" and "databasename", looked up by name in the additional
                // context.
                backupFeature.Parameters.Add("AdditionalContext (Optional): Password - password required to connect to the database");
                backupFeature.Parameters.Add("AdditionalContext (Optional): DatabaseName - database to perform the backup on");
                backupFeature.Parameters.Add("If only connection information is provided, Litespeed will popup a backup wizard for that connection");
                backupFeature.Parameters.Add("If no data is provided the default action will be to launch the application");

                Feature restoreFeature = prog.Features.Add(this.restoreFeatureString, this.GetAdaptorGUID());
                restoreFeature.Description = "Restore a SQL Server database.";
                restoreFeature.DisplayName = "SQL Server restore";
                restoreFeature.Licensed = prog.LicensingInfo.LicenseType;
                restoreFeature.NeedsConnection = true;
                restoreFeature.Parameters.Add("AdditionalContext (Optional): Password - password required to connect to the database");
                restoreFeature.Parameters.Add("AdditionalContext (Optional): DatabaseName - database to perform the restore on");
                restoreFeature.Parameters.Add("If only connection information is provided, Litespeed will popup a restore wizard for that connection");
                restoreFeature.Parameters.Add("If no data is provided the default action will be to launch the application");

                // The default feature is the launch feature, which Execute starts without
                // arguments.
                prog.DefaultFeature = this.launchFeatureString;

                return Describe.XML;
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion

        #region IQAITLicensing

        /// <summary>
        /// Ignores every argument and always returns Accepted. It fills licDetails from a Licensing
        /// built with a null reader plus a fixed HowLicensed message.
        /// </summary>
        public EnterLicenseResult EnterLicense(string program, string platform, string key, string siteMessage, out QAITBase.Licensing licDetails)
        {
            licDetails = new Licensing((XmlReader)null);
            licDetails.HowLicensed = "Litespeed is licensed on a per server basis";
            return EnterLicenseResult.Accepted;
        }

        #endregion

        #region Private functions
        /// <summary>
        /// Opens a subkey under HKLM and reads InstallPath. The file name is appended without a
        /// separator, so InstallPath is expected to end with one. It returns true and stores the
        /// full path only when that file exists.
        /// </summary>
        private Boolean LitespeedInstalled()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Imceda\SQLLiteSpeed");
            if (key != null)
            {
                String installLocation = key.GetValue("InstallPath").ToString();

                if (File.Exists(installLocation + @"SLS.exe"))
                {
                    this.applicationPath = installLocation + @"SLS.exe";
                    return true;
                }
            }
            return false;
        }

        #endregion



    }
}
