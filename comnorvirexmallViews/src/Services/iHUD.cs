namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 提示框（HUD）：由各平台实现，通过 DependencyService 取得
    /// </summary>
    public interface iHUD
    {
        /// <summary>
        /// 短暂的文字提示
        /// </summary>
        void Show_Toast(string message);

        /// <summary>
        /// 错误提示
        /// </summary>
        void Show_Error(string message);

        /// <summary>
        /// 成功提示
        /// </summary>
        void Show_Success(string message);

        /// <summary>
        /// 状态提示（如“载入中...”），一直显示到 Dismiss
        /// </summary>
        void Show_StatusMessage(string message);

        /// <summary>
        /// 关闭当前提示
        /// </summary>
        void Dismiss();
    }
}
