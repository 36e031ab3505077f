using System.Windows;

namespace jp.torlatix.ui
{
    /// <summary>
    /// アプリケーションのウィンドウの基底クラスです。
    /// </summary>
    public class EWindow : Window
    {
    }
}
