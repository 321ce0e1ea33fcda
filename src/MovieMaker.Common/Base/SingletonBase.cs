using System;

namespace MovieMaker.Common.Base
{
    /// <summary>
    /// One instance of T for the process, made on first use through T's private constructor.
    /// </summary>
    public abstract class SingletonBase<T> where T : class
    {
        private static readonly Lazy<T> m_instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance
        {
            get { return m_instance.Value; }
        }
    }
}
