/*
 * Defines how settings are duplicated and how another instance is folded in.
 */
namespace jp.torlatix.setting
{
    /// <summary>
    /// 複製と併合ができる設定です。
    /// </summary>
    public interface SettingMergable<T>
    {
        T copy();
        void merge(T settingObject);
    }
}
