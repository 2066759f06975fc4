
/*
 * Pairs a mapping item with a result of any type T. Both are fixed by the constructor and can only
 * be read afterwards, so the pairing cannot change once it is made.
 */
namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 映射项与其单元格
    /// </summary>
    public class ModelMappingCell<T>
    {
        public ModelMappingCell(ModelJTableMappingItem item, T tResult)
        {
            _Item = item;
            _TResult = tResult;
        }

        private ModelJTableMappingItem _Item;
        public ModelJTableMappingItem Item
        {
            get { return _Item; }
        }

        private T _TResult;
        public T TResult
        {
            get { return _TResult; }
        }
    }
}
