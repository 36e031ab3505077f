using System;
using System.IO;
using jp.torlatix.app.wp.tool;
using Xunit;

namespace jp.torlatix.app.wp.tool.tests
{
    public class SettingManagerTests : IDisposable
    {
        private readonly String storage = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SettingManagerTests()
        {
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

        [Fact]
        public void savedSettingsAreLoadedByTheNextRun()
        {
            var manager = new SettingManager();
            Assert.StartsWith(storage, manager.ApplicationStorage);
            manager.loadMainSetting();
            Assert.Null(manager.MainSetting.ISEToolExePath);
            Assert.Equal(DeviceType.xd, manager.MainSetting.DeviceType);

            manager.MainSetting.ISEToolExePath = @"C:\tools\ISETool.exe";
            manager.MainSetting.DeviceType = DeviceType.de;
            manager.MainSetting.LocalPath = @"C:\work";
            manager.MainSetting.GUID = "0a1b2c3d-0000-0000-0000-000000000000";
            manager.saveMainSetting();

            var next = new SettingManager();
            next.loadMainSetting();
            Assert.Equal(@"C:\tools\ISETool.exe", next.MainSetting.ISEToolExePath);
            Assert.Equal(DeviceType.de, next.MainSetting.DeviceType);
            Assert.Equal(@"C:\work", next.MainSetting.LocalPath);
            Assert.Equal("0a1b2c3d-0000-0000-0000-000000000000", next.MainSetting.GUID);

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
            File.WriteAllText(settingFile(manager), "not xml");
            manager.loadMainSetting();
            Assert.Null(manager.MainSetting.GUID);
            Assert.Equal(DeviceType.xd, manager.MainSetting.DeviceType);
        }
    }
}
