/*
 * Checks that SettingManager keeps MainSetting across runs. Values saved by one manager are loaded
 * by a new one, an unparsable file loads as defaults, and copy followed by merge persists every
 * value. xUnit builds a new instance for each test, so each test gets its own random temporary
 * folder, which Dispose removes.
 */
using System;
using System.IO;
using Xunit;

namespace jp.torlatix.app.wp.tool.tests
{
    public class SettingManagerTests : IDisposable
    {
        /// <summary>
        /// A random folder name per test instance keeps tests from reading each other's saved
        /// settings.
        /// </summary>
        private readonly String storage = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SettingManagerTests()
        {
            // Set before any SettingManager is built; the first test asserts that
            // ApplicationStorage then lies under this folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", storage);
        }

        public void Dispose()
        {
            if (Directory.Exists(storage))
                Directory.Delete(storage, true);
        }

        private static String settingFile(SettingManager manager)
        {
            return Path.Combine(manager.ApplicationStorage, "Setting", "MainSetting.xml");
        }

        private static void fill(MainSetting setting)
        {
            setting.ISEToolExePath = @"C:\tools\ISETool.exe";
            setting.DeviceType = DeviceType.de;
            setting.LocalPath = @"C:\work";
            setting.GUID = "0a1b2c3d-0000-0000-0000-000000000000";
        }

        private static void assertFilled(MainSetting setting)
        {
            Assert.Equal(@"C:\tools\ISETool.exe", setting.ISEToolExePath);
            Assert.Equal(DeviceType.de, setting.DeviceType);
            Assert.Equal(@"C:\work", setting.LocalPath);
            Assert.Equal("0a1b2c3d-0000-0000-0000-000000000000", setting.GUID);
        }

        [Fact]
        public void savedSettingsAreLoadedByTheNextRun()
        {
            var manager = new SettingManager();
            Assert.StartsWith(storage, manager.ApplicationStorage);
            // Nothing has been saved yet, so loading gives defaults: a null tool path and device
            // type xd.
            manager.loadMainSetting();
            Assert.Null(manager.MainSetting.ISEToolExePath);
            Assert.Equal(DeviceType.xd, manager.MainSetting.DeviceType);

            fill(manager.MainSetting);
            manager.saveMainSetting();

            // A second manager stands for the next run of the program and reads the file the first
            // one wrote.
            var next = new SettingManager();
            next.loadMainSetting();
            assertFilled(next.MainSetting);

            // The file is removed and GUID is assigned its own value. The test expects the
            // following save to write no file, so an unchanged setting is not saved.
            File.Delete(settingFile(next));
            next.MainSetting.GUID = next.MainSetting.GUID;
            next.saveMainSetting();
            Assert.False(File.Exists(settingFile(next)));
        }

        [Fact]
        public void unreadableSettingFileLoadsAsEmptySettings()
        {
            var manager = new SettingManager();
            Directory.CreateDirectory(Path.GetDirectoryName(settingFile(manager)));
            // Text that is not XML makes reading fail; the test expects default settings rather
            // than an exception.
            File.WriteAllText(settingFile(manager), "not xml");
            manager.loadMainSetting();
            Assert.Null(manager.MainSetting.GUID);
            Assert.Equal(DeviceType.xd, manager.MainSetting.DeviceType);
        }

        [Fact]
        public void copyHoldsEveryValueAndMergeSavesThem()
        {
            var source = new SettingManager();
            // MainSetting is assigned directly without loading, so copy is tested on values that
            // never touched the disk.
            source.MainSetting = new MainSetting();
            fill(source.MainSetting);
            var copy = source.copy();
            assertFilled(copy.MainSetting);

            var manager = new SettingManager();
            manager.loadMainSetting();
            // No save call follows, yet the next manager must load the merged values, so the test
            // expects merge to save them.
            manager.merge(copy);

            var next = new SettingManager();
            next.loadMainSetting();
            assertFilled(next.MainSetting);
        }
    }
}
