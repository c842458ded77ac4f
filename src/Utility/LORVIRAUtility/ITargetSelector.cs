/*
 * Contract that exposes, as a list, the units a selector has picked.
 */
using System.Collections.Generic;

namespace SeldaVan
{
    /// <summary>
    /// 目标选择器
    /// </summary>
    public interface ITargetSelector
    {
        List<UnitController> Targets { get; }
    }
}
