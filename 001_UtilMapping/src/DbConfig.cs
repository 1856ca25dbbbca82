using System.Data.Common;

namespace Util.Database
{
    /// <summary>
    /// 数据库配置
    /// </summary>
    public class DbConfig
    {
        /// <summary>
        /// 创建参数的数据提供程序工厂
        /// </summary>
        public DbProviderFactory ProviderFactory { get; set; }

        /// <summary>
        /// 参数前缀，如 "@"
        /// </summary>
        public string ParameterPrefix { get; set; }
    }
}
