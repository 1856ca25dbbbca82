namespace Util.Common
{
    public abstract partial class MachineHelper
    {
        /// <summary>
        /// 控制台控制事件处理委托
        /// </summary>
        /// <param name="ctrlType">控制事件类型（0 为 Ctrl+C）</param>
        public delegate bool ControlCtrlDelegate(int ctrlType);
    }
}
