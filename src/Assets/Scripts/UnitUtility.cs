namespace SCBUtility
{
    public static class UnitUtility
    {
    }
}
