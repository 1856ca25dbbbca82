using System;

namespace Util.Common
{
    /// <summary>
    /// 字典表 bcp_dict 的一行
    /// </summary>
    [Serializable]
    public class Dict
    {
        /// <summary>
        /// 字典ID（dictid）
        /// </summary>
        public string DictId { get; set; }

        /// <summary>
        /// 字典名称（dictname）
        /// </summary>
        public string DictName { get; set; }

        /// <summary>
        /// 字典值（dictvalue）
        /// </summary>
        public string DictValue { get; set; }

        /// <summary>
        /// 返回字典值
        /// </summary>
        public override string ToString()
        {
            return DictValue;
        }
    }
}
