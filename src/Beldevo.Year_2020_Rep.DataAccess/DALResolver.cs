/*
 * Maps each data-access interface type to one implementation object. The Instance registers the
 * SQLite classes in its constructor. Register replaces the entry for the same type, and Resolve
 * returns that entry cast to the interface.
 */
using System;
using System.Collections.Generic;
using Beldevo.Year_2020_Rep.DataAccess.Code;
using Beldevo.Year_2020_Rep.DataAccess.Fxbjy;
using Beldevo.Year_2020_Rep.DataAccess.JTable;

namespace Beldevo.Year_2020_Rep.DataAccess
{
    /// <summary>
    /// 数据访问层实现的解析器
    /// </summary>
    public class DALResolver
    {
        private static DALResolver _Instance = null;
        public static DALResolver Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DALResolver();
                }
                return _Instance;
            }
        }

        private Dictionary<Type, object> _Implements = new Dictionary<Type, object>();

        /// <summary>
        /// 默认注册 SQLite 的实现, 宿主程序可以用 Register 替换
        /// </summary>
        private DALResolver()
        {
            Register<IDALCode>(new DALCode());
            Register<IDALFxbjy>(new DALFxbjy());
            Register<IDALJTable>(new DALJTable());
        }

        /// <summary>
        /// 注册数据访问接口的实现
        /// </summary>
        public void Register<T>(T implement) where T : class
        {
            // Indexer assignment overwrites instead of throwing on a duplicate type, so the last
            // registration wins.
            _Implements[typeof(T)] = implement;
        }

        /// <summary>
        /// 取得数据访问接口的实现
        /// </summary>
        public T Resolve<T>() where T : class
        {
            object implement;
            // Lookup uses the exact type argument, so an object registered under IDALCode is not
            // found by asking for DALCode.
            if (!_Implements.TryGetValue(typeof(T), out implement))
                throw new InvalidOperationException("未注册的数据访问接口: " + typeof(T).FullName);
            return (T)implement;
        }
    }
}
