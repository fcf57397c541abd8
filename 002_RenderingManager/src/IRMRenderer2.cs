using Trinity.Runtime.Rendering;
namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// Adds only RefID to IRMRenderer. It uses the same StreamDeviceKey type as
    /// IRMClipWriter.RefID.
    /// </summary>
    public interface IRMRenderer2 : IRMRenderer
    {
        #region "Method to access value of member in RMRenderer for life time management of RMRendere"
        /// <summary>
        /// Store the key into the Renderer to improve look up performance during GetID
        /// </summary>
        StreamDeviceKey RefID { get; set; }
        #endregion

       
    }
}
