using Spine.Unity;

namespace SpineEx
{
    /// <summary>
    /// 测试场景中浏览动画用的 SkeletonAnimation
    /// </summary>
    public class SkeletonAnimationEx : SkeletonAnimation
    {
    }
}
