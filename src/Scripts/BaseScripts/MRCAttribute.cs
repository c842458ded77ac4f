using System;

namespace Mivador
{
    /// <summary>
    /// 自动加载: 标记了[MRC]的组件类(以及[MELRAVEX])
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class MRCAttribute : Attribute
    {
    }
}
