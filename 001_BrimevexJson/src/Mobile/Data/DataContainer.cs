using System;

namespace Brimevex.Mobile.Data
{
    /// <summary>
    /// Where the data of a container came from.
    /// </summary>
    public enum DataSource
    {
        None,
        Server,
        Cache,
        Bundle
    }

    /// <summary>
    /// Loaded data with its source and the time it was downloaded.
    /// </summary>
    public class DataContainer<T>
    {
        public DataContainer(T data, DataSource source = DataSource.None, DateTime? date = null)
        {
            Data = data;
            Source = source;
            Date = date;
        }

        public T Data { get; }
        public DataSource Source { get; }
        public DateTime? Date { get; }
    }
}
