/*
 * Generic object pools. Get takes the first free item, or builds one with the factory when none is
 * free, and records it as used. Release moves it back to the free list. Used and Free are static,
 * so every pool of the same closed generic type shares them; for example, all Pool<Context,
 * ImageView> instances share one pair of lists. Pool<T> falls back to new T() when no factory is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AndroidPlayer.Pool
{
    public class Pool<T> where T : new()
    {
        protected static List<T> Used = new List<T>();
        protected static List<T> Free = new List<T>();
        protected static Dictionary<T, object> Dictionary = new Dictionary<T, object>();

        private readonly Func<T> _factory = null;

        public Pool(Func<T> factory = null)
        {
            if (!(factory is null))
            {
                this._factory = factory;
            }
            else
            {
                this._factory = () => new T();
            }
        }

        public virtual T Get()
        {
            T o = default;
            if (Free.Any())
            {
                o = Free.First();
                Free.Remove(o);
                Used.Add(o);
            }
            else
            {
                o = this._factory();
                Used.Add(o);
            }
            return o;
        }

        public virtual void Release(T view)
        {
            Used.Remove(view);
            Free.Add(view);
        }
    }

    public class Pool<TParam, T>
    {
        protected static List<T> Used = new List<T>();
        protected static List<T> Free = new List<T>();

        private readonly Func<TParam, T> _factory = null;

        public Pool(Func<TParam, T> factory)
        {
            this._factory = factory;
        }

        /// <summary>
        /// param only reaches the factory. A reused free item comes back untouched, whatever param
        /// is passed.
        /// </summary>
        public virtual T Get(TParam param)
        {
            T o = default(T);

            if (Free.Any())
            {
                o = Free.First();
                Free.Remove(o);
                Used.Add(o);
            }
            else
            {
                o = this._factory(param);
                Used.Add(o);
            }

            return o;
        }

        public virtual void Release(T view)
        {
            Used.Remove(view);
            Free.Add(view);
        }
    }
}
