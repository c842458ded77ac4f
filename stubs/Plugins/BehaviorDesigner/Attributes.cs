// Stand-in for Behavior Designer's task and field attributes (editor metadata; nothing reads them at run time).
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TaskCategoryAttribute : Attribute { public readonly string Category; public TaskCategoryAttribute(string category) { Category = category; } }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskDescriptionAttribute : Attribute { public readonly string Description; public TaskDescriptionAttribute(string description) { Description = description; } }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskIconAttribute : Attribute { public readonly string IconPath; public TaskIconAttribute(string iconPath) { IconPath = iconPath; } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public readonly string Tooltip; public TooltipAttribute(string tooltip) { Tooltip = tooltip; } }

    [AttributeUsage(AttributeTargets.Field)]
    public class SharedRequiredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ObjectDrawerAttribute : Attribute { }
}
