/*
 * Pairs a string primary key with an int secondary key, defaulting to empty and -1.
 */
namespace Trinity.Services.RenderingManager
{
    public class StreamDeviceKey
    {
        public string PrimaryKey = string.Empty;
        public int SecondaryKey = -1;
    }
}
