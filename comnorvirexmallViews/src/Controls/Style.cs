namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 统一的字号
    /// </summary>
    public static class Style
    {
        /// <summary>
        /// 标题
        /// </summary>
        public static readonly double TitleFontSize = 18;

        /// <summary>
        /// 提示文字（如“没有数据”）
        /// </summary>
        public static readonly double PromptFontSize = 16;

        /// <summary>
        /// 正文
        /// </summary>
        public static readonly double FontSize = 15;

        /// <summary>
        /// 二级文字
        /// </summary>
        public static readonly double TwoFontSize = 14;

        /// <summary>
        /// 三级文字
        /// </summary>
        public static readonly double ThreeFontSize = 13;

        /// <summary>
        /// 四级文字
        /// </summary>
        public static readonly double FourFontSize = 12;

        /// <summary>
        /// 价格、分销等小字
        /// </summary>
        public static readonly double DistributionFontSize = 12;
    }
}
