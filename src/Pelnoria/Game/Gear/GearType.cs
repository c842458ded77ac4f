namespace NorviLor
{
    public enum GearType
    {
    }
}
