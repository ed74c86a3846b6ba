/*
 * Formats bytes as hex pairs joined by a chosen separator; for example, {1, 171} with ":" gives
 * 01:AB.
 */
using System;

namespace ObviRex
{
    /// <summary>
    /// 十六进制文本帮助类。
    /// </summary>
    public static class HexHelper
    {
        /// <summary>
        /// 将字节数组写成十六进制文本，字节之间使用指定的分隔符。
        /// </summary>
        public static string BytesToHexString(byte[] bytes, string separator)
        {
            return BitConverter.ToString(bytes).Replace("-", separator);
        }
    }
}
