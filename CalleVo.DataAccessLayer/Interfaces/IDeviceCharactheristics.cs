/*
 * Device size as settable Width and Height, with IsWide read-only for callers.
 */
namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface IDeviceCharactheristics
    {
        int Width { get; set; }
        int Height { get; set; }
        bool IsWide { get; }
    }
}
