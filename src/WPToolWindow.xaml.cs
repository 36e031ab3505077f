/*
 * Provides a WPF window that drives an external command-line tool to copy a folder between this
 * computer and a device, and shows both sides as trees. On construction the window loads
 * MainSetting through the shared SettingManager.Instance and fills its controls from it. On close
 * it writes the control values back and saves them. Each transfer builds a hidden process with
 * redirected output and judges success from the exit code and one output line. It then marshals a
 * status message and a refresh of the target tree onto the UI thread. A remote listing runs the
 * tool's dir command once per directory, parses each line with two regular expressions and
 * recurses in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using Path = System.IO.Path;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using jp.torlatix.ui;
using Microsoft.Win32;
using jp.torlatix.ex;
using System.Xml.Serialization;
using jp.torlatix.setting;
using System.Windows.Markup;

namespace jp.torlatix.app.wp.tool
{
    /// <summary>
    /// Holds the four user values that are persisted as MainSetting.xml. Each setter raises
    /// isChanged only when the new value differs, so a save can be skipped when nothing was edited.
    /// </summary>
    [XmlRoot]
    public class MainSetting : SettingMergable<MainSetting>
    {
        /// <summary>
        /// XmlIgnore keeps this flag out of the file, so it only tracks edits made since the last
        /// load or save.
        /// </summary>
        [XmlIgnore]
        public bool isChanged { get; set; }

        private String _ISEToolExePath;
        [XmlElement]
        public string ISEToolExePath { get { return _ISEToolExePath; } set { if (_ISEToolExePath != value) { _ISEToolExePath = value; isChanged = true; } } }
        
        private DeviceType _DeviceType;
        [XmlElement]
        public DeviceType DeviceType { get { return _DeviceType; } set { if (_DeviceType != value) { _DeviceType = value; isChanged = true; } } }

        private String _LocalPath;
        [XmlElement]
        public string LocalPath { get { return _LocalPath; } set { if (_LocalPath != value) { _LocalPath = value; isChanged = true; } } }

        private String _GUID;
        [XmlElement]
        public String GUID { get { return _GUID; } set { if (_GUID != value) { _GUID = value; isChanged = true; } } }



        /// <summary>
        /// Every value, DeviceType included, is copied.
        /// </summary>
        public MainSetting copy()
        {
            var result = new MainSetting();
            result.ISEToolExePath = ISEToolExePath;
            result.DeviceType = DeviceType;
            result.LocalPath = LocalPath;
            result.GUID = GUID;
            return result;
        }

        /// <summary>
        /// All four values are taken over. Setting them through the properties marks this instance
        /// as changed when any value differs.
        /// </summary>
        public void merge(MainSetting settingObject)
        {
            ISEToolExePath = settingObject.ISEToolExePath;
            DeviceType = settingObject.DeviceType;
            LocalPath = settingObject.LocalPath;
            GUID = settingObject.GUID;
        }
    }

    /// <summary>
    /// 設定のマネージャクラスです。
    /// </summary>
    public class SettingManager : SettingMergable<SettingManager>
    {
        /// <summary>
        /// 設定クラスへの参照です。
        /// </summary>
        public static readonly SettingManager Instance = new SettingManager();

        /// <summary>
        /// Null until loadMainSetting runs or a value is assigned; saveMainSetting, copy and merge
        /// all dereference it.
        /// </summary>
        private MainSetting _MainSetting;
        /// <summary>
        /// 主な設定です。
        /// </summary>
        public MainSetting MainSetting { get { return _MainSetting; } set { _MainSetting = value; } }

        /// <summary>
        /// Both are derived from ApplicationStorage in the constructor, giving
        /// &lt;ApplicationStorage&gt;Setting\MainSetting.xml.
        /// </summary>
        private string SettingFileDirectory;
        private FileInfo MainSettingFile;

        public SettingManager()
            : base()
        {
            // Product name, file version and company name all come from the version resource of
            // the executing assembly's file.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
            this.Title = info.ProductName;
            this.Version = info.FileVersion;
            // With company C and product P this yields <LocalApplicationData>\C\P\. The path
            // always ends in a separator, so folder and file names can be appended directly.
            this.ApplicationStorage = String.Concat(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.DirectorySeparatorChar, info.CompanyName, Path.DirectorySeparatorChar, info.ProductName, Path.DirectorySeparatorChar);
            this.SettingFileDirectory = this.ApplicationStorage + "Setting" + Path.DirectorySeparatorChar;
            this.MainSettingFile = new FileInfo(this.SettingFileDirectory + "MainSetting.xml");
        }

        /// <summary>
        /// タイトルを返します。
        /// </summary>
        /// <returns>タイトル</returns>
        public string Title { get; private set; }
        /// <summary>
        /// バージョンを返します。
        /// </summary>
        /// <returns>バージョン</returns>
        public string Version { get; private set; }
        /// <summary>
        /// 作業用ストレージです。
        /// </summary>
        /// <returns>作業用ストレージのフルパス</returns>
        public string ApplicationStorage { get; private set; }

        public void saveMainSetting()
        {
            // Writes only when a setter recorded a real change. Clearing the flag afterwards makes
            // a repeated call do nothing.
            if (MainSetting.isChanged)
            {
                EXMLSerializer.saveXML(MainSettingFile, MainSetting);
                MainSetting.isChanged = false;
            }
        }

        public void loadMainSetting()
        {
            // A null result falls back to a new instance, with null strings and DeviceType xd,
            // because xd is the enum's zero value.
            MainSetting tempMainSetting = (MainSetting)EXMLSerializer.loadXML(MainSettingFile, typeof(MainSetting));
            if (tempMainSetting == null)
                tempMainSetting = new MainSetting();
            // Resetting the flag makes the loaded state the baseline, so saveMainSetting writes
            // only after a later setter records a difference.
            tempMainSetting.isChanged = false;
            MainSetting = tempMainSetting;
        }

        public SettingManager copy()
        {
            // The new manager recomputes its paths from the assembly; only MainSetting is carried
            // over, as a separate MainSetting object.
            var result = new SettingManager();
            result.MainSetting = MainSetting.copy();
            return result;
        }

        public void merge(SettingManager settingObject)
        {
            // The values are taken over first, so the save that follows writes the file only if
            // the merge changed something.
            MainSetting.merge(settingObject.MainSetting);
            saveMainSetting();
        }
    }

    /// <summary>
    /// Member names are passed verbatim to the tool through Enum.GetName, so renaming a member
    /// changes the command line.
    /// </summary>
    public enum CommandType
    {
        ts = 0,
        rs = 1,
        dir = 2,
    }

    /// <summary>
    /// As with CommandType, the member name becomes the device argument. xd is the default value
    /// because it is 0.
    /// </summary>
    public enum DeviceType
    {
        xd = 0,
        de = 1,
    }

    /// <summary>
    /// Node bound into the local and remote tree views. Directories carry their entries in
    /// Children; files leave it null.
    /// </summary>
    public class FileItem
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public bool isDirectory { get; set; }
        public List<FileItem> Children { get; set; }
    }

    /// <summary>
    /// WPToolWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WPToolWindow : EWindow
    {
        public WPToolWindow()
        {
            InitializeComponent();

            // Must run before any read of MainSetting, which stays null until then.
            SettingManager.Instance.loadMainSetting();

            ISEToolExePathTextBox.Text = SettingManager.Instance.MainSetting.ISEToolExePath;
            // An empty saved tool path is replaced by a default location, chosen by whether the
            // operating system is 64-bit.
            if(ISEToolExePathTextBox.Text.Length == 0)
            {
                String defaultISEToolExePath;
                if (Environment.Is64BitOperatingSystem)
                {
                    defaultISEToolExePath = @"C:\Program Files (x86)\Microsoft SDKs\Windows Phone\v7.1\Tools\IsolatedStorageExplorerTool\ISETool.exe";
                }
                else
                {
                    defaultISEToolExePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Microsoft SDKs\Windows Phone\v7.1\Tools\IsolatedStorageExplorerTool\ISETool.exe";
                }
                ISEToolExePathTextBox.Text = defaultISEToolExePath;
            }

            var savedDeviceType = SettingManager.Instance.MainSetting.DeviceType;
            // Maps de to index 1 and every other value to index 0. The Closed handler and the
            // button handlers invert this: index 0 means xd and any other index, including -1,
            // means de.
            DeviceComboBox.SelectedIndex = savedDeviceType == DeviceType.de ? 1 : 0;
            this.LocalPathTextBox.Text = SettingManager.Instance.MainSetting.LocalPath;
            this.GUIDTextBox.Text = SettingManager.Instance.MainSetting.GUID;

            // An empty local path defaults to ApplicationStorage, which already ends with a
            // separator.
            if(this.LocalPathTextBox.Text.Length == 0)
            {
                this.LocalPathTextBox.Text = SettingManager.Instance.ApplicationStorage;
            }

            // Copies every control value back on close. Because the setters flag only real
            // differences, saveMainSetting writes the file only when something was edited.
            this.Closed += (sender, args) =>
            {
                SettingManager.Instance.MainSetting.ISEToolExePath = ISEToolExePathTextBox.Text;

                var selectionIndex = this.DeviceComboBox.SelectedIndex;
                DeviceType deviceType;
                if (selectionIndex == 0)
                    deviceType = DeviceType.xd;
                else
                    deviceType = DeviceType.de;
                SettingManager.Instance.MainSetting.DeviceType = deviceType;
                SettingManager.Instance.MainSetting.LocalPath = this.LocalPathTextBox.Text;

                SettingManager.Instance.MainSetting.GUID = this.GUIDTextBox.Text;

                // Saving comes last so that all four setters have already flagged any change.
                SettingManager.Instance.saveMainSetting();
            };
        }

        /// <summary>
        /// Folder name appended to the local path for upload and for local listing, so both work on
        /// &lt;LocalPath&gt;\IsolatedStore. Download passes the local path without it.
        /// </summary>
        private String LocalStorageFixedName = "IsolatedStore";
        /// <summary>
        /// Matches a directory line of the dir output: "&lt;DIR&gt;   Images" captures "Images",
        /// whatever number of spaces follows the tag.
        /// </summary>
        private Regex DirectoryRegex = new Regex("^<DIR> *(.*)$");
        /// <summary>
        /// Matches a file line: optional spaces, a size of digits and commas, one space, then the
        /// name. For example, "  1,024 data.txt" captures "data.txt".
        /// </summary>
        private Regex FileRegex = new Regex("^ *[0-9,]+ (.*)$");

        /// <summary>
        /// Uploads &lt;LocalPath&gt;\IsolatedStore with the rs command. When the tool exits, it
        /// reports the outcome and refreshes the remote tree.
        /// </summary>
        private void TransferToRemoteButton_Click(object sender, RoutedEventArgs e)
        {
            var selectionIndex = this.DeviceComboBox.SelectedIndex;
            DeviceType deviceType;
            if (selectionIndex == 0)
                deviceType = DeviceType.xd;
            else
                deviceType = DeviceType.de;
            var localPath = this.LocalPathTextBox.Text;
            // Ensures exactly one separator before the fixed name: "C:\work" and "C:\work\" both
            // give "C:\work\IsolatedStore", and an empty path gives "\IsolatedStore".
            if (localPath.Length == 0 || localPath[localPath.Length - 1] != Path.DirectorySeparatorChar)
                localPath += Path.DirectorySeparatorChar;
            localPath += LocalStorageFixedName;
            // Unlike local listing, upload does not offer to create the missing folder; it stops
            // with a message.
            if (Directory.Exists(localPath) == false)
            {
                MessageBox.Show("パスが存在しません。" + LocalPathTextBox.Text + "に" + LocalStorageFixedName + "があるか確認してください。");
                return;
            }
            FileInfo localFileInfo = new FileInfo(localPath);
            Process targetProcess = buildISEToolProcess(CommandType.rs, deviceType, GUIDTextBox.Text, localFileInfo);
            // Registered before the start so the exit cannot be missed. EnableRaisingEvents, set
            // in buildISEToolProcess, makes the event fire on a thread other than the UI thread.
            targetProcess.Exited += (exitedSender, exitedArgs) =>
            {
                String message;
                // A nonzero exit code is a failure outright. With zero, success still requires an
                // output line beginning with "Upload Successful".
                if (targetProcess.ExitCode != 0)
                {
                    message = "アップロードに失敗しました。";
                    MessageBox.Show(message);
                }
                else
                {
                    bool success = false;
                    String result = "";
                    // Reads the redirected output synchronously after exit. result keeps the last
                    // line read, so a failure message shows the final output line, or nothing if
                    // there was none.
                    using (StreamReader reader = targetProcess.StandardOutput)
                    {
                        String line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            result = line;
                            if (line.StartsWith("Upload Successful"))
                            {
                                success = true;
                                break;
                            }
                        }
                    }

                    if (success)
                        message = "アップロードに成功しました。";
                    else
                    {
                        message = String.Format("アップロードに失敗しました[{0}]。", result);
                        MessageBox.Show(message);
                    }
                }
                // Controls can only be touched through the Dispatcher, because this handler runs
                // off the UI thread.
                this.Dispatcher.Invoke(new Action<string>(updateMessageSection), message);
                // A null RoutedEventArgs makes the listing skip its own status text, so the
                // transfer message set just before stays visible.
                this.Dispatcher.Invoke(new Action<object, RoutedEventArgs>(ListRemoteDirectoryButton_Click), this, null);
                // Disposed only here, after its output has been read, since this handler is the
                // process's last user.
                targetProcess.Dispose();
            };

            // False covers both an exception from Start, such as one caused by a missing
            // executable, and Start itself returning false.
            bool resultStart = startProcess(targetProcess);
            if (resultStart == false)
            {
                MessageBox.Show("コマンド実行に失敗しました。");
            }
        }

        /// <summary>
        /// Builds the local tree rooted at &lt;LocalPath&gt;\IsolatedStore, offering to create that
        /// folder when it is absent.
        /// </summary>
        private void ListLocalDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            String localPath = this.LocalPathTextBox.Text;
            if (localPath.Length == 0 || localPath[localPath.Length - 1] != Path.DirectorySeparatorChar)
                localPath += Path.DirectorySeparatorChar;
            localPath += LocalStorageFixedName;
            // OK creates the folder, and a creation error is shown and ends the method; Cancel
            // ends it without touching the tree.
            if (Directory.Exists(localPath) == false)
            {
                var result = MessageBox.Show("パスが存在しません。" + LocalPathTextBox.Text + "に" + LocalStorageFixedName + "を作成します。", "", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    try
                    {
                        Directory.CreateDirectory(localPath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            String message;
            FileItem info = new FileItem();
            info.Name = LocalStorageFixedName;
            info.FullName = localPath;
            info.isDirectory = true;
            try
            {
                // On an exception Children stays null, so the tree shows only the root node.
                info.Children = listLocalDirectory(localPath);
                message = "ローカル情報の取得に成功しました。";
            }
            catch (Exception ex)
            {
                message = ex.Message;
                MessageBox.Show(message);
            }
            // e is null only when this runs after a download, which keeps that call from replacing
            // the transfer message.
            if (e != null)
                this.MessageSection.Content = message;

            List<FileItem> infoList = new List<FileItem>();
            infoList.Add(info);
            // The tree binds to a one-element list so that the fixed folder itself appears as the
            // root.
            this.LocalTreeView.DataContext = infoList;
        }
        /// <summary>
        /// Builds the remote tree under a root node named by the separator. The tool path is read
        /// here, on the UI thread, and passed down to the recursive listing.
        /// </summary>
        private void ListRemoteDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            var selectionIndex = this.DeviceComboBox.SelectedIndex;
            DeviceType deviceType;
            if (selectionIndex == 0)
                deviceType = DeviceType.xd;
            else
                deviceType = DeviceType.de;

            String message;
            FileItem info = new FileItem();
            info.Name = Path.DirectorySeparatorChar.ToString();
            info.FullName = Path.DirectorySeparatorChar.ToString();
            info.isDirectory = true;
            try
            {
                // Exceptions from nested directory listings arrive wrapped in an
                // AggregateException from Parallel.For, so the message shown may be that
                // wrapper's.
                info.Children = listRemoteDirectory(ISEToolExePathTextBox.Text, deviceType, GUIDTextBox.Text);
                message = "リモート情報の取得に成功しました。";
            }
            catch (Exception ex)
            {
                message = ex.Message;
                MessageBox.Show(message);
            }
            if (e != null)
                this.MessageSection.Content = message;

            List<FileItem> infoList = new List<FileItem>();
            infoList.Add(info);
            this.RemoteTreeView.DataContext = infoList;
        }

        /// <summary>
        /// Downloads into the local folder with the ts command. After the tool exits, it reports
        /// the result and refreshes the local tree.
        /// </summary>
        private void TransferToLocalButton_Click(object sender, RoutedEventArgs e)
        {
            var selectionIndex = this.DeviceComboBox.SelectedIndex;
            DeviceType deviceType;
            if (selectionIndex == 0)
                deviceType = DeviceType.xd;
            else
                deviceType = DeviceType.de;
            var localPath = this.LocalPathTextBox.Text;
            // Strips every trailing separator, so "C:\work\\" becomes "C:\work" before it is
            // passed as the destination.
            while (localPath.Length > 0 && localPath.LastIndexOf(Path.DirectorySeparatorChar) == localPath.Length - 1)
            {
                localPath = localPath.Substring(0, localPath.LastIndexOf(Path.DirectorySeparatorChar));
            }
            FileInfo localFileInfo;
            try
            {
                // An empty or invalid path makes the FileInfo constructor throw; the message is
                // shown and no process is started.
                localFileInfo = new FileInfo(localPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            Process targetProcess = buildISEToolProcess(CommandType.ts, deviceType, GUIDTextBox.Text, localFileInfo);
            targetProcess.Exited += (exitedSender, exitedArgs) =>
            {
                String message;
                if (targetProcess.ExitCode != 0)
                {
                    message = "ダウンロードに失敗しました。";
                    MessageBox.Show(message);
                }
                else
                {
                    bool success = false;
                    String result = "";
                    using (StreamReader reader = targetProcess.StandardOutput)
                    {
                        String line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            result = line;
                            // Success is decided the same way as for upload, keyed on a line
                            // beginning with "Download Successful".
                            if (line.StartsWith("Download Successful"))
                            {
                                success = true;
                                break;
                            }
                        }
                    }

                    if (success)
                        message = "ダウンロードに成功しました。";
                    else
                    {
                        message = String.Format("ダウンロードに失敗しました[{0}]。", result);
                        MessageBox.Show(message);
                    }
                }
                this.Dispatcher.Invoke(new Action<string>(updateMessageSection), message);
                // Refreshes the local tree with null arguments, so the download message is kept.
                this.Dispatcher.Invoke(new Action<object, RoutedEventArgs>(ListLocalDirectoryButton_Click), this, null);
                targetProcess.Dispose();
            };

            bool resultStart = startProcess(targetProcess);
            if (resultStart == false)
            {
                MessageBox.Show("コマンド実行に失敗しました。");
            }
        }

        /// <summary>
        /// Recursively lists path, directories before files. path must be non-null despite the
        /// default, since Directory.GetDirectories throws on null.
        /// </summary>
        private List<FileItem> listLocalDirectory(String path = null)
        {
            List<FileItem> fileList = new List<FileItem>();

            {
                var directoryList = Directory.GetDirectories(path);
                foreach (var directory in directoryList)
                {
                    var info = new FileItem();
                    // The name is the text after the last separator of the full path that
                    // Directory returned.
                    info.Name = directory.Substring(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    info.FullName = directory;
                    info.isDirectory = true;
                    // The child path is rebuilt as path plus separator plus name, which equals the
                    // returned directory path. An IO exception at any depth aborts the whole
                    // listing.
                    info.Children = listLocalDirectory(String.Concat(path, Path.DirectorySeparatorChar, info.Name));
                    fileList.Add(info);
                }
            }

            {
                var fileInfoList = Directory.GetFiles(path);
                foreach (var file in fileInfoList)
                {
                    var info = new FileItem();
                    info.Name = file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    info.FullName = file;
                    fileList.Add(info);
                }
            }

            return fileList;
        }

        /// <summary>
        /// Lists one remote directory with the dir command, then fills each subdirectory's Children
        /// by recursing in parallel; a null path means the root.
        /// </summary>
        private List<FileItem> listRemoteDirectory(String exePath, DeviceType deviceType, String guid, String path = null)
        {
            List<FileItem> fileList = new List<FileItem>();

            using (Process p = buildISEToolDirProcess(exePath, deviceType, guid, path))
            {
                StringBuilder buffer = new StringBuilder();
                // Output is collected asynchronously; a null Data marks the end of the stream and
                // is skipped.
                p.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                        return;
                    buffer.AppendLine(e.Data);
                };

                // Start returning false ends the listing with an exception that the button handler
                // shows; an exception thrown by Start propagates to the same place.
                bool accessResult = p.Start();
                if (accessResult == false)
                    throw new Exception("コマンド実行に失敗しました。");

                p.BeginOutputReadLine();
                // The parameterless WaitForExit also waits until the asynchronous output reaches
                // its end, so the buffer is complete before parsing.
                p.WaitForExit();

                if (p.ExitCode != 0)
                    throw new Exception("ファイル情報の取得に失敗しました。");

                using (StringReader reader = new StringReader(buffer.ToString()))
                {
                    String line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Each line is tried as a directory first, then as a file; lines matching
                        // neither pattern are ignored.
                        var match = DirectoryRegex.Match(line);
                        if (match.Success)
                        {
                            var name = match.Groups[1].Value;
                            var info = new FileItem();
                            info.Name = name;
                            // At the root path is null and concatenates as empty: "Images" becomes
                            // "\Images", and its child "a.png" later becomes "\Images\a.png".
                            info.FullName = path + Path.DirectorySeparatorChar + name;
                            info.isDirectory = true;
                            fileList.Add(info);
                        }
                        else
                        {
                            match = FileRegex.Match(line);
                            if (match.Success)
                            {
                                var name = match.Groups[1].Value;
                                var info = new FileItem();
                                info.Name = name;
                                info.FullName = path + Path.DirectorySeparatorChar + name;
                                fileList.Add(info);
                            }
                        }
                    }
                }
            }

            // Each iteration only reads fileList and writes the Children of its own item, so no
            // locking is needed. Every subdirectory starts its own tool process, and this call
            // returns only after all of them finish.
            Parallel.For(0, fileList.Count, i =>
                {
                    var info = fileList[i];
                    if (info.isDirectory == false)
                        return;

                    info.Children = listRemoteDirectory(exePath, deviceType, guid, info.FullName);
                });

            return fileList;
        }

        /// <summary>
        /// Builds, without starting, a hidden dir process with redirected output. The executable
        /// comes in as a parameter so that worker threads never read a control.
        /// </summary>
        private Process buildISEToolDirProcess(String exePath, DeviceType deviceType, String guid, String remotePath = null)
        {
            String command = Enum.GetName(typeof(CommandType), CommandType.dir);
            String device = Enum.GetName(typeof(DeviceType), deviceType);
            String args;
            // With a remote path, command and path form one token, e.g. dir:"\Images" "xd"
            // "<guid>"; without one the arguments are dir xd "<guid>".
            if (remotePath != null)
                args = String.Format("{0}:\"{3}\" \"{1}\" \"{2}\"", command, device, removeQuotes(guid), removeQuotes(remotePath));
            else
                args = String.Format("{0} {1} \"{2}\"", command, device, removeQuotes(guid));

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = exePath;
            info.Arguments = args;
            // Redirected output requires UseShellExecute to be false; no console window is shown.
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;

            Process targetProcess = new Process();
            targetProcess.StartInfo = info;
            // Lets Exited fire; the listing itself waits synchronously instead of using it.
            targetProcess.EnableRaisingEvents = true;
            return targetProcess;
        }

        /// <summary>
        /// Builds a hidden transfer process with arguments such as rs xd "&lt;guid&gt;"
        /// "C:\work\IsolatedStore". It reads the tool path from the text box, so it must run on the
        /// UI thread.
        /// </summary>
        private Process buildISEToolProcess(CommandType commandType, DeviceType deviceType, String guid, FileInfo localPath)
        {
            String command = Enum.GetName(typeof(CommandType), commandType);
            String device = Enum.GetName(typeof(DeviceType), deviceType);
            String args = String.Format("{0} {1} \"{2}\" \"{3}\"", command, device, removeQuotes(guid), removeQuotes(localPath.FullName));

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = ISEToolExePathTextBox.Text;
            info.Arguments = args;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;

            Process targetProcess = new Process();
            targetProcess.StartInfo = info;
            targetProcess.EnableRaisingEvents = true;
            return targetProcess;
        }

        private static bool startProcess(Process targetProcess)
        {
            try
            {
                return targetProcess.Start();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes double quotes so a value cannot end its quoted argument early. null passes
        /// through, and String.Format prints it as empty.
        /// </summary>
        private static String removeQuotes(String value)
        {
            return value == null ? value : value.Replace("\"", "");
        }

        private void ISEToolExePathReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            String filepath = this.ISEToolExePathTextBox.Text;
            // For "C:\tools\tool.exe" the dialog opens in "C:\tools" with "tool.exe" preselected.
            // With no separator, the whole text becomes the file name and the initial folder is
            // left unset.
            int separatorIndex = filepath.LastIndexOf(Path.DirectorySeparatorChar);
            if (separatorIndex >= 0)
                dialog.InitialDirectory = filepath.Substring(0, separatorIndex);
            dialog.FileName = filepath.Substring(separatorIndex + 1);
            dialog.DefaultExt = "exe";

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                this.ISEToolExePathTextBox.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Lets the user pick the local folder with the Windows Forms folder dialog, starting from
        /// the current text.
        /// </summary>
        private void LocalPathReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = this.LocalPathTextBox.Text;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.LocalPathTextBox.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Target of the Dispatcher.Invoke calls in the Exited handlers, which cannot set the label
        /// directly from their thread.
        /// </summary>
        private void updateMessageSection(String message)
        {
            this.MessageSection.Content = message;
        }

        /// <summary>
        /// Opens a tree item through the shell by its FullName. The sender's DataContext is assumed
        /// to be that item's FileItem, and errors from Process.Start are shown in a message box.
        /// </summary>
        private void ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            FileItem info = (FileItem)item.DataContext;
            try
            {
                Process.Start(info.FullName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
