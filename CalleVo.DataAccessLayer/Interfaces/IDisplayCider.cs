/*
 * Read-only view of a cider for list display, returned by IDataRepository's user-rated and others'
 * cider lists; it extends INotifyPropertyChanged so views can bind to it.
 */
using System.ComponentModel;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface IDisplayCider : INotifyPropertyChanged
    {
        int CiderId { get; }
        string Name { get; }
        string CideryName { get; }
        bool IsInPrivateMenu { get; }
        bool IsRatedByUser { get; }
        decimal Rating { get; }
        string TextDisplayRating { get; }
        CiderListEntryModel BasicInfo { get; }
    }
}
