using System.Windows.Controls;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// 圆形数字提示（MainM 各入口的待办条数，Tag 为入口序号，点击见 MainM.OnGrab）
    /// </summary>
    public class CircleTextBlock : TextBlock
    {
    }
}
