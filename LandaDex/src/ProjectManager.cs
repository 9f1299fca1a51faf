/*
 * Keeps a per-application folder tree and switches between a default project beside the program
 * and named user projects below a special system folder. Every path property is rebuilt on each
 * read from the current type, name and folder fields. Changing a name or folder therefore only
 * affects later reads. Switching the type through SetActiveProjectType is what creates missing
 * base, project and config folders. The copy methods move whole trees through a FileCopyHelper
 * that relays progress to evUpdateFileCopy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

using LandaDex.EventHelper;


namespace LandaDex
{
    public class ProjectManager
    {
        public enum ProjectTypes
        {
            Default,
            User,
        }

        // Defaults
        private static readonly string m_InitMyApplicationDirName = "WelmeTor";
        private static readonly string m_InitProjectDirName = "Default project";
        private static readonly string m_InitBaseDirName = "Default";
        private static readonly string m_InitConfigDirName = "Config files";
        private Environment.SpecialFolder m_InitSystemFolder;

        private string m_MyApplicationName;
        private string m_MyProjectName;
        private Environment.SpecialFolder m_MySystemFolder;
        /// <summary>
        /// Set to Default by InitProject and changed afterwards only through SetActiveProjectType,
        /// which then creates the folders of the new type.
        /// </summary>
        private ProjectTypes m_ActiveProjectType;


        /// <summary>
        /// EventHandler 
        /// </summary>
        public event EventHandler<ProgressBarInfoEventArgs> evUpdateFileCopy;

        public ProjectManager()
        {
            InitProject();
        }
        /// <summary>
        /// InitProject runs first, so the default folders exist. The name is stored before the
        /// switch to User so that the created user folders carry it. The switch's result is not
        /// kept.
        /// </summary>
        public ProjectManager(string aNewProjectName)
        {
            InitProject();
            m_MyProjectName = aNewProjectName;
            SetActiveProjectType(ProjectTypes.User);
        }
        /// <summary>
        /// Resets type, application name, project name and system folder, then calls
        /// SwitchProjectType to create the default base, project and config folders where missing.
        /// </summary>
        private void InitProject()
        {
            m_ActiveProjectType = ProjectTypes.Default;
            // The application's own assembly names the user folder; a host without one (a test
            // runner's domain) falls back to this assembly.
            m_MyApplicationName = "WelmeTor " + (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name;
            m_MyProjectName = m_InitProjectDirName;

            if (Win32Kernel.FullFramework())
            {
                m_InitSystemFolder = Environment.SpecialFolder.Personal;
            }
            else
            {
                m_InitSystemFolder = Environment.SpecialFolder.Personal;
            }
            m_MySystemFolder = m_InitSystemFolder;

            SwitchProjectType();
        }


        /// <summary>
        /// The helper receives the subscribers present at the moment of the call; handlers added
        /// later are not forwarded to a copy already started.
        /// </summary>
        private void CopyProject(string aSrc, string aDest, bool aOverwrite)
        {
            LandaDex.FileCopyHelper aFileCopyHelper = new FileCopyHelper();
            aFileCopyHelper.OverWriteMode = aOverwrite;
            if (evUpdateFileCopy != null)
                aFileCopyHelper.evUpdateFileCopy += evUpdateFileCopy;
            aFileCopyHelper.CopyDirectory(aSrc, aDest);
        }

        /// <summary>
        /// Copy complete Project with Subdirectory (Database, Help ,language...)
        /// </summary>
        public void CopyProjectFilesFromDefault(bool aOverwrite)
        {
            // Copies DefaultProjectDir into MyProjectDir regardless of the active type, passing
            // aOverwrite on as the helper's OverWriteMode.
            string sSource = DefaultProjectDir;
            string sDestignation = MyProjectDir;
            CopyProject(sSource, sDestignation, aOverwrite);
        }

        /// <summary>
        /// Copy complete Project with Subdirectory (Database, Help ,language...)
        /// </summary>
        public void CopyCurrentProjectFiles(string aDestignation, bool aOverwrite)
        {
            string sSource = MyProjectDir;
            CopyProject(sSource, aDestignation, aOverwrite);
        }

        /// <summary>
        /// Copy complete Project with Subdirectory (Database, Help ,language...)
        /// </summary>
        public void CopyProjectFiles(string aSource, string aDestignation, bool aOverwrite)
        {
            CopyProject(aSource, aDestignation, aOverwrite);
        }


        /// <summary>
        /// Returns false for a null or empty name, and when the project folder cannot be made. That
        /// includes a folder that already exists, since CreateDir refuses existing paths. In that
        /// case no subfolders are created. The new project is not selected.
        /// </summary>
        public virtual bool CreateNewProject(string aNewProjectName)
        {
            string sDir;

            if (!string.IsNullOrEmpty(aNewProjectName))
            {

                sDir = Path.Combine(MyBaseDir, aNewProjectName);
                if (CreateDir(sDir))
                {

                    // Create stndard dirs
                    List<string> aDirs = new List<string>();
                    // Subclasses can override GetDirs2Create to add folders; the base adds only
                    // the config folder, which ProjectExists later looks for.
                    GetDirs2Create(aDirs);

                    bool aRet = true;
                    // A failed subfolder makes the result false, but the loop still tries the
                    // rest. With three names and the second failing, the first and third are still
                    // created and false is returned.
                    for (int i = 0; i < aDirs.Count; i++)
                    {
                        if (!CreateDir(Path.Combine(sDir, aDirs[i])))
                        {
                            aRet = false;
                        }
                    }

                    return aRet;
                }
            }
            return false;
        }

        public virtual void GetDirs2Create(List<string> aDirList)
        {
            aDirList.Add(m_InitConfigDirName);
        }


        /// <summary>
        /// Both the project folder under MyBaseDir and its config subfolder must be present, so a
        /// folder made without the config folder is not selectable.
        /// </summary>
        public virtual bool ProjectExists(string aProjectName)
        {
            bool bRet = false;
            string sDir;
            sDir = Path.Combine(MyBaseDir, aProjectName);
            if (Directory.Exists(sDir))
            {
                sDir = Path.Combine(sDir, m_InitConfigDirName);
                if (Directory.Exists(sDir))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// On success the name is stored. If the type was already User, no folder check runs and
        /// true comes back. Otherwise the switch creates any folder still missing.
        /// </summary>
        public virtual bool SelectProject(string aProjectName)
        {
            if (ProjectExists(aProjectName))
            {
                MyProjectName = aProjectName;
                return SetActiveProjectType(ProjectTypes.User);
            }
            return false;
        }


        /// <summary>
        /// Returns true only when it actually created the folder. An empty path or one that already
        /// exists gives false. A creation error is shown in a message box and also gives false.
        /// </summary>
        private bool CreateDir(string aPath)
        {
            if ((aPath != string.Empty) && (!Directory.Exists(aPath)))
            {
                try
                {
                    Directory.CreateDirectory(aPath);
                }
                catch (Exception ex)
                {
                    string aMsg = string.Format("Cannot create folder ({0}).\r\n{1}", aPath, ex.Message);
                    MessageBox.Show(aMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the active base, project and config folders in that order where missing; each
        /// level runs only if the one above succeeded. The result covers base and project only, so
        /// a config folder that cannot be made still leaves true.
        /// </summary>
        private bool SwitchProjectType()
        {
            bool aRet = true;
            //Check Dir
            string sDir = ActiveBaseDir;
            if (sDir != string.Empty)
            {
                if (!Directory.Exists(sDir))
                {
                    aRet = CreateDir(sDir);
                }
            }
            else
            {
                // Throwing here stops the switch before any folder is created, while the type
                // field keeps the value just stored.
                string aMsg;
                if (m_ActiveProjectType == ProjectTypes.User)
                {
                    aMsg = string.Format("Environment.SpecialFolder.xxx foldername is empty");
                }
                else
                {
                    aMsg = string.Format("Application foldername is empty");
                }
                throw new ArgumentOutOfRangeException(aMsg);
            }
            if (aRet)
            {
                sDir = ActiveProjectDir;
                if (!Directory.Exists(sDir))
                {
                    aRet = CreateDir(sDir);
                }
                if (aRet)
                {
                    sDir = ActiveConfigDir;
                    if (!Directory.Exists(sDir))
                    {
                        CreateDir(sDir);
                    }
                }
            }
            return aRet;
        }


        public ProjectTypes ActiveProjectType
        {
            get
            {
                return m_ActiveProjectType;
            }
        }

        /// <summary>
        /// Does nothing and returns true when the type is unchanged, so it cannot recreate deleted
        /// folders of the current type. Otherwise the type is stored first because
        /// SwitchProjectType reads the Active paths from it.
        /// </summary>
        public bool SetActiveProjectType(ProjectTypes aSet)
        {
            bool aRet = true;

            if (aSet != m_ActiveProjectType)
            {
                m_ActiveProjectType = aSet;
                aRet = SwitchProjectType();
            }
            return aRet;
        }

        public string MyApplicationName
        {
            get
            {
                return m_MyApplicationName;
            }
            set
            {
                m_MyApplicationName = value;
            }
        }


        /// <summary>
        /// Setting the name creates no folder and does not switch type; only later path reads and
        /// switches use it.
        /// </summary>
        public string MyProjectName
        {
            get
            {
                return m_MyProjectName;
            }
            set
            {
                m_MyProjectName = value;
            }
        }

        /// <summary>
        /// On the full framework this is the process's current directory, which can differ from the
        /// program folder. On Windows CE it is the folder of the executing assembly's module.
        /// </summary>
        public string ApplicationDir
        {
            get
            {
                return Win32Kernel.GetDeviceWorkingDirectory();
            }
        }

        public string DefaultProjectDir
        {
            get
            {
                return Path.Combine(ApplicationDir, m_InitBaseDirName);
            }
        }

        public string DefaultConfigDir
        {
            get
            {
                return Path.Combine(DefaultProjectDir, m_InitConfigDirName);
            }
        }



        public Environment.SpecialFolder MySystemFolder
        {
            get
            {
                return m_MySystemFolder;
            }
            set
            {
                m_MySystemFolder = value;
            }
        }

        //<associated system special folder>\<applicationname>\<projectname>
        public string MyBaseDir
        {
            // With Personal as folder and an entry assembly named Dex, this gives
            // <Documents>\WelmeTor Dex. MyProjectDir and MyConfigDir append the project name and
            // Config files to it.
            get
            {
                return Path.Combine(Environment.GetFolderPath(m_MySystemFolder), MyApplicationName);
            }
        }

        public string MyProjectDir
        {
            get
            {
                return Path.Combine(MyBaseDir, m_MyProjectName);
            }
        }

        public string MyConfigDir
        {
            get
            {
                return Path.Combine(MyProjectDir, m_InitConfigDirName);
            }
        }

        /// <summary>
        /// Chosen per read from ActiveProjectType; a value outside Default and User gives an empty
        /// string, which SwitchProjectType turns into an exception.
        /// </summary>
        public string ActiveBaseDir
        {
            get
            {
                switch (ActiveProjectType)
                {
                    case ProjectTypes.Default:
                        return ApplicationDir;
                    case ProjectTypes.User:
                        return MyBaseDir;
                    default:
                        return string.Empty;
                }
            }
        }

        public string ActiveProjectDir
        {
            get
            {
                switch (ActiveProjectType)
                {
                    case ProjectTypes.Default:
                        return DefaultProjectDir;
                    case ProjectTypes.User:
                        return MyProjectDir;
                    default:
                        return string.Empty;
                }
            }
        }

        public string ActiveConfigDir
        {
            get
            {
                switch (ActiveProjectType)
                {
                    case ProjectTypes.Default:
                        return DefaultConfigDir;
                    case ProjectTypes.User:
                        return MyConfigDir;
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
