using System;

namespace Brimevex.Mobile.Data.Model
{
    /// <summary>
    /// A cached response: the raw bytes, when they were downloaded and their hash.
    /// </summary>
    public class DbCacheObject
    {
        public DbCacheObject(string key)
        {
            Key = key;
        }

        public string Key { get; }
        public byte[] Data { get; set; }
        public DateTime CreationDate { get; set; }
        public string Hash { get; set; }
    }
}
