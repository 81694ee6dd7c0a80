namespace CalleVo.DataAccessLayer.Interfaces
{
    // Marks the items that can be shown in a grouped list (ListGroup<IListGroup>)
    public interface IListGroup
    {
    }
}
