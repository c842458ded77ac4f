namespace NorviLor
{
    public enum GearGrade
    {
    }
}
