namespace CalleVo.DataAccessLayer.Interfaces
{
}
