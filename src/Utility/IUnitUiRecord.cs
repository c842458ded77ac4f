public interface IUnitUiRecord
{
}
