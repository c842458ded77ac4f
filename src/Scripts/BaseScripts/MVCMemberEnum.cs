namespace Mivador
{
    /// <summary>
    /// MVC成员类型
    /// </summary>
    public enum MVCMemberEnum
    {
        Model,
        View,
        Controller
    }
}
