// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.UI.UndoRedo): what to do with an entry that
// failed validation. The stand-in offers one answer: the entry is dropped.
namespace GrapeCity.Windows.SpreadSheet.UI.UndoRedo
{
    public enum DataValidationResult
    {
        Discard
    }
}
