/*
 * Wraps one raw config value that can be read either as a number or as a formula string.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 弹幕配置里的数值: 可以是数字, 也可以是公式字符串(交给MathParser计算)
    /// </summary>
    public class MathExpression
    {
        private readonly object _value;

        public MathExpression(object value)
        {
            _value = value;
        }

        /// <summary>
        /// 公式字符串; 数值时为null
        /// </summary>
        public string StringValue()
        {
            var str = _value as string;
            // Blank or whitespace-only strings count as no formula.
            return string.IsNullOrWhiteSpace(str) ? null : str;
        }

        public float FloatValue()
        {
            // Strings and null read as 0, so a formula must go through StringValue instead.
            if (_value == null || _value is string)
            {
                return 0f;
            }
            return Convert.ToSingle(_value, CultureInfo.InvariantCulture);
        }

        public int IntValue()
        {
            // RoundToInt rounds halves to the even number, so 2.5 gives 2.
            return Mathf.RoundToInt(FloatValue());
        }
    }
}
