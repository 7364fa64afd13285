/*
 * Kinds of queue change: an item added, an item deleted, or cleared.
 */
namespace Agilent.Cdf.Api.UI.Gui {
    public enum QueueChangedType {
        ItemAdded,
        ItemDeleted,
        Cleared
    }
}
