// Stand-in for Unity.Collections and Unity.Jobs: a scheduled job runs at once, on the calling thread.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }
}

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }

    public struct JobHandle { }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }
}
