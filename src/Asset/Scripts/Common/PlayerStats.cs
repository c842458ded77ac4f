namespace SCBUtility
{
    public class PlayerStats
    {
    }
}
