/// <summary>
/// 界面的类型枚举
/// </summary>
public enum PanelType
{
    /// <summary>
    /// 窗体
    /// </summary>
    /// <remarks>
    /// 是一个界面
    /// 调用Show是开启这个界面
    /// 调用Close是关闭这个界面
    /// 任何界面都是在某一个Canvas下的
    /// 开启这个界面, 可以放到对应的Canvas下或者是存储的Canvas下
    /// 关闭时, 就找到对应的Canvas然后再关闭
    /// </remarks>
    Window = 0,

    /// <summary>
    /// 弹出窗口
    /// </summary>
    /// <remarks>
    /// 是一个界面, 是某一个窗体界面中的独立的子模块, 是一个复杂的界面
    /// 也要有自己的Show和Close方法
    /// </remarks>
    Popup = 1,

    /// <summary>
    /// 提示框
    /// </summary>
    /// <remarks>
    /// 类似于治疗界面的提示框
    /// 这个界面是另一个界面下的一个子元素的组成部分
    /// 而弹出窗口的分量会比提示框会高
    /// 弹出窗口的界面本身是需要放到Canvas下
    /// 而提示框的界面不需要放到Canvas下
    /// </remarks>
    Tooltip = 2,
}
