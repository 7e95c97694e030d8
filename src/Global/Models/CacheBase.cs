/*
 * Memoizes a request function. CachedGet asks the subclass for a key built from the request, lib
 * and mode, and returns the stored value on a hit. On a miss it calls doRequest and stores the
 * result for TimeToLeave seconds from insertion. Each instance owns a separate MemoryCache.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;

namespace AUpload.Global.Models 
{
    public abstract class CacheBase<TRequest, TResponse> where TResponse : class
    {

        protected abstract string BuildKey(TRequest request, ushort lib, ConnectionMode mode);

        public CacheBase(string name, long timeToLeave)
        {
            _cache = new MemoryCache(new MemoryCacheOptions
            {
                SizeLimit = 8192
            });
            _name = name;
            _timeToLeave = timeToLeave;
        }

        public string Name { get { return _name; } }
        public long TimeToLeave { get { return _timeToLeave; } }
        public MemoryCache Cache { get { return _cache; } }

        public virtual TResponse CachedGet(TRequest request, ushort lib, ConnectionMode mode, Func<TRequest, ushort, ConnectionMode, TResponse> doRequest)
        {
            string key = BuildKey(request, lib, mode);
            // Values are wrapped so that a null response is still cached: a hit returns the
            // wrapper's null without calling doRequest again.
            var cachedValue = _cache.Get(key) as CachedValue<TResponse>;

            if (cachedValue != null)
                return cachedValue.Value;
            else
            {
                var val = doRequest(request, lib, mode);
                // Each entry counts as size 1 against the constructor's SizeLimit of 8192, so the
                // cache holds at most 8192 entries.
                _cache.Set(key, new CachedValue<TResponse>(val), new MemoryCacheEntryOptions { AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(_timeToLeave), Size = 1 });
                return val;
            }
        }

        private string _name;
        private long _timeToLeave;
        private MemoryCache _cache;
    }
    /// <summary>
    /// Cлужебный класс для обертывания значений в кэш
    /// </summary>
    class CachedValue<T>
    {
        private T _value;

        public T Value
        {
            get { return _value; }
            internal set { _value = value; }
        }

        public CachedValue(T value)
        {
            _value = value;
        }
    }
}
