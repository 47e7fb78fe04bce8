namespace Brimevex.Mobile.Adapters
{
    /// <summary>
    /// Holds the platform adapters the library and the app use.
    /// </summary>
    public class AdapterFactory
    {
        public IFilesAdapter FilesAdapter { get; set; }
        public IMessagesAdapter MessagesAdapter { get; set; }
    }
}
