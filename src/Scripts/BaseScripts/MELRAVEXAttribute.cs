using System;

namespace Mivador
{
    /// <summary>
    /// 自动加载(同[MRC])
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class MELRAVEXAttribute : Attribute
    {
    }
}
