/*
 * Holds four connection settings as strings that default to empty rather than null.
 */
namespace Trinity.Services.RenderingManager
{
    internal class ConnectionInfo
    {
        public string IPAddress = string.Empty;
        public string Username = string.Empty;
        public string Password = string.Empty;
        public string IOHttpport = string.Empty;
    }
}
