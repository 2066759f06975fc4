/*
 * A chain of generic holders for 2, 3, 4, 5, 9 and 10 values. Each class inherits the previous one
 * and adds its own properties, so a larger holder can be used wherever a smaller one is expected.
 * Only the 2- to 5-value classes have constructors that take values. The 9- and 10-value classes
 * must be filled through their setters. The read-only alias "name", defined in the 3-value class,
 * returns Key1 and is inherited by every larger class.
 */
using System;

namespace Beldevo.Year_2020_Rep.Unity
{
    /// <summary>
    /// 2 个值的通用键值组
    /// </summary>
    public class GenericKV<T1,T2>
    {
        /// <summary>
        /// Leaves both keys at their defaults, such as null or 0, until they are set.
        /// </summary>
        public GenericKV()
        {
        }

        public GenericKV(T1 key1, T2 key2)
        {
            _Key1 = key1;
            _Key2 = key2;
        }

        private T1 _Key1;
        public T1 Key1
        {
            get { return _Key1; }
            set { _Key1 = value; }
        }

        private T2 _Key2;
        public T2 Key2
        {
            get { return _Key2; }
            set { _Key2 = value; }
        }
    }

    /// <summary>
    /// 3 个值的通用键值组
    /// </summary>
    public class GenericKV<T1,T2,T3> : GenericKV<T1,T2>
    {
        public GenericKV()
        {
        }

        /// <summary>
        /// Passes the first two values up through the base constructor, then sets Key3.
        /// </summary>
        public GenericKV(T1 key1, T2 key2, T3 key3)
            : base(key1, key2)
        {
            _Key3 = key3;
        }

        private T3 _Key3;
        public T3 Key3
        {
            get { return _Key3; }
            set { _Key3 = value; }
        }

        /// <summary>
        /// 名称, 即 Key1
        /// </summary>
        public T1 name
        {
            // Read-only and has no field of its own, so setting Key1 also changes name.
            get { return Key1; }
        }
    }

    /// <summary>
    /// 4 个值的通用键值组
    /// </summary>
    public class GenericKV<T1,T2,T3,T4> : GenericKV<T1,T2,T3>
    {
        public GenericKV()
        {
        }

        /// <summary>
        /// Passes three values up the constructor chain, then sets Key4.
        /// </summary>
        public GenericKV(T1 key1, T2 key2, T3 key3, T4 key4)
            : base(key1, key2, key3)
        {
            _Key4 = key4;
        }

        private T4 _Key4;
        public T4 Key4
        {
            get { return _Key4; }
            set { _Key4 = value; }
        }
    }

    /// <summary>
    /// 5 个值的通用键值组
    /// </summary>
    public class GenericKV<T1,T2,T3,T4,T5> : GenericKV<T1,T2,T3,T4>
    {
        public GenericKV()
        {
        }

        /// <summary>
        /// Passes four values up the constructor chain, then sets Key5.
        /// </summary>
        public GenericKV(T1 key1, T2 key2, T3 key3, T4 key4, T5 key5)
            : base(key1, key2, key3, key4)
        {
            _Key5 = key5;
        }

        private T5 _Key5;
        public T5 Key5
        {
            get { return _Key5; }
            set { _Key5 = value; }
        }
    }

    /// <summary>
    /// 9 个值的通用键值组
    /// </summary>
    public class GenericKV<T1,T2,T3,T4,T5,T6,T7,T8,T9> : GenericKV<T1,T2,T3,T4,T5>
    {
        /// <summary>
        /// There is no constructor that takes values, so Key1 to Key9 start at their defaults and
        /// are assigned one by one.
        /// </summary>
        public GenericKV()
        {
        }

        private T6 _Key6;
        public T6 Key6
        {
            get { return _Key6; }
            set { _Key6 = value; }
        }

        private T7 _Key7;
        public T7 Key7
        {
            get { return _Key7; }
            set { _Key7 = value; }
        }

        private T8 _Key8;
        public T8 Key8
        {
            get { return _Key8; }
            set { _Key8 = value; }
        }

        private T9 _Key9;
        public T9 Key9
        {
            get { return _Key9; }
            set { _Key9 = value; }
        }
    }

    /// <summary>
    /// 10 个值的通用键值组
    /// </summary>
    public class GenericKV<T1,T2,T3,T4,T5,T6,T7,T8,T9,T10> : GenericKV<T1,T2,T3,T4,T5,T6,T7,T8,T9>
    {
        /// <summary>
        /// As with the 9-value class, every key, including Key10, has to be set through its
        /// property after construction.
        /// </summary>
        public GenericKV()
        {
        }

        private T10 _Key10;
        public T10 Key10
        {
            get { return _Key10; }
            set { _Key10 = value; }
        }
    }
}
