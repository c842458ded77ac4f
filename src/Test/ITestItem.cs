namespace Test
{
    public interface ITestItem
    {
    }
}
